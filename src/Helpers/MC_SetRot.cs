/*
 * Holds the object at a chosen local Euler rotation and reapplies it on each frame that it
 * differs. SetVecFromInputField fills that rotation from three child input fields found by fixed
 * paths.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Helpers
{

    public class MC_SetRot : MonoBehaviour
    {
        public Vector3 Rotation = Vector3.zero;
        private GameObject sourceField;

        public void SetVecFromInputField(GameObject inputField)
        {
            // float.Parse throws on text that is not a number, and Rotation is then left
            // unchanged.
            Rotation = new Vector3()
            {
                x = float.Parse(inputField.transform.Find("FieldValue_Color/Text/Vx/input").gameObject.GetComponent<InputField>().text),
                y = float.Parse(inputField.transform.Find("FieldValue_Color/Text/Vy/input").gameObject.GetComponent<InputField>().text),
                z = float.Parse(inputField.transform.Find("FieldValue_Color/Text/Vz/input").gameObject.GetComponent<InputField>().text)
            };
        }

        private void Awake()
        {
        }

        private void Update()
        {
            if (transform.localEulerAngles != Rotation)
            {
                transform.localEulerAngles = Rotation;
            }
        }

    }

}
