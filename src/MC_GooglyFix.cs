/*
 * Adds a GooglyEyes component to the creator screen in Awake, then checks each Update until the
 * scene camera exists. Once it does, the camera's transform is written into GooglyEyes through
 * reflection.
 */
using UnityEngine;

public class MC_GooglyFix : MonoBehaviour
{
    private GooglyEyes googlyEyes;
    /// <summary>
    /// Set once the camera transform has been written, which stops the checks in Update.
    /// </summary>
    private bool googlyEyesSetup = false;

    void Awake()
    {
        googlyEyes = GarneNo.MCCreator._instance.CreatorScreen.AddComponent<GooglyEyes>();
    }

    void Update()
    {
        // The field is written only while it does not yet hold a Transform and SceneCam exists.
        if (!googlyEyesSetup)
        {
            if (googlyEyes != null)
            {
                // mainCamTransform is private, so it is set through reflection once the scene camera exists.

                if (!(googlyEyes.GetType().GetField("mainCamTransform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(googlyEyes) is Transform) && GarneNo.MCCreator._instance.SceneCam != null)
                {
                    googlyEyes.GetType().GetField("mainCamTransform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(googlyEyes, GarneNo.MCCreator._instance.SceneCam.transform);
                    googlyEyesSetup = true;
                }
            }
        }
    }
}
