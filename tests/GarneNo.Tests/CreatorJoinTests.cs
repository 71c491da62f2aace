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
        public void OpeningTheCreatorSceneStartsTheEditorOverlay()
        {
            TestGame.Menu();
            if (MC_EditorTools.host != null) Object.DestroyImmediate(MC_EditorTools.host);
            int errors = TestGame.Errors.Count;
            StandIn.SceneBuilders["MCUC"] = () => { };
            try { SceneManager.LoadScene("MCUC"); }
            finally { StandIn.SceneBuilders.Remove("MCUC"); }
            System.Console.WriteLine("PROBE errors: " + string.Join("\n----\n", TestGame.Errors.GetRange(errors, TestGame.Errors.Count - errors)));
            Assert.NotNull(GameObject.Find("MC_EditorToolsHost"));
            Assert.NotNull(MC_EditorTools.Instance);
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
                System.Console.WriteLine("PROBE errors: " + string.Join("\n----\n", TestGame.Errors.GetRange(errors, TestGame.Errors.Count - errors)));
                Assert.Equal(sword, db.GetItemGUID(copy.RightWeapon, AssetType.WEAPON));
            }
            finally
            {
                MC_Undo.Clear(); MC_Ed2Rows.HoldDisplay = false; (ctl.CurrentMode, ctl.ActiveAsset) = (mode, asset);
                MC_AssetHandler._instance.DestroyAsset(db.GetItemGUID(copy, AssetType.UNIT), AssetType.UNIT);
            }
        }
    }
}
