using UnityEngine;

namespace GarneNo.Helpers
{
    /// <summary>
    /// Requires an MC_ScaleJiggle on the same object, because Update writes its extraScale every
    /// frame.
    /// </summary>
    public class MC_ScaleJiggleAnimation : MonoBehaviour
    {

        public AnimationCurve curve;
        public bool isPlaying;
        public float speed = 2f;

        private float currentTime;
        private MC_ScaleJiggle jiggle;

        private void Start()
        {
            jiggle = gameObject.GetComponent<MC_ScaleJiggle>();
        }

        private void Update()
        {
            if (isPlaying)
            {
                // Unscaled time keeps the animation running while the game is paused or slowed.
                currentTime += Time.unscaledDeltaTime * speed;
                // Loops back to 0 after the last key. The curve must have at least one key, or
                // this indexing throws.
                if (currentTime > curve.keys[curve.keys.Length - 1].time) currentTime = 0f;
                jiggle.extraScale = curve.Evaluate(currentTime);
            }
            else
            {
                // When stopped, the extra scale eases toward 0 instead of snapping.
                jiggle.extraScale = Mathf.Lerp(jiggle.extraScale, 0f, Time.unscaledDeltaTime * 5f);
            }
        }

        public void Play()
        {
            currentTime = 0f;
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

    }

}
