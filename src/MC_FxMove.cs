using UnityEngine;

namespace GarneNo;

/// <summary>
/// Drift a single fx object at a fixed velocity until it has covered a set distance.
/// </summary>
public class MC_FxMove : MonoBehaviour
{
    public Vector3 velocity;
    public float until = 999f;
    internal float moved;

    internal void Update()
    {
        // The default until of 999 means the object practically never stops. The last step may
        // overshoot by one frame's distance.
        if (moved >= until) return;
        Vector3 step = velocity * Time.deltaTime;
        transform.position += step;
        moved += step.magnitude;
    }
}
