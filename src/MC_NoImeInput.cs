/*
 * UI input source that mutes navigation axes and Submit or Cancel presses while
 * MC_Controller.PadDriving is true and otherwise defers to the base input. IME composition is
 * fixed to Auto with the cursor at zero, and its setters are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarneNo
{
    public class MC_NoImeInput : BaseInput
    {
        public override float GetAxisRaw(string axisName)
        {
            if (MC_Controller.PadDriving && (axisName == "Horizontal" || axisName == "Vertical")) return 0f;
            return base.GetAxisRaw(axisName);
        }

        public override bool GetButtonDown(string buttonName)
        {
            return (!MC_Controller.PadDriving || (buttonName != "Submit" && buttonName != "Cancel")) && base.GetButtonDown(buttonName);
        }

        public override IMECompositionMode imeCompositionMode { get { return IMECompositionMode.Auto; } set { } }
        public override Vector2 compositionCursorPos { get { return Vector2.zero; } set { } }
    }
}
