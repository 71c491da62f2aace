using System;
using UnityEngine;
using UnityEngine.UI;

namespace GarneNo.Fields
{
    public class MC_UIGroup : MC_UIElement
    {
        /// <summary>
        /// Deferred child-builder. When set, the group's children are created on first
        /// demand (open / reveal / redraw) instead of at construction. Run once, then cleared.
        /// </summary>
        public Action<MC_UIGroup> Fill;
        public bool Filled => Fill == null;

        public bool IsOpen = true;
        public MC_UIGroup(string paramName, string displayName,  bool affectsParent = false, bool headVisible = true) : base(UI_ElementType.GROUP, paramName, displayName, UI_FieldType.TOGGLE, affectsParent)
        {
            FieldItem = new MC_UIField(UI_FieldType.TOGGLE, this, headVisible, true);
        }

        /// <summary>
        /// Run the deferred child-builder once. PauseRefresh is held while the group
        /// redraws around its newly built children.
        /// </summary>
        public bool EnsureFilled(bool log = true)
        {
            if (Fill == null) return false;
            Action<MC_UIGroup> build = this.Fill;
            this.Fill = null; // build ONCE, even if the builder throws
            double start = MC_LoadTiming.Now;
            build(this);
            // The previous pause value is restored, not false. Child redraws can fill nested
            // groups, and an inner EnsureFilled must not unpause an outer one.
            bool prevPause = MCCreatorController._instance.PauseRefresh;
            MCCreatorController._instance.PauseRefresh = true;
            try { this.Redraw(); } finally { MCCreatorController._instance.PauseRefresh = prevPause; }
            if (log) MC_LoadTiming.Log("built section " + this.ParamName + " (" + this.ChildList.Count + " rows) in " + MC_LoadTiming.Ms(start));
            return true;
        }

        /// <summary>
        /// Fill every still-unbuilt group in the tree below e, except those the skip
        /// predicate excludes. Returns the number of groups filled.
        /// </summary>
        public static int FillAll(MC_UIElement e, Func<MC_UIGroup, bool> skip = null)
        {
            if (e == null) return 0;
            int n = 0;
            MC_UIGroup g = e as MC_UIGroup;
            if (g != null)
            {
                // The skip test applies only to groups that have a parent, so the root is always
                // filled. A skipped group's whole subtree goes unvisited.
                if (skip != null && g.ParentElement != null && skip(g)) return 0;
                if (g.EnsureFilled(false)) n++;
            }
            // Recursion runs after the fill, so groups created by a builder are filled in the same
            // pass.
            if (e.ChildList != null)
                for (int i = 0; i < e.ChildList.Count; i++)
                    n += FillAll(e.ChildList[i], skip);
            return n;
        }

        public override void Toggle()
        {
            this.IsOpen = !this.IsOpen;
            FieldItem.Toggle(IsOpen);

            // Filling comes before the visibility loop so newly built children are shown too.
            if (this.IsOpen)
                this.EnsureFilled(); // fill before showing children

            foreach (MC_UIElement element in this.ChildList)
                element.SetVisible(this.IsOpen);

            // The layout is rebuilt immediately so the content panel resizes this frame rather
            // than the next.
            LayoutRebuilder.ForceRebuildLayoutImmediate(MCCreator._instance.ContentPanel.GetComponent<UnityEngine.RectTransform>());
        }

        public override void SetVisible(bool visible)
        {
            // A hook can hide the group, and hiding it also hides its children.
            visible = visible && MC_Hooks.Visible(ParamName);
            FieldItem.fieldObject.SetActive(visible);
            // A headless group has no header to open, so its children show whenever it is visible,
            // whatever IsOpen says.
            if ((visible && this.IsOpen) || (visible && !this.FieldItem.HeadVisible))
            {
                this.EnsureFilled(); // group being revealed: fill now
                foreach (MC_UIElement element in this.ChildList)
                    element.SetVisible(true);
                MC_Hooks.GroupHeader?.Invoke(this);
            }
            else if (visible) { /* Closed group: don't activate any children objects */ }
            else
            {
                foreach (MC_UIElement element in this.ChildList)
                    element.SetVisible(false);
            }
        }

        public override void Redraw()
        {
            // Group not yet filled: build nothing unless it is open or headless.
            if (this.Fill != null)
            {
                if (this.IsOpen || !this.FieldItem.HeadVisible)
                    this.EnsureFilled();
                else
                    MC_Hooks.GroupHeader?.Invoke(this);
                // EnsureFilled clears Fill and then calls Redraw, which runs the filled path
                // below. Returning here avoids a second pass.
                return;
            }

            MC_Hooks.GroupHeader?.Invoke(this);

            foreach (MC_UIElement element in this.ChildList)
            {
                element.FieldItem.fieldObject.transform.SetParent(this.FieldItem.GroupFieldContent);
                element.Redraw();
                // A child is active only while the group is open and the hook allows it.
                element.FieldItem.fieldObject.SetActive(this.IsOpen && MC_Hooks.Visible(element.ParamName));
            }
        }

        public override MC_UIElement GetClone()
        {
            MC_UIGroup _clone = new MC_UIGroup(ParamName, DisplayName, AffectsParent, FieldItem.HeadVisible);
            _clone.ListIndex = ListIndex;
            _clone.IsOpen = IsOpen;
            _clone.Fill = Fill; // clones of never-built groups stay lazy
            // Children that are already built are cloned. An unbuilt clone shares the builder,
            // which runs later against the clone.
            foreach (MC_UIElement child in ChildList)
            {
                _clone.ChildList.Add(child.GetClone());
            }
            return _clone;
        }
    }
}
