using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using HSVPicker;
using GarneNo.Assets;
using GarneNo.Fields;
using Landfall;
using Landfall.TABS;

namespace GarneNo
{
    /// <summary>
    /// Single shared picker that edits one hovered material slot at a time. The fields below hold
    /// that session's state, and SpawnPicker resets them.
    /// </summary>
    public class MCPickerColor
    {
        public Shader baseShader;

        public ColorPicker ColorPicker;
        public GameObject PickerRoot;

        public AssetType CurrentMode = AssetType.PROP;
        private AssetType PrevMode;

        private string CurrentParam;
        private MC_UIElement CurrentField;

        private Material OriginalMaterial;
        private Material CurrentMaterial;

        private Color Color;
        private float GlowAmount;

        // Slots painted by ApplyToAll, each with the material it had before.
        private readonly List<KeyValuePair<MC_MatHolder, Material>> appliedBackup
            = new List<KeyValuePair<MC_MatHolder, Material>>();

        private MC_MatHolder slotHolder;
        private Material slotOriginal;

        /// <summary>
        /// The constructor is private, so _instance is the only picker; the button and colour
        /// listeners are wired to it.
        /// </summary>
        private MCPickerColor() { }
        public static readonly MCPickerColor _instance = new MCPickerColor();

        public void InitPicker(ColorPicker picker)
        {
            ColorPicker = picker;
            // Assumes the picker sits two levels below its root panel, and that Btn_OK and
            // Btn_Cancel exist under that root. If either button is missing, GetComponent runs on
            // null and throws.
            PickerRoot = picker.transform.parent.parent.gameObject;

            PickerRoot.transform.FindChildRecursive("Btn_OK").GetComponent<Button>().onClick.AddListener(ClickOK);
            PickerRoot.transform.FindChildRecursive("Btn_Cancel").GetComponent<Button>().onClick.AddListener(ClickCANCEL);
            
            ColorPicker.onValueChanged.AddListener(ColorCHANGED);
            PickerRoot.SetActive(false);
        }

        // Open the picker for a field: pick up the hovered material, then paint on it.
        public void SpawnPicker(MC_UIData field)
        {
            CurrentParam = field.ParamName;
            CurrentField = field;
            CurrentMode = field.valueAssetType;

            // Grab the hovered material, and remember the slot that carries it.
            MC_Matlist.LastRead = null;
            OriginalMaterial = (Material)MC_AssetHandler._instance.DataFromAsset(field.ParamName, field.ListIndex, field.ParentListIndex);
            // LastRead was cleared just before the read, so only a holder set by this
            // DataFromAsset call is taken; a holder left over from an earlier read is not.
            slotHolder       = MC_Matlist.LastRead;
            // The holder is dropped unless it really carries the returned material. With no
            // holder, apply-to-all and the original-texture values are off.
            if (slotHolder != null && slotHolder.curMaterial != OriginalMaterial) slotHolder = null;
            slotOriginal     = slotHolder != null ? slotHolder.originalMaterial : null;
            // A new session starts here: Cancel only undoes apply-to-all painting done since this
            // point.
            appliedBackup.Clear();

            // The hovered material may already carry a picked name: read that.
            MC_MatSpec pick = SpecFromMaterial(OriginalMaterial);
            // The slot's original material name wins over any name parsed from a custom paint, so
            // re-picking still names the underlying slot.
            pick.slotName = slotOriginal != null ? slotOriginal.name : pick.slotName;

            // Build a fresh material from the picked values.
            CurrentMaterial = NewMat(pick.Name());
            MC_MatSpec live = MC_MatSpec.Of(CurrentMaterial);
            live.slotName = pick.slotName;
            Color = live.color; GlowAmount = live.glow;

            // Shows the fresh material on the model right away. OriginalMaterial is kept so Cancel
            // can put it back.
            PushToAsset(CurrentMaterial);
            PrevMode = CurrentMode;
            // The HSV panel stays hidden; editing goes through the spec panel. It gets a clone, so
            // panel edits reach the live spec only through Preview.
            if (PickerRoot != null) PickerRoot.SetActive(false);
            MC_ColorExtras.OpenMaterial(live.Clone());
        }

        // ---------------------------------------------------------------- spec panel interface

        // The material being edited.
        internal Material Live { get { return CurrentMaterial; } }
        // Picked slot name for the header.
        internal string SlotFriendly { get { return MC_MatSpec.Friendly(slotOriginal != null ? slotOriginal.name : (OriginalMaterial != null ? OriginalMaterial.name : null)); } }
        internal string SlotReal     { get { return slotOriginal != null ? slotOriginal.name : ""; } }
        internal bool SlotHasTexture { get { return slotOriginal != null && slotOriginal.HasProperty("_MainTex") && slotOriginal.GetTexture("_MainTex") != null; } }

        // Applying to the whole item needs the hovered slot to sit on a material list.
        internal bool CanApplyItem { get { return slotHolder != null && slotHolder.GetComponent<MC_Matlist>() != null; } }
        internal bool CanApplyUnit { get { return CanApplyItem && MCCreatorController._instance.ActiveAsset is UnitBlueprint; } }

        // What the picked slot is made of, so the spec panel can show the real values.
        private MC_MatSpec SpecFromMaterial(Material mat)
        {
            // Re-picking one of MY paints: read its name so the panel reopens every value.
            if (mat != null && mat.name.Contains("CUSTOM_")) return MC_MatSpec.Parse(mat.name);

            MC_MatSpec s = new MC_MatSpec();
            if (mat == null) return s;
            if (mat.HasProperty("_Color")) s.color = mat.GetColor("_Color");
            if (mat.IsKeywordEnabled("_EMISSION") && mat.HasProperty("_EmissionColor"))
            {
                Vector4 e = mat.GetColor("_EmissionColor");
                // Glow is estimated from the emission colour's length, alpha included, minus 2 and
                // floored at 0. Example: emission (2,2,2,1) has length √13 ≈ 3.61, so glow is
                // 1.61; (1,1,1,1) has length 2, so glow is 0.
                s.glow = Mathf.Max(0f, e.magnitude - 2f);
            }
            return s;
        }

        // The panel sliders: copy the edited values onto the live spec and reapply it
        // over the slot's original material.
        internal void Preview(MC_MatSpec edited)
        {
            if (CurrentMaterial == null) return;

            MC_MatSpec stored = MC_MatSpec.Of(CurrentMaterial);
            // Registers a spec if none exists, so later MC_MatSpec.Of calls on this material find
            // one.
            if (stored == null) { stored = new MC_MatSpec(); MC_MatSpec.Register(CurrentMaterial, stored); }

            stored.CopyFrom(edited);
            Color = stored.color;
            GlowAmount = stored.glow;
            // The name is rewritten from the spec so a later re-pick can Parse every value back
            // out of it.
            CurrentMaterial.name = stored.Name();
            stored.Apply(CurrentMaterial, slotOriginal);

            if (stored.NeedsDriver)
            {
                if (slotHolder != null) MC_MatFx.Attach(slotHolder.gameObject);
                List<GameObject> lst = MCModelViewer._instance.DisplayModel_SpawnedList;
                if (lst != null) foreach (GameObject g in lst) MC_MatFx.Attach(g);
            }
            MC_MatFx.RescanAll();
        }

        // Keep this Apply; the look stays painted in the unit under its spec name.
        internal void Confirm() { appliedBackup.Clear(); PushToAsset(CurrentMaterial); }

        // Revert: the slot under the mouse back to its picked look, and any earlier
        // Apply-to-all backup back too.
        internal void Cancel()
        {
            // The hovered slot is reverted first. Earlier apply-to-all slots are then restored
            // newest first, skipping holders that no longer exist.
            PushToAsset(OriginalMaterial);
            if (appliedBackup.Count > 0)
            {
                for (int i = appliedBackup.Count - 1; i >= 0; i--)
                    if (appliedBackup[i].Key != null) appliedBackup[i].Key.SetMaterial(appliedBackup[i].Value);
                appliedBackup.Clear();
                MCModelViewer._instance.RefreshDisplay();
                MC_EditorTools.RequestPanelRedraw();
            }
        }

        // Paint the current look onto every slot of the hovered slot's list, and onto
        // the unit base, weapons and props too when "whole unit" is asked for.
        internal int ApplyToAll(bool wholeUnit, MC_MatSpec edited)
        {
            List<MC_Matlist> lists = new List<MC_Matlist>();
            try
            {
                if (slotHolder != null) AddList(lists, slotHolder.gameObject);
                if (wholeUnit)
                {
                    UnitBlueprint ub = MCCreatorController._instance.ActiveAsset as UnitBlueprint;
                    if (ub != null)
                    {
                        AddList(lists, ub.UnitBase);
                        AddList(lists, ub.LeftWeapon);
                        AddList(lists, ub.RightWeapon);
                        if (ub.m_props != null) foreach (GameObject g in ub.m_props) AddList(lists, g);
                    }
                }
            }
            catch (Exception ex) { Debug.LogWarning("UC++ : apply to all: " + ex.Message); }
            string name = edited.Name();
            int count = 0;
            foreach (MC_Matlist ml in lists)
                foreach (MC_MatHolder holder in ml.MatHolderList)
                {
                    if (holder == slotHolder || holder == null) continue;     // slot under the mouse is done
                    // The old material is recorded before painting so Cancel can restore it. Each
                    // holder gets its own material instance built from the name.
                    appliedBackup.Add(new KeyValuePair<MC_MatHolder, Material>(holder, holder.curMaterial));
                    holder.SetMaterial(NewMat(name));
                    count++;
                }
            // The display is refreshed only when something was painted.
            if (count > 0) { MCModelViewer._instance.RefreshDisplay(); MC_EditorTools.RequestPanelRedraw(); }
            return count;
        }

        private static void AddList(List<MC_Matlist> lists, GameObject go)
        {
            MC_Matlist ml = go != null ? go.GetComponent<MC_Matlist>() : null;
            if (ml != null && !lists.Contains(ml)) lists.Add(ml);
        }

        private void ClickOK() 
        { 
            // Keep this Apply Changes
            MC_ColorExtras.Remember(Color, GlowAmount);
            PushToAsset(CurrentMaterial); 
            PickerRoot.SetActive(false); 
        }

        private void ClickCANCEL()
        {
            // Revert to the picked look
            PushToAsset(OriginalMaterial);
            PickerRoot.SetActive(false);
        }

        private void ColorCHANGED(Color color)
        {
            // Ignores picker events that arrive before SpawnPicker has built a material.
            if (CurrentMaterial == null) return;

            // Slider preview: the live spec with the picker's colour and glow.
            MC_MatSpec edited = (MC_MatSpec.Of(CurrentMaterial) ?? new MC_MatSpec()).Clone();
            edited.color = ColorPicker.CurrentColor;
            edited.glow  = ColorPicker.GLO;
            Preview(edited);
        }

        private void PushToAsset(object value)
        {
            try
            {
                // Any failure is swallowed and logged, including CurrentField still being null
                // before the first SpawnPicker.
                CurrentField.FieldItem.PushToAsset(value);
            }
            catch
            {
                Debug.Log("MCPicker PROBLEM - PushToAsset - " + value);
            }
        }

        // ---------------------------------------------------------------- shader layer

        // The shader for new materials: the creator's own, else the one on the glow cube.
        public Shader DefaultShader()
        {
            // Resolved once and cached. The order is the creator's shader, then the GlowCube's
            // shader, then "Standard". If nothing is found, the cache stays empty and the lookup
            // is retried on the next call.
            if (baseShader == null)
            {
                if (MCCreator._instance != null && MCCreator._instance.baseShader != null)
                {
                    baseShader = MCCreator._instance.baseShader;
                }
                else
                {
                    GameObject dummy = GameObject.Find("GlowCube");
                    MeshRenderer mr = dummy != null ? dummy.GetComponent<MeshRenderer>() : null;
                    if (mr != null && mr.sharedMaterial != null)
                        baseShader = mr.sharedMaterial.shader;
                }
            }
            return baseShader ?? Shader.Find("Standard");
        }

        // A fresh material built from the spec encoded in its name.
        public Material NewMat(string name)
        {
            Material m = new Material(DefaultShader());
            MC_MatSpec spec = MC_MatSpec.Parse(name);
            MC_MatSpec.Register(m, spec);
            spec.Apply(m, null);
            // Stores the normalised name that spec.Name() gives, not necessarily the name passed
            // in.
            m.name = spec.Name();
            return m;
        }

        // Blend mode switches, handled by MC_MatSpec.

        public void ToOpaqueMode(Material material) { MC_MatSpec.ToOpaqueMode(material); }
        public void ToFadeMode(Material material) { MC_MatSpec.ToFadeMode(material); }
    }
}
