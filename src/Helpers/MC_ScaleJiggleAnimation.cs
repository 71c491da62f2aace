using UnityEngine;
using UnityEngine.EventSystems;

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

    /// <summary>
    /// Scales its object by 1 + extraScale, around the scale it had when it woke; an
    /// MC_ScaleJiggleAnimation on the same object sets extraScale.
    /// </summary>
    public class MC_ScaleJiggle : MonoBehaviour
    {
        public float extraScale;

        private Vector3 baseScale;

        private void Awake()
        {
            baseScale = transform.localScale;
        }

        private void LateUpdate()
        {
            transform.localScale = baseScale * (1f + extraScale);
        }
    }

    /// <summary>
    /// Jiggles a UI element while the pointer is over it, through the MC_ScaleJiggleAnimation on
    /// the same object; when the pointer leaves, the element eases back to its size.
    /// </summary>
    public class MC_UIScaleJiggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private MC_ScaleJiggleAnimation anim;

        private void Start()
        {
            anim = gameObject.GetComponent<MC_ScaleJiggleAnimation>();
            // The animation has no curve of its own: a swell of a tenth that settles, once a
            // second at the animation's default speed of 2.
            if (anim != null && (anim.curve == null || anim.curve.keys.Length == 0))
                anim.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.6f, 0.1f), new Keyframe(1.2f, 0.03f), new Keyframe(2f, 0f));
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (anim != null) anim.Play();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (anim != null) anim.Stop();
        }
    }

}
