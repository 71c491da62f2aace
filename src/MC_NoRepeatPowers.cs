/*
 * Declares a Unity component with no fields, methods or behaviour of its own.
 */
using UnityEngine;

namespace GarneNo
{
    public class MC_NoRepeatPowers : MonoBehaviour { }
}
