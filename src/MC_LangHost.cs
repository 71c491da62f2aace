using UnityEngine;

namespace GarneNo
{
    /// A world object of its own that writes UC++'s new texts to the language file. It does this every 20 seconds and
    /// again when the game closes.
    public class MC_LangHost : MonoBehaviour
    {
        /// <summary>
        /// The first write comes 20 seconds of unscaled game time after start, and pausing does not
        /// delay it.
        /// </summary>
        float next = 20f;

        void Update()
        {
            if (Time.unscaledTime >= next)
            {
                next = Time.unscaledTime + 20f;
                MC_Lang.Flush();
            }
        }

        void OnApplicationQuit() => MC_Lang.Flush();
    }
}
