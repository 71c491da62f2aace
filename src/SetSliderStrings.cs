using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Non-generic subclasses let Unity serialize these events that carry arguments.
/// </summary>
[System.Serializable]
public class ColorChangedEvent : UnityEngine.Events.UnityEvent<Color>
{ }

public class HSVChangedEvent : UnityEngine.Events.UnityEvent<float, float, float>
{ }

public class SliderOnChangeEndEvent : UnityEngine.Events.UnityEvent<float>
{ }
