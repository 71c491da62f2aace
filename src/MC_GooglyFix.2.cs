/*
 * Adds GooglyEyes to the creator screen on Awake, then on each Update until it succeeds uses
 * reflection to point its private mainCamTransform at the creator's scene camera, once that camera
 * exists and the field holds no Transform.
 */
using UnityEngine;

using GarneNo;


public class MC_GooglyFix : MonoBehaviour
{
	private GooglyEyes googlyEyes;
	private bool googlyEyesSetup;


	private void Awake()
	{
		googlyEyes = MCCreator._instance.CreatorScreen.AddComponent<GooglyEyes>();
	}

	private void Update()
	{
		if(!googlyEyesSetup)
		{
			if(googlyEyes != null)
			{
				var field = googlyEyes.GetType().GetField("mainCamTransform",
							System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				
				if(!(field.GetValue(googlyEyes) is Transform) &&
				   MCCreator._instance.SceneCam != null)
				{
					field.SetValue(googlyEyes, MCCreator._instance.SceneCam.transform);
					googlyEyesSetup = true;
				}
			}
		}
	}
}
