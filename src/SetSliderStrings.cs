/*
 * Declares serializable UnityEvent types carrying a Color, three HSV floats, or one float, so they
 * can be set up in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ColorChangedEvent : UnityEngine.Events.UnityEvent<Color>
{ }

[System.Serializable]
public class HSVChangedEvent : UnityEngine.Events.UnityEvent<float, float, float>
{ }

[System.Serializable]
public class SliderOnChangeEndEvent : UnityEngine.Events.UnityEvent<float>
{ }
