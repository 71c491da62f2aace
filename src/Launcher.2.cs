/*
 * BepInEx plugin whose constructor runs MCInit initialization on creation.
 */
using BepInEx;
using UnityEngine;


namespace GarneNo
{
	[BepInPlugin("garneno.unitcreator", "MC_UnitCreator", "2.0.0")]
	public class Launcher : BaseUnityPlugin
	{
		public Launcher()
		{
			new MCInit().Init();
		}
	}
}
