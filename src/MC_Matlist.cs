/*
 * Groups a model's material slots by the material they started with, adding one MC_MatHolder
 * component per group to this object. Callers then read and replace materials by group index. Init
 * scans the renderers, filtered by asset type, and team-colored slots are grouped under their blue
 * material. GetMaterial, SetMaterial and GetMaterialNames all use the order of MatHolderList.
 * TransferValues rebinds each group to renderers under this object that share a name with those in
 * a reference list.
 */
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

public class MC_Matlist : MonoBehaviour
{

    public List<MC_MatHolder> MatHolderList;
    public GarneNo.AssetType type;
    /// <summary>Set by MC_Matlist.GetMaterial - the slot that was read last.</summary>
    public static MC_MatHolder LastRead;
    public void Init(GarneNo.AssetType assetType)
    {
        type = assetType;
        MatHolderList = new List<MC_MatHolder>();
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            // For UNITBASE, only renderers whose object name contains "TabsUnit", "LOD" or "broom"
            // are used; for other types, every renderer except those whose name contains "Hand".
            if ((assetType == GarneNo.AssetType.UNITBASE && (renderer.gameObject.name.Contains("TabsUnit") || renderer.gameObject.name.Contains("LOD") || renderer.gameObject.name.Contains("broom"))) || (assetType != GarneNo.AssetType.UNITBASE && !renderer.gameObject.name.Contains("Hand")))
            {
                for (int index = 0; index < renderer.sharedMaterials.Length; index++)
                {
                    Material curMat = renderer.sharedMaterials[index];
                    if (curMat != null)
                    {
                        TeamColor[] teamColors = renderer.GetComponents<TeamColor>();
                        // Team slots are grouped by their blue material, so blue and red versions
                        // of a slot end up in one group.
                        curMat = GetBlueIfTeamColor(ref teamColors, ref curMat, index);
                        MC_MatHolder matHolder = null;

                        foreach (MC_MatHolder item in MatHolderList)
                        {
                            // Groups are matched by material reference, not by name.
                            if (item.originalMaterial == curMat)
                            {
                                matHolder = item;
                                break;
                            }
                        }

                        if (matHolder == null)
                        {
                            // Each group is its own component on this object, alongside the
                            // others.
                            matHolder = gameObject.AddComponent<MC_MatHolder>();
                            matHolder.originalMaterial = curMat;
                            matHolder.curMaterial = curMat;
                            matHolder.RendererMatIndexHolders = new List<MatIndexHolder>();
                            MatHolderList.Add(matHolder);
                        }
                        matHolder.AddMatIndex(renderer, index);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Used when replacing units with another unit that has a different set of renderers
    /// (ordering also differs between categories and other units).
    /// Ensures correct renderer references.
    /// </summary>
    public void TransferValues(MC_Matlist referenceMatlist)
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();

        foreach (MC_MatHolder matHolder in MatHolderList)
        {
            // Finds the reference group with the same original material reference; null when there
            // is none.
            MC_MatHolder referenceMatHolder = referenceMatlist.GetReferenceHolder(matHolder.originalMaterial);
            List<MatIndexHolder> finalMatHolders = new List<MatIndexHolder>();

            foreach (MatIndexHolder matIndexHolder in referenceMatHolder.RendererMatIndexHolders)
            {
                foreach (Renderer renderer in renderers)
                {
                    // Renderers are matched by name, and the first renderer found with that name
                    // is used; reference entries whose name matches no renderer here are dropped.
                    if(renderer.name == matIndexHolder.renderer.name)
                    {

                        // Built with a placeholder index 0, then given a copy of the reference
                        // indices, so the two lists stay separate.
                        MatIndexHolder newMatIndexHolder = new MatIndexHolder(renderer, 0);
                        List<int> newMatIndexes = new List<int>();
                        foreach (int index in matIndexHolder.matIndexs)
                        {
                            newMatIndexes.Add(index);
                        }
                        newMatIndexHolder.matIndexs = newMatIndexes;
                        newMatIndexHolder.renderer = renderer;
                        finalMatHolders.Add(newMatIndexHolder);
                        break;
                    }
                }
            }
            // The group's old renderer entries are replaced completely.
            matHolder.RendererMatIndexHolders = finalMatHolders;
        }
    }

    public int GetMatCount()
    {
        return MatHolderList.Count;
    }

    public List<Material> GetMaterials()
    {
        List<Material> mats = new List<Material>();
        foreach (MC_MatHolder matHolder in MatHolderList)
        {
            mats.Add(matHolder.curMaterial);
        }
        return mats;
    }

    public Material GetMaterial(int index)
    {
        // LastRead is set before the material is returned; an index outside the list throws.
        LastRead = MatHolderList[index];
        return LastRead.curMaterial;
    }

    public void SetMaterial(Material newMat, int index)
    {
        MatHolderList[index].SetMaterial(newMat);
    }

    public string[] GetMaterialNames()
    {
        List<string> mats = new List<string>();
        foreach (MC_MatHolder matHolder in MatHolderList)
        {
            // Names of the current materials, in the same order as the indices GetMaterial uses.
            mats.Add(matHolder.curMaterial.name);
        }
        return mats.ToArray();
    }

    MC_MatHolder GetReferenceHolder(Material originalMat)
    {
        foreach (MC_MatHolder matHolder in MatHolderList)
        {
            if (matHolder.originalMaterial == originalMat)
                return matHolder;
        }
        return null;
    }

    Material GetBlueIfTeamColor(ref TeamColor[] teamColors, ref Material thisMat, int matIndex)
    {
        try
        {
            string n = thisMat.name.ToLowerInvariant();
            // For a name containing "tabs" or "team", the blue material of the TeamColor for this
            // slot is returned; otherwise, or if an exception is thrown, the material passed in is
            // returned.
            if (n.Contains("tabs") || n.Contains("team"))
            {
                foreach (TeamColor teamColor in teamColors)
                {
                    if (teamColor.materialID == matIndex)
                    {
                        thisMat = teamColor.blueMaterial;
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
