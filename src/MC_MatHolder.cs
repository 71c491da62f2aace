using UnityEngine;
using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo;

[Serializable]
public class MC_MatHolder : MonoBehaviour
{
	public Material originalMaterial;
	public Material curMaterial;

	public List<MatIndexHolder> RendererMatIndexHolders;


	/// <summary>
	/// Groups all slots of one renderer in a single holder; a repeated index is added again, not
	/// merged.
	/// </summary>
	public void AddMatIndex(Renderer rnd, int matIndex)
	{
		bool added = false;

		for(int i = 0; i < RendererMatIndexHolders.Count; i++)
		{
			if(RendererMatIndexHolders[i].renderer == rnd)
			{
				RendererMatIndexHolders[i].matIndexs.Add(matIndex);
				added = true;
			}
		}

		if(!added)
		{
			MatIndexHolder newIndxHolder = new MatIndexHolder(rnd, matIndex);

			RendererMatIndexHolders.Add(newIndxHolder);
		}
	}


	/// <summary>
	/// Sets every recorded slot to newMat, keeping TeamColor components in step with whether the
	/// material is team-coloured.
	/// </summary>
	public void SetMaterial(Material newMat)
	{
		for(int i = 0; i < RendererMatIndexHolders.Count; i++)
		{
			Renderer rnd = RendererMatIndexHolders[i].renderer;
			Material[] rndMats = rnd.sharedMaterials;

			// Actively changing a material, will remove a team-colored material
			// Because the new material can no longer be team-colored
			foreach(int index in RendererMatIndexHolders[i].matIndexs)
			{
				Material oldMat = rndMats[index];
				// Team-colour materials are spotted only by "tabs" in the name, case-insensitive.
				bool oldTeamColor = oldMat != null && oldMat.name.ToLower().Contains("tabs");

				// If material had been team-color, remove it
				if(oldTeamColor)
				{
					TeamColor[] teamColors = rnd.GetComponents<TeamColor>();

					for(int t = 0; t < teamColors.Length; t++)
					{
						// DestroyImmediate so the lookup below no longer finds the removed
						// component in the same call.
						if(teamColors[t].materialID == index)
							GameObject.DestroyImmediate(teamColors[t]);
					}
				}

				// Add the new material details
				bool teamColorMat = newMat.name.ToLower().Contains("tabs");
				TeamColor tCol = null;
				
				// If new Material is a team-color, add TeamColor mat
				if(teamColorMat)
				{
					TeamColor[] teamColors = rnd.GetComponents<TeamColor>();

					for(int t = 0; t < teamColors.Length; t++)
					{
						if(teamColors[t].materialID == index)
							tCol = teamColors[t];
					}

					if(tCol == null)
					{
						tCol = rnd.gameObject.AddComponent<TeamColor>();
						tCol.materialID = index;	
					}

					// Add it's team-color stuff
					SetTeamColorMat(ref newMat, ref tCol);
					// The renderer shows the blue variant, so a red palette material given in is
					// swapped to blue.
					newMat = tCol.blueMaterial;
				}

				// Finally, add it to the renderer mats
				rndMats[index] = newMat;
			}

			rnd.sharedMaterials = rndMats;
		}

		// Stored after the team-colour swap, so curMaterial is the blue variant, not always the
		// argument.
		curMaterial = newMat;
	}

	/// <summary>
	/// Fills both team materials from the palette entry holding mat as red or blue; with no match
	/// it falls back to entry 0.
	/// </summary>
	private void SetTeamColorMat(ref Material mat, ref TeamColor tCol)
	{
		TeamColorPaletteData[] teamColorData = LandfallUnitDatabase.GetDatabase().colorPalette.TeamColors;

		int teamIndex = 0;
		for(int i = 0; i < teamColorData.Length; i++)
		{
			if(teamColorData[i].m_materialRed == mat ||
				teamColorData[i].m_materialBlue == mat)
			{
				teamIndex = i;
				break;
			}
		}

		// Default to first element if not found
		tCol.blueMaterial = teamColorData[teamIndex].m_materialBlue;
		tCol.redMaterial = teamColorData[teamIndex].m_materialRed;
	}
}

[Serializable]
public class MatIndexHolder
{
	public Renderer renderer;
	
	public List<int> matIndexs;


	public MatIndexHolder(Renderer rnd, int firstIndex)
	{
		renderer = rnd;
		matIndexs = new List<int>();
		matIndexs.Add(firstIndex);
	}
}
