using System.Runtime.CompilerServices;
using GarneNo.Assets;
using GarneNo.Database;
using GarneNo.Fields;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GarneNo.Tests
{
    public class CreatorJoinTests
    {
        [Fact]
        public void OpeningTheCreatorSceneStartsTheEditorOverlayBeforeTheCreator()
        {
            TestGame.Menu();
            var old = GameObject.Find("MC_EditorToolsHost");
            if (old != null) Object.DestroyImmediate(old);
            int errors = TestGame.Errors.Count;
            StandIn.SceneBuilders["MCUC"] = () => { };
            try { SceneManager.LoadScene("MCUC"); }
            finally { StandIn.SceneBuilders.Remove("MCUC"); }
            Assert.NotNull(GameObject.Find("MC_EditorToolsHost").GetComponent<MC_EditorTools>());
            // The scene is art from the mod's bundle: without its objects MCCreator.Init stops where
            // it looks up "CreatorScreen", and the scene load logs that, as Unity does.
            var logged = TestGame.Errors.GetRange(errors, TestGame.Errors.Count - errors);
            Assert.All(logged, e => Assert.Contains("MCCreator.GetUIStuff", e));
            TestGame.Errors.RemoveRange(errors, logged.Count);
            TestGame.Menu();
        }

        [Fact]
        public void UndoOfAWeaponSlotPutsTheWeaponBack()
        {
            TestGame.Menu();
            var db = MC_DatabaseMaster._instance;
            var ctl = MCCreatorController._instance;
            var copy = (UnitBlueprint)MC_AssetHandler._instance.CloneAsset(GameSeed.Unit("Knight").Entity.GUID, AssetType.UNIT);
            DatabaseID sword = db.GetItemGUID(copy.RightWeapon, AssetType.WEAPON), club = db.GetItemGUID(GameSeed.Unit("Farmer").RightWeapon, AssetType.WEAPON);
            // The form's row for the slot (its widget is a prefab from the creator scene, so none is made).
            var slot = (MC_UIData)RuntimeHelpers.GetUninitializedObject(typeof(MC_UIData));
            slot.ParamName = "RightWeapon"; slot.ParamType = UI_FieldType.LISTITEM; slot.valueAssetType = AssetType.WEAPON;
            var (mode, asset) = (ctl.CurrentMode, ctl.ActiveAsset);
            ctl.CurrentMode = ModeType.EDIT_UNIT; ctl.ActiveAsset = copy; MC_Ed2Rows.HoldDisplay = true;
            int errors = TestGame.Errors.Count;
            try
            {
                slot.DataToAsset(club);
                Assert.Equal(club, db.GetItemGUID(copy.RightWeapon, AssetType.WEAPON));
                MC_Undo.Undo();
                Assert.Equal(sword, db.GetItemGUID(copy.RightWeapon, AssetType.WEAPON));
            }
            finally
            {
                // The undo's preview refresh needs the creator scene's 3D view; it logs that it failed.
                var logged = TestGame.Errors.GetRange(errors, TestGame.Errors.Count - errors);
                Assert.All(logged, e => Assert.Contains("MCModelViewer", e));
                TestGame.Errors.RemoveRange(errors, logged.Count);
                MC_Undo.Clear(); MC_Ed2Rows.HoldDisplay = false; (ctl.CurrentMode, ctl.ActiveAsset) = (mode, asset);
                MC_AssetHandler._instance.DestroyAsset(db.GetItemGUID(copy, AssetType.UNIT), AssetType.UNIT);
            }
        }
    }
}
