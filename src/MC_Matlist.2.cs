using UnityEngine;
using System;
using System.Collections.Generic;
using Landfall.TABS;
using GarneNo;

/// <summary>
/// Groups a unit's renderer material slots by shared original material, so one swap changes every
/// slot that uses it.
/// </summary>
public class MC_Matlist : MonoBehaviour
{
	public List<MC_MatHolder> MatHolderList;


	/// <summary>
	/// Rebuilds the list from scratch; the MC_MatHolder components added to this object by a
	/// previous call stay on it.
	/// </summary>
	public void Init(AssetType assetType)
	{
		MatHolderList = new List<MC_MatHolder>();
		
		
		Renderer[] rends = GetComponentsInChildren<Renderer>();
		for(int i = 0; i < rends.Length; i++)
		{
			// We don't want to modify humanoid hands
			// That would feel wrong
			bool validRenderer = true;

			// Unit bases take only renderers named TabsUnit, LOD or broom; other assets take all
			// but hands.
			if(assetType == AssetType.UNITBASE)
			{
				validRenderer = rends[i].gameObject.name.Contains("TabsUnit") ||
								rends[i].gameObject.name.Contains("LOD") ||
								rends[i].gameObject.name.Contains("broom");
			}
			else 
			{
				validRenderer = !rends[i].gameObject.name.Contains("Hand");
			}

			// Now actively add material ID's
			if(validRenderer)
			{
				for(int m = 0; m < rends[i].sharedMaterials.Length; m++)
				{
					Material mat = rends[i].sharedMaterials[m];

					if(mat != null)
					{
						// If team-color material, we need to grab the base material from the TeamColor struct
						TeamColor[] teamColors = rends[i].GetComponents<TeamColor>();
						// Team-colour slots are keyed by their blue material, so red and blue
						// copies share one holder.
						mat = GetBlueIfTeamColor(ref teamColors, ref mat, m);

						// Need to search through existing holder, to see which one contains the same material as this one
						MC_MatHolder matHolder = null;
						foreach(MC_MatHolder holder in MatHolderList)
						{
							if(holder.originalMaterial == mat)
							{
								matHolder = holder;
								break;
							}
						}

						// If matHolder doesn't exist yet, create it
						if(matHolder == null)
						{
							matHolder = gameObject.AddComponent<MC_MatHolder>();
							matHolder.originalMaterial = mat;
							matHolder.curMaterial = mat;
							matHolder.RendererMatIndexHolders = new List<MatIndexHolder>();

							MatHolderList.Add(matHolder);
						}

						// Now we have a matHolder containing a reference to the original material
						// We just need to add the Material List index to the mat list
						// Allowing us to set the actual material by reference to the MatHolder
						matHolder.AddMatIndex(rends[i], m);
					}
				}
			}
		}
	}


	/// <summary>
	/// Remaps the reference list's slot indices onto this copy's renderers by name; the first
	/// renderer with a matching name wins.
	/// </summary>
	public void TransferValues(MC_Matlist referenceMatlist)
	{
		Renderer[] rends = GetComponentsInChildren<Renderer>();

		// Move from the prefab reference over to the real matlist
		foreach(MC_MatHolder matHolder in MatHolderList)
		{
			// Holders are matched by original material, so both lists must be built from the same
			// source materials.
			MC_MatHolder refHolder = referenceMatlist.GetReferenceHolder(matHolder.originalMaterial);

			List<MatIndexHolder> matIndexHolders = new List<MatIndexHolder>();
			
			// A null refHolder, meaning no reference holder for this material, would throw here.
			foreach(MatIndexHolder indxHolder in refHolder.RendererMatIndexHolders)
			{
				foreach(Renderer rend in rends)
				{
					// Multiple instances are created with these exact same names
				   if(rend.name == indxHolder.renderer.name)
				   {
						// Index 0 is a placeholder; the list is replaced just below.
						MatIndexHolder matIndex = new MatIndexHolder(rend, 0);
						List<int> matIndxList = new List<int>();

						foreach(int i in indxHolder.matIndexs)
							matIndxList.Add(i);

						matIndex.matIndexs = matIndxList;
						matIndex.renderer = rend;
						matIndexHolders.Add(matIndex);
						break;
				   }
				}
			}

			matHolder.RendererMatIndexHolders = matIndexHolders;
		}
	}


	public int GetMatCount() => MatHolderList.Count;

	public List<Material> GetMaterials()
	{
		List<Material> curMats = new List<Material>();

		foreach(MC_MatHolder matHolder in MatHolderList)
			curMats.Add(matHolder.curMaterial);

		return curMats;
	}

	public Material GetMaterial(int index)
	{
		return MatHolderList[index].curMaterial;
	}

	public void SetMaterial(Material newMat, int index)
	{
		MatHolderList[index].SetMaterial(newMat);
	}

	public string[] GetMaterialNames()
	{
		List<string> matNames = new List<string>();

		foreach(MC_MatHolder matHolder in MatHolderList)
			matNames.Add(matHolder.curMaterial.name);

		return matNames.ToArray();
	}

	private MC_MatHolder GetReferenceHolder(Material originalMat)
	{
		foreach(MC_MatHolder matHolder in MatHolderList)
		{
			if(matHolder.originalMaterial == originalMat)
				return matHolder;
		}

		return null;
	}

	/// <summary>
	/// Returns the blue material of the TeamColor for this slot; anything else, or any exception,
	/// gives the input material back.
	/// </summary>
	private Material GetBlueIfTeamColor(ref TeamColor[] teamColors, ref Material thisMat, int matIndex)
	{
		try
		{
			if(thisMat.name.ToLower().Contains("tabs"))
			{
				foreach(TeamColor teamColorMat in teamColors)
				{
					if(teamColorMat.materialID == matIndex)
					{
						thisMat = teamColorMat.blueMaterial;
						return thisMat;
					}
				}
			}
		}
		catch
		{
			return thisMat;
		}

		return thisMat;
	}
}
