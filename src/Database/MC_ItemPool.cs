/*
 * Builds one inactive GameObject, "MC_ObjectPool", when the static instance is created. It is kept
 * across scene loads and marked not to be saved, so anything parented under it stays inactive.
 */
using UnityEngine;
using System;
using Landfall.Modding;
using Landfall.TABS;
using TMPro;
using InControl;
using Sirenix.OdinInspector;
using UnityEngine.SceneManagement;
using Pathfinding;
using UnityEngine.UI;

using HarmonyLib;
using System.Reflection.Emit;


using GarneNo.Database;

using GarneNo.Helpers;
using GarneNo.Assets;

namespace GarneNo.Database 
{
	//----------------------------
	// Object Pool
	//----------------------------
	class MC_ItemPool
	{
		public readonly static MC_ItemPool _instance = new MC_ItemPool();
		
		public GameObject ObjectPool;

		private MC_ItemPool()
		{
			if (MCCreatorController._instance.DebugMode) {Debug.Log("ITEM POOL");}

			ObjectPool = new GameObject("MC_ObjectPool");
			SetFlagsChildren(ObjectPool.transform);

			UnityEngine.Object.DontDestroyOnLoad(ObjectPool);
			ObjectPool.SetActive(false);
		}
		

		public void SetFlagsChildren(Transform child)
		{
			// None adds no flags, so this sets DontSave on the given object and, recursively, on
			// every child.
			child.gameObject.hideFlags = HideFlags.None | HideFlags.DontSave;
			for (int i = 0; i < child.childCount; i++)
			{
				SetFlagsChildren(child.GetChild(i));
			}
		}

	}

}
