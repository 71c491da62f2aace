/*
 * Tracks every material slot that began with the same material, so the group can be swapped as
 * one. MatIndexHolder lists the slot indices on one renderer, and MC_MatHolder keeps the original
 * material and one MatIndexHolder per renderer. SetMaterial writes the new material into each
 * slot. Materials whose name contains "tabs" get a per-slot TeamColor with blue and red versions
 * from the palette, and the blue one is written. Afterwards an MC_MatFx driver is attached or
 * rescanned, depending on the material's spec.
 */
using System.Collections.Generic;
using UnityEngine;
using Landfall.TABS;

[System.Serializable]
public class MatIndexHolder
{
    public Renderer renderer;
    public List<int> matIndexs;

    /// <summary>
    /// The list starts with the first slot index; AddMatIndex adds the rest.
    /// </summary>
    public MatIndexHolder(Renderer rnd, int firstIndex)
    {
        renderer = rnd;
        matIndexs = new List<int>();
        matIndexs.Add(firstIndex);
    }
}

[System.Serializable]
public class MC_MatHolder : MonoBehaviour{

    public Material originalMaterial;
    public Material curMaterial;
    public List<MatIndexHolder> RendererMatIndexHolders;
    /// <summary>
    /// Adds the index to the entry for this renderer or creates one; an index given twice is stored
    /// twice.
    /// </summary>
    public void AddMatIndex(Renderer rnd, int matIndex)
    {
        bool exists = false;
        foreach (MatIndexHolder matIndexHolder in RendererMatIndexHolders)
        {
            if (matIndexHolder.renderer == rnd)
            {
                matIndexHolder.matIndexs.Add(matIndex);
                exists = true;
            }
        }

        if (!exists)
        {
            MatIndexHolder matIndexHolder = new MatIndexHolder(rnd, matIndex);
            RendererMatIndexHolders.Add(matIndexHolder);
        }
    }
    public void SetMaterial(Material newMat)
    {
        // Apply the material specification to this slot, under the name of
        // the material the slot originally held.
        GarneNo.MC_MatSpec spec = GarneNo.MC_MatSpec.Of(newMat);
        if (spec != null)
        {
            // The spec takes the original slot's material name, or keeps its own slotName when
            // there is no original.
            string bareName = originalMaterial != null ? originalMaterial.name : spec.slotName;
            spec.slotName = bareName;
            spec.Apply(newMat, originalMaterial);
        }

        foreach (MatIndexHolder matIndexHolder in RendererMatIndexHolders)
        {
            Renderer renderer = matIndexHolder.renderer;
            // sharedMaterials returns a copy, so the array is edited and written back after the
            // index loop.
            Material[] mats = renderer.sharedMaterials;

            foreach (int index in matIndexHolder.matIndexs)
            {
                // Skips a slot whose TeamColor already pairs the new material as its blue or red
                // version.
                if (OwnTeamPair(renderer, index, newMat) != null)
                    continue;
                if (Same(mats[index], newMat) && newMat.name.ToLowerInvariant().Contains("tabs"))
                    continue;

                // When the slot held a team material, its TeamColor for this index is removed
                // before the new material goes in.
                if (mats[index] != null && mats[index].name.ToLowerInvariant().Contains("tabs"))
                {
                    TeamColor[] cols = renderer.GetComponents<TeamColor>();
                    foreach (TeamColor col in cols)
                    {
                        if (col.materialID == index)
                            GameObject.DestroyImmediate(col);
                    }
                }
                // For a team material, the slot's TeamColor is reused or created and filled from
                // the palette, and its blue material is what gets written.
                if (newMat.name.ToLowerInvariant().Contains("tabs"))
                {
                    TeamColor tCol = null;
                    TeamColor[] cols = renderer.GetComponents<TeamColor>();
                    foreach (TeamColor col in cols)
                    {
                        if (col.materialID == index)
                            tCol = col;
                    }

                    if (tCol == null)
                    {
                        tCol = renderer.gameObject.AddComponent<TeamColor>();
                        tCol.materialID = index;
                    }
                    SetTeamColorMat(ref newMat, ref tCol);

                    // newMat now points at the blue material, so later slots and curMaterial get
                    // that material instead of the one passed in.
                    newMat = tCol.blueMaterial;
                }
                mats[index] = newMat;
            }
            renderer.sharedMaterials = mats;
        }

        curMaterial = newMat;

        // An MC_MatFx is attached only when the spec needs a driver; otherwise an existing one
        // rescans the object.
        if (spec != null && spec.NeedsDriver)
            GarneNo.MC_MatFx.Attach(gameObject);               // live effect - a spec with nothing animated adds nothing
        else
        {
            GarneNo.MC_MatFx fx = GetComponent<GarneNo.MC_MatFx>();
            if (fx != null) fx.Rescan();                           // plain swap over a live effect - strip its driving
        }
    }

    static TeamColor OwnTeamPair(Renderer renderer, int matIndex, Material newMat)
    {
        if (renderer == null || newMat == null)
            return null;

        foreach (TeamColor teamColor in renderer.GetComponents<TeamColor>())
        {
            if (teamColor != null && teamColor.materialID == matIndex)
            {
                if (Same(teamColor.blueMaterial, newMat) || Same(teamColor.redMaterial, newMat))
                    return teamColor;
            }
        }
        return null;
    }

    static bool Same(Material a, Material b)
    {
        // Counts two different material objects with the same name as the same.
        return a != null && (a == b || a.name == b.name);
    }

    void SetTeamColorMat(ref Material mat, ref TeamColor tCol)
    {
        TeamColorPaletteData[] paletteData = GarneNo.MC_Compat.ColorPalette.TeamColors;
        // Uses palette entry 0 when the material matches no palette entry.
        int curTeam = 0;

        for (int i = 0; i < paletteData.Length; i++)
        {
            TeamColorPaletteData colorPalette = paletteData[i];
            if (mat == colorPalette.m_materialRed || mat == colorPalette.m_materialBlue)
            {
                curTeam = i;
                break;
            }
        }

        tCol.blueMaterial = paletteData[curTeam].m_materialBlue;
        tCol.redMaterial = paletteData[curTeam].m_materialRed;
    }
}
