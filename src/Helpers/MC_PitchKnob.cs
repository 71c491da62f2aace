/*
 * A rotary knob for a sound's pitch: vertical mouse drags turn it and update a sibling
 * "PitchValue" text. The pitch travels as a "(p=…)" suffix on a sound reference string, which
 * SetPitchAndGetSoundNameWithoutPitch splits off and GetSourceNameAndPitch adds back.
 * InternalPitchValue holds the offset from pitch 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GarneNo.Helpers {
    public class MC_PitchKnob : MonoBehaviour, IPointerDownHandler {
        public UnityEvent MouseUpEvent = new UnityEvent();
        private Text PitchText;
        private string SourceRefWithoutPitch = "";
        private float InternalPitchValue;
        private float MaxPitch = 1f;
		private bool DragActive;
        private float MouseStartPos;
        private float StartRot;


        void Start() {
			this.PitchText = transform.parent.FindChildRecursive("PitchValue").GetComponent<Text>();
		}

        private void SetPitch() {
			Quaternion rotation = base.transform.rotation;
			// The knob turns -120 degrees per unit of offset, so offset 0.5 sits at 60 degrees
			// clockwise.
			rotation.eulerAngles = new Vector3(0f, 0f, this.InternalPitchValue * -120f);
			base.transform.rotation = rotation;

            if (PitchText == null) {
                this.PitchText = transform.parent.FindChildRecursive("PitchValue").GetComponent<Text>();
            }

            // Shows the offset, not the pitch, e.g. 0.5 for pitch 1.5.
            this.PitchText.text = this.InternalPitchValue.ToString();
		}

		public float GetPitch() {
			return this.InternalPitchValue + 1f;
		}

		public string GetSourceNameAndPitch() {
			return this.SourceRefWithoutPitch + "(p=" + this.GetPitch().ToString() + ")";
		}

		public string SetPitchAndGetSoundNameWithoutPitch(string soundRef) {
            float pitch = 99.998f;
            // A null or empty reference keeps the previous name and resets the pitch to 1.
            if (soundRef != null && soundRef != "") {
                this.SourceRefWithoutPitch = soundRef;
                // E.g. "snd(p=1.5)", the form GetSourceNameAndPitch writes, gives name "snd" and
                // pitch 1.5, stored as offset 0.5; a reference without "(" keeps its whole text as
                // the name.
                if (soundRef.Contains("(")) {
                    this.SourceRefWithoutPitch = soundRef.Substring(0, soundRef.IndexOf("("));
                    string pitchSub = soundRef.Substring(soundRef.IndexOf("("));
                    if (pitchSub.ToUpper().Contains("P=")) {
                        pitchSub = pitchSub.Substring(pitchSub.IndexOf("P=") + 4);
                        pitchSub = pitchSub.Substring(0, pitchSub.IndexOf(")"));
                        pitch = float.Parse(pitchSub);
                    }
                }
            }


            // 99.998 means no pitch was found, which leaves offset 0.
            if (pitch == 99.998f) {
                this.InternalPitchValue = 0f;
            } else {
                this.InternalPitchValue = pitch - 1f;
            }
            this.SetPitch();
            return this.SourceRefWithoutPitch;
        }


        void Update() {
            if (this.DragActive) {
                // One degree per pixel of vertical travel since the press, clamped to ±120 and
                // rounded to steps of 0.1 offset; e.g. start offset 0.2 (24 degrees) plus 36
                // pixels up gives 60 degrees, offset 0.5.
                float num = -(this.MouseStartPos - Input.mousePosition.y);
                float num2 = this.StartRot + num;
                if (num2 > 120f) {
                    num2 = 120f;
                } else if (num2 < -120f) {
                    num2 = -120f;
                }
                this.InternalPitchValue = num2 / 120f;

                this.InternalPitchValue = Mathf.RoundToInt(this.InternalPitchValue * 10f) / 10f;
                this.SetPitch();
                // The drag ends only here: the ScrollRect that was disabled on press is
                // re-enabled, and listeners hear of the final value.
                if (Input.GetMouseButtonUp(0)) {
                    this.DragActive = false;
                    base.transform.GetComponentInParent<ScrollRect>().enabled = true;
                    this.MouseUpEvent.Invoke();
                }
            }
        }

        public void OnPointerDown (PointerEventData data) {
            if (data.button == PointerEventData.InputButton.Left){
                // Turning off the parent ScrollRect stops the drag from also scrolling the list;
                // the recorded height and angle are what Update measures from.
                base.transform.GetComponentInParent<ScrollRect>().enabled = false;
                this.MouseStartPos = Input.mousePosition.y;
                this.StartRot = this.InternalPitchValue * 120f;
                this.DragActive = true;
            } 
		}
	}
}
