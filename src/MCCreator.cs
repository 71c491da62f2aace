/*
 * Builds and runs the editor's front screen. Init looks up the canvas objects by path and wires
 * three groups of buttons: the top category buttons, the list buttons (New, Clone, Edit, Delete,
 * Back) and the edit buttons (Done, Cancel). It also sets camera order and keeps a welcome screen
 * up while the first list loads behind it. Clicks lead into CreatorSwitchMode, which sets the
 * title and button visibility for a list or edit mode, stores the mode in
 * MCCreatorController._instance.CurrentMode, and asks that controller to StartList or StartEdit.
 * Unsaved-edit warnings, deletes and blocked actions share one message box, whose two template
 * buttons are hidden and copied for each dialog. Init must run before any click handler, because
 * the handlers use the objects it looks up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

using BepInEx;

using GarneNo.Fields;
using GarneNo.Database;
using GarneNo.Helpers;

using Landfall.TABS;
using Landfall.TABS.AI;
using Landfall.TABS.AI.Components;
using Landfall.TABS.GameState;
using Landfall.TABS.UnitConfiguration;
using Landfall.TABS.Services;


// Specific to the UnitCreator classes
using Landfall.TABS.UnitCreator;
using AssetBundle = UnityEngine.AssetBundle;
using Object = System.Object;





namespace GarneNo{
    public class MCCreator : MonoBehaviour {



        //....................................................
        // Basic vars
        //...................................................

        public bool INITED = false;
        public static readonly MCCreator _instance = new MCCreator();


        /// <summary>
        /// Set in Init. GetRandomPalletteColor reads its color palette, so that call needs Init to
        /// have run first.
        /// </summary>
        public LandfallUnitDatabase db;

        public SoundPlayer soundPlayer;

        public MC_ScrollRect MainScroller;


        public GameObject CreatorScreen;
        public GameObject CreatorCanvas;
        public GameObject ContentPanel;
        GameObject BGCanvas;
        public GameObject BGCam;
        public GameObject SceneCam;
        public GameObject ScreenCam;
        public GameObject SpawnPoint;
        GameObject floorPlane;
        GameObject Skel_Base;





        GameObject Btn_New;
        GameObject Btn_Clone;
        GameObject Btn_Edit;
        GameObject Btn_Delete;




        /// <summary>
        /// The top category button chosen last. ButtonClickMainContinue turns it grey before
        /// replacing it and highlights the new one, and Cancel and the welcome Start button return
        /// to it. It must be set before the first ButtonClickMainContinue, which InitClickButtons
        /// does.
        /// </summary>
        public GameObject previous_CatBtn;



        Text BackButnText;
        Text MainTitleText;


        public List<float> ButtonColor_Orange = new List<float> { 1f, 0.5f, 0f };
        public Color ButtonColor_Normal = new Color(0.66f,0.66f,0.66f);
        public Color ButtonColor_Over = new Color(1,1,1);



        /// <summary>
        /// One generator is kept for the object's life, so repeated GetRandomPalletteColor calls
        /// draw from one sequence.
        /// </summary>
        System.Random RandomInt = new System.Random();



        GameObject Picker;
        GameObject MessageBox;


        /// <summary>
        /// Template buttons of the message box. Each dialog hides them and shows copies, and every
        /// dialog close makes them active again.
        /// </summary>
        GameObject MessageBox_btn1;
        GameObject MessageBox_btn2;


        Dictionary<string, GameObject> ParamHolderDict;


        GameObject Btn_DoneEdit;
        GameObject Btn_CancelEdit;


        GameObject MessageBox_Rename;

        GameObject Btn_Back;





        //....................................................
        // Other vars
        //...................................................


        public GameObject DragArea;
        public GameObject Btn_Youtube;
        public GameObject MainTitle;

        public GameObject WelcomeScreen;
        public GameObject MainScreen;


        public Faction DefaultFaction;
        /// <summary>
        /// The creator's shader for new materials; MCPickerColor falls back to the glow cube's
        /// when it is not set.
        /// </summary>
        public Shader baseShader;

        /// <summary>
        /// While false, CreatorSwitchMode leaves the welcome screen up and the main screen hidden.
        /// InitClickButtons keeps it false during the first list load.
        /// </summary>
        public bool WelcomeOver = false;


        public Dictionary<string, object> rSettings_Original;
        public Dictionary<string, object> rSettings_Creator;



        //.........................................
        // Clean-up 
        //........................................
        void OnDestroy() => MC_DatabaseMaster._instance.OnDestroy();






        //....................................................
        // Initialization
        //...................................................
        public void Init() {



            db = LandfallUnitDatabase.GetDatabase();
            ServiceLocator.GetService<ITimeService>().SetState(1f, 0.2f, true);

            // GetUIStuff must come first because it fills the fields every later step uses.
            // SetupButtons must come before InitClickButtons because the first mode switch writes
            // to the title, Back text and buttons that SetupButtons prepares.
            GetUIStuff();


            ServiceLocator.GetService<GameStateManager>().EnterNoneState();
            CampaignPlayerDataHolder.StartedPlayingTest();

            CreatorScreen.AddComponent<MC_GooglyFix>();


            MCCreatorController._instance.Init();
            MC_FieldMaster._instance.Init();
            MCModelViewer._instance.Init();
            MCPicker._instance.Init();


            SetupCameras();


            // The main screen stays hidden until the welcome Start button sets WelcomeOver and the
            // next mode switch swaps the two screens.
            MainScreen.SetActive(false);
            WelcomeScreen.SetActive(true);

            SetupWelcomeScreen();


            SetupButtons();
            // Builds the unit list behind the welcome screen, so it is ready when the user
            // continues.
            InitClickButtons(true);



            


            INITED = true;

        }


       





        /// <summary>
        /// Looks up fixed child paths under the scene object named CreatorScreen. Transform.Find
        /// returns null for a path that is not there, so a changed hierarchy throws here when
        /// .gameObject is read.
        /// </summary>
        void GetUIStuff() {

            CreatorScreen = GameObject.Find("CreatorScreen");



            CreatorCanvas = CreatorScreen.transform.FindChildRecursive("CreatorCanvas").gameObject;
            ContentPanel = CreatorCanvas.transform
                   .Find("UnitCreator/Main/Container/MainContent/Scroll View/Viewport/Content").gameObject;


            WelcomeScreen = CreatorCanvas.transform.Find("UnitCreator/WelcomeScreen").gameObject;
            MainScreen = CreatorCanvas.transform.Find("UnitCreator/Main").gameObject;

            ScreenCam = CreatorScreen.transform.Find("ScreenCam").gameObject;
            SceneCam = CreatorScreen.transform.FindChildRecursive("SceneCam").gameObject;
            DragArea = CreatorCanvas.transform.Find("UnitCreator/DragArea").gameObject;
            SpawnPoint = CreatorScreen.transform.Find("CreatorScene/SpawnPoint").gameObject;

            
            MessageBox_Rename = CreatorCanvas.transform.Find("MessageBox_Rename").gameObject;
            // Moving the dialogs and the picker to the last sibling draws them above the rest of
            // the canvas, since later siblings render on top in a UI canvas.
            MessageBox_Rename.transform.SetAsLastSibling();
           


           
            MessageBox = CreatorCanvas.transform.Find("MessageBox").gameObject;
            MessageBox.transform.SetAsLastSibling();

            MessageBox_btn1 = MessageBox.transform.Find("Buttons/Button1").gameObject;
            MessageBox_btn2 = MessageBox.transform.Find("Buttons/Button2").gameObject;



            Picker = CreatorCanvas.transform.Find("DataPicker").gameObject;
            Picker.transform.SetAsLastSibling();

        }







        // For the buttons at top
        void SetupButtons() {


            MainScroller = CreatorCanvas.transform.Find("UnitCreator/Main/Container/MainContent/Scroll View")
                                    .gameObject.AddComponent<MC_ScrollRect>();



            List<GameObject> topBtns = new List<GameObject>{
                    CreatorCanvas.transform.Find("UnitCreator/Main/Container/ButtonsTOP/Btn_Units").gameObject,
                    CreatorCanvas.transform.Find("UnitCreator/Main/Container/ButtonsTOP/Btn_Factions").gameObject,
                    CreatorCanvas.transform.Find("UnitCreator/Main/Container/ButtonsTOP/Btn_Weapons").gameObject,
                    CreatorCanvas.transform.Find("UnitCreator/Main/Container/ButtonsTOP/Btn_Projectiles").gameObject,
                    CreatorCanvas.transform.Find("UnitCreator/Main/Container/ButtonsTOP/Btn_Props").gameObject
                };





            // Each top button's own Image and Button are removed at once, and a new Button goes on
            // its first child, the icon. The click passes the icon's parent, so
            // ButtonClickMainContinue matches on the holder's name, such as Btn_Units.
            foreach (GameObject go in topBtns) {


                GameObject btn = go;
                UnityEngine.Object.DestroyImmediate(go.GetComponent<Image>());
                UnityEngine.Object.DestroyImmediate(go.GetComponent<Button>());


                GameObject icon = btn.transform.GetChild(0).gameObject;
                // Raycast target is turned on so the icon image can receive the clicks for its new
                // Button.
                icon.GetComponent<Image>().raycastTarget = true;
                icon.AddComponent<MC_ScaleJiggle>();
                icon.AddComponent<MC_ScaleJiggleAnimation>();
                icon.AddComponent<MC_UIScaleJiggle>();

                Button btnScript = icon.AddComponent<Button>();
                btnScript.onClick.AddListener(delegate { ButtonClickMain(icon.transform.parent.gameObject); });

            }




            // For the big screen
            MainTitle = CreatorCanvas.transform.Find("UnitCreator/Inner/Title").gameObject;
            MainTitleText = MainTitle.GetComponent<Text>();





            Btn_Back = GetAndSetupButn("UnitCreator/Main/BackButton");


            // For the editing screen -- UnitIcon
            Btn_New = SetupEditButton("NEW", "UnitCreator/Main/Container/ButtonsBOT/Btn_New");
            Btn_Clone = SetupEditButton("CLONE", "UnitCreator/Main/Container/ButtonsBOT/Btn_Clone");
            Btn_Edit = SetupEditButton("EDIT", "UnitCreator/Main/Container/ButtonsBOT/Btn_Edit");
            Btn_Delete = SetupEditButton("DELETE", "UnitCreator/Main/Container/ButtonsBOT/Btn_Delete");


            //DONE Setup
            Btn_DoneEdit = CloneEditButton("DONE", Btn_Clone);
            Btn_CancelEdit = CloneEditButton("CANCEL", Btn_Clone);




            // The Back button's first child holds the Text that CreatorSwitchMode switches between
            // BACK and BACK TO TABS.
            BackButnText = Btn_Back.transform.GetChild(0).gameObject.GetComponent<Text>();



            Btn_DoneEdit.GetComponent<Button>().onClick.AddListener(delegate { ButtonClickDoneEditing(Btn_DoneEdit.gameObject); });
            Btn_New.GetComponent<Button>().onClick.AddListener(delegate { ButtonClickNew(Btn_New.gameObject); });
            Btn_Clone.GetComponent<Button>().onClick.AddListener(delegate { ButtonClickClone(Btn_Clone.gameObject); });
            Btn_Edit.GetComponent<Button>().onClick.AddListener(delegate { ButtonClickEdit(Btn_Edit.gameObject); });
            Btn_Delete.GetComponent<Button>().onClick.AddListener(delegate { ButtonClickDelete(Btn_Delete.gameObject); });
            Btn_Back.GetComponent<Button>().onClick.AddListener(delegate { ButtonClickBack(Btn_Back.gameObject); });
            Btn_CancelEdit.GetComponent<Button>().onClick.AddListener(delegate { ButtonClickCancelEditing(Btn_CancelEdit.gameObject); });


            // Both dialogs start hidden and open only through the message methods.
            MessageBox.SetActive(false);
            MessageBox_Rename.SetActive(false);

        }


        /// <summary>
        /// Ends the welcome screen: sets WelcomeOver so the next switch shows the main screen,
        /// removes the first child under SpawnPoint, and replays the remembered category. The mode
        /// is then usually unchanged, so CreatorSwitchMode only swaps the screens and rebuilds the
        /// list.
        /// </summary>
        public void WelcomeStartButton(GameObject btn) {

            this.WelcomeOver = true;

            if (this.SpawnPoint.transform.childCount > 0)
                UnityEngine.Object.Destroy(this.SpawnPoint.transform.GetChild(0).gameObject);

            this.ButtonClickMain(this.previous_CatBtn);
        }



        void SetupWelcomeScreen() {

            // Listeners are cleared before the external link is attached, so the button opens only
            // that link.
            TransformExtensions.FindChildRecursive(WelcomeScreen.transform, "ytlink").gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            TransformExtensions.FindChildRecursive(WelcomeScreen.transform, "ytlink").gameObject.GetComponent<Button>().onClick
                .AddListener(() => Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID"));


            GameObject StartButn = (TransformExtensions.FindChildRecursive(WelcomeScreen.transform, "Btn_Continue")).gameObject;
            // The Continue button leads to WelcomeStartButton, the only shown place that ends the
            // welcome screen.
            StartButn.GetComponent<Button>().onClick.AddListener(delegate { WelcomeStartButton(StartButn); });
        }






        /// <summary>
        /// Finds a bottom button by path, adds hover handling, and writes its label through AddText
        /// at normal size, centred, on the first child.
        /// </summary>
        GameObject SetupEditButton(string label, string path) {


            GameObject editBtn = (CreatorCanvas.transform.Find(path)).gameObject;
            MC_MouseOverBtn over = editBtn.AddComponent<MC_MouseOverBtn>();

            GameObject txtObj = editBtn.transform.GetChild(0).gameObject;

            AddText(txtObj, label, 1, "center");

            return editBtn;

        }







        /// <summary>
        /// Finds a button by path and adds the scale jiggle components. No label or listener is set
        /// here.
        /// </summary>
        GameObject GetAndSetupButn(string path) {


            GameObject editBtn = (CreatorCanvas.transform.Find(path)).gameObject;

            editBtn.AddComponent<ScaleJiggle>();
            editBtn.AddComponent<ScaleJiggleAnimation>();
            editBtn.AddComponent<UIScaleJiggle>();


            return editBtn;

        }


        /// <summary>
        /// Copies source into the same parent at its position and scale, replaces the first child's
        /// TextMeshPro text with label, and returns the copy hidden.
        /// </summary>
        GameObject CloneEditButton(string label, GameObject source) {


            GameObject btn = MCCreatorController._instance.gInstantiate(source);
            btn.transform.GetChild(0).gameObject.GetComponent<TextMeshProUGUI>().text = label;
            (btn.transform).SetParent(source.transform.parent);
            btn.transform.position = source.transform.position;
            btn.transform.localScale = source.transform.localScale;

            btn.AddComponent<MC_MouseOverBtn>();

            btn.SetActive(false);
            return btn;

        }







        void SetupCameras() {

            
            GameObject.Find("Floor").layer = 9;
            // Camera depth decides draw order: SceneCam at 0 draws first, and ScreenCam at 1 draws
            // over it.
            this.SceneCam.GetComponent<Camera>().depth = 0;
            this.ScreenCam.GetComponent<Camera>().depth = 1;



            //Rotate
            MC_RotateObject rotate = this.DragArea.AddComponent<MC_RotateObject>();
            rotate.Cam = this.SceneCam.transform;



        }



        /// <summary>
        /// Selects the Units category once at start. WelcomeOver is false during the call so the
        /// welcome screen stays shown. previous_CatBtn is set first because ButtonClickMainContinue
        /// recolours it before replacing it.
        /// </summary>
        void InitClickButtons(bool doRun) {

            if (doRun) {

                GameObject initEditBtn = CreatorCanvas.transform.Find("UnitCreator/Main/Container/ButtonsTOP/Btn_Units").gameObject;


                this.WelcomeOver = false;
                this.previous_CatBtn = initEditBtn;
                this.ButtonClickMain(initEditBtn);


                this.WelcomeOver = true;

            }

        }











        /// <summary>
        /// Every category click goes through the unsaved-edit check first.
        /// </summary>
        public void ButtonClickMain(GameObject btn) {
            this.CheckEditSaved(btn);
        }




        /// <summary>
        /// Moves the highlight to btn, then picks the list mode from the lowercased button name. It
        /// starts from CurrentMode, so a name matching no category keeps the current mode. Example:
        /// Btn_Factions becomes btn_factions, which contains factions, so the mode is
        /// HOME_FACTIONS.
        /// </summary>
        void ButtonClickMainContinue(GameObject btn) {


            this.previous_CatBtn.GetComponentInChildren<Image>().color = new Color(.8f, .8f, .8f);
            this.previous_CatBtn = btn;
            this.previous_CatBtn.GetComponentInChildren<Image>().color = new Color(0.83f, 0.82f, 0.28f);

            string btnName = btn.name.ToLower();


            ModeType editMode = MCCreatorController._instance.CurrentMode;

            if (btnName.Contains("units")) editMode = ModeType.HOME_UNITS;
            else if (btnName.Contains("factions")) editMode = ModeType.HOME_FACTIONS;
            else if (btnName.Contains("weapons")) editMode = ModeType.HOME_WEAPONS;
            else if (btnName.Contains("props")) editMode = ModeType.HOME_PROPS;
            else if (btnName.Contains("projectiles")) editMode = ModeType.HOME_PROJECTILES;


            this.CreatorSwitchMode(editMode);
        }






        /// <summary>
        /// Asks for confirmation only when the controller is in an edit mode and CurrentAssetSaved
        /// is false. List modes and saved edits continue at once.
        /// </summary>
        void CheckEditSaved(GameObject btn) {


            if (MC_HelperFunctions.IsEditMode(MCCreatorController._instance.CurrentMode) && !MCCreatorController._instance.CurrentAssetSaved) {

                this.AreYouSure(btn);


            } else {

                this.ButtonClickMainContinue(btn);

            }


        }


        void AreYouSure(GameObject btn) {

            // Confirming drops the unsaved edit before continuing to the chosen category;
            // declining only closes the dialog, and the user stays in the current edit.
            Confirm("Edit Not Saved - Are you sure you want to abandon " + MCModelViewer._instance.ModelNameText.text + " ?",
                () => { MCCreatorController._instance.CancelEdit(); ButtonClickMainContinue(btn); }, null);
        }


        /// <summary>
        /// A yes/no dialog in the message box: yes or no closes it, then runs its action (either
        /// may be null).
        /// </summary>
        public void Confirm(string message, Action yes, Action no) {

            this.MessageBox.transform.Find("Message").GetComponent<Text>().text = message;

            // Each dialog uses fresh copies of the templates, placed at the origin of the
            // templates' parents. The templates are hidden below so only the copies show.
            GameObject YesClone = MCCreatorController._instance.gInstantiate(MessageBox_btn1);
            GameObject NoClone = MCCreatorController._instance.gInstantiate(MessageBox_btn2);

            YesClone.SetActive(true);
            NoClone.SetActive(true);

            YesClone.transform.parent = MessageBox_btn1.transform.parent;
            NoClone.transform.parent = MessageBox_btn2.transform.parent;

            YesClone.transform.localPosition = Vector3.zero;
            NoClone.transform.localPosition = Vector3.zero;

            // The dialog is closed before the action runs, so the action may open another one.
            YesClone.GetComponent<Button>().onClick.AddListener(delegate {

                MessageBox_btn1.SetActive(true);
                MessageBox_btn2.SetActive(true);
                UnityEngine.Object.Destroy(YesClone);
                UnityEngine.Object.Destroy(NoClone);
                MessageBox.SetActive(false);

                if (yes != null) yes();
            });

            NoClone.GetComponent<Button>().onClick.AddListener(delegate {

                MessageBox_btn1.SetActive(true);
                MessageBox_btn2.SetActive(true);
                UnityEngine.Object.Destroy(YesClone);
                UnityEngine.Object.Destroy(NoClone);
                MessageBox.SetActive(false);

                if (no != null) no();
            });

            MessageBox_btn1.SetActive(false);
            MessageBox_btn2.SetActive(false);
            this.MessageBox.SetActive(true);
        }


        /// <summary>Saves the edit as Done does, then opens the saved item for editing again.</summary>
        public void SaveAndContinue() {

            // The mode is read before FinishEdit, so the edit mode is what gets passed to
            // CreatorSwitchMode.
            ModeType editMode = MCCreatorController._instance.CurrentMode;
            MCCreatorController._instance.FinishEdit();
            this.CreatorSwitchMode(editMode);
        }


        /// <summary>Drops the unsaved changes and starts the edit again from the saved item.</summary>
        public void RevertEdit() {

            // Same ordering as above: the mode is kept before CancelEdit and handed back to
            // StartEdit.
            ModeType editMode = MCCreatorController._instance.CurrentMode;
            MCCreatorController._instance.CancelEdit();
            MCCreatorController._instance.StartEdit(editMode);
        }


        /// <summary>Clones the item selected in the list, as the Clone button does.</summary>
        public void CloneSelected() => this.ButtonClickClone(null);


        /// <summary>
        /// Edit modes go back to their list mode. Any other mode, including the list modes, goes to
        /// MAIN_MENU, which CreatorSwitchMode handles by loading the game's main menu. Example:
        /// from HOME_WEAPONS the Back button leaves the editor.
        /// </summary>
        void ButtonClickBack(GameObject btn) {

            if (MCCreatorController._instance.CurrentMode == ModeType.EDIT_UNIT) {
                this.CreatorSwitchMode(ModeType.HOME_UNITS);

            } else if (MCCreatorController._instance.CurrentMode == ModeType.EDIT_FACTION) {
                this.CreatorSwitchMode(ModeType.HOME_FACTIONS);

            } else if (MCCreatorController._instance.CurrentMode == ModeType.EDIT_WEAPON) {
                this.CreatorSwitchMode(ModeType.HOME_WEAPONS);

            } else if (MCCreatorController._instance.CurrentMode == ModeType.EDIT_PROPS) {
                this.CreatorSwitchMode(ModeType.HOME_PROPS);

            } else {

                this.CreatorSwitchMode(ModeType.MAIN_MENU);

            }



        }



        /// <summary>
        /// Creation is left to the controller. The button is shown only in the unit and faction
        /// lists.
        /// </summary>
        public void ButtonClickNew(GameObject btn) {


            MCCreatorController._instance.NewItem();
        }




        /// <summary>
        /// The blocked categories are checked before the ID, so a projectile or prop always gets
        /// its own message. The ID test uses the same -2 bound as delete, and a passing list mode
        /// then switches to its edit mode.
        /// </summary>
        internal void ButtonClickEdit(GameObject btn) {

            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROJECTILES) {

                this.Message_OK("Projectile Cloning/Editing Currently Disabled Pending Bug-Fixes..");
                return;
            }

            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROPS) {

                this.Message_OK("Prop Cloning/Editing Currently Unavailable.");
                return;
            }

            if (MC_FieldMaster._instance.CurrentlySelectedAssetID.m_modID > -2) {


                this.Message_OK("Can't edit Vanilla items - Clone it first..");
                return;
            }



            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_UNITS) {
                this.CreatorSwitchMode(ModeType.EDIT_UNIT);

            } else if (MCCreatorController._instance.CurrentMode == ModeType.HOME_FACTIONS) {
                this.CreatorSwitchMode(ModeType.EDIT_FACTION);

            } else if (MCCreatorController._instance.CurrentMode == ModeType.HOME_WEAPONS) {
                this.CreatorSwitchMode(ModeType.EDIT_WEAPON);

            } else if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROJECTILES) {
                this.CreatorSwitchMode(ModeType.EDIT_PROJECTILES);

            }






        }






        /// <summary>
        /// Unlike Edit and Delete, there is no ID check here. After CloneItem the current mode is
        /// passed on, and CreatorSwitchMode only rebuilds the list when the mode has not changed.
        /// </summary>
        void ButtonClickClone(GameObject btn) {

            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROJECTILES) {

                this.Message_OK("Projectile Cloning/Editing Currently Disabled Pending Bug-Fixes..");
                return;
            }

            if (MCCreatorController._instance.CurrentMode == ModeType.HOME_PROPS) {

                this.Message_OK("Prop Cloning/Editing Currently Unavailable.");
                return;
            }


            MCCreatorController._instance.CloneItem();
            this.CreatorSwitchMode(MCCreatorController._instance.CurrentMode);

        }



        /// <summary>
        /// Blocked deletes get an OK box built inline. After OK, the current mode is switched to
        /// again, which rebuilds the list.
        /// </summary>
        void ButtonClickDelete(GameObject btn) {

            // Deletion is refused for m_modID above -2. Only values of -2 or lower reach the
            // confirmation.
            if (MC_FieldMaster._instance.CurrentlySelectedAssetID.m_modID > -2) {

                GameObject cloneButn = null;

                this.MessageBox.transform.Find("Message").GetComponent<Text>().text = "Can't delete Vanilla items..";
                cloneButn = MCCreatorController._instance.gInstantiate(MessageBox_btn1);
                cloneButn.transform.GetComponentInChildren<Text>().text = "OK";

                cloneButn.SetActive(true);
                cloneButn.transform.parent = MessageBox_btn1.transform.parent;
                cloneButn.transform.localPosition = Vector3.zero;


                cloneButn.GetComponent<Button>().onClick.AddListener(delegate {

                    MessageBox_btn1.SetActive(true);
                    MessageBox_btn2.SetActive(true);
                    UnityEngine.Object.Destroy(cloneButn);
                    MessageBox.SetActive(false);

                    this.CreatorSwitchMode(MCCreatorController._instance.CurrentMode);

                });


            } else {

                // The assets that use this one are named, so the user sees what the delete touches.
                string users = MC_Dependencies.DescribeUsers(MC_FieldMaster._instance.CurrentlySelectedAssetID, MC_HelperFunctions.ModeTypeToAssetType(MCCreatorController._instance.CurrentMode));
                // An empty users string leaves the message as the bare question. Otherwise the
                // names follow after two line breaks and "Used in:".
                Confirm("Are you sure you want to delete " + MCModelViewer._instance.ModelNameText.text + (users.Length > 0 ? "\n\nUsed in: " + users : ""),
                    () => { MCCreatorController._instance.DeleteAsset(); this.CreatorSwitchMode(MCCreatorController._instance.CurrentMode); }, null);
                return;
            }


            // Reached only from the blocked branch, since the confirm branch returns. It hides the
            // templates and opens the box with its OK copy.
            MessageBox_btn1.SetActive(false);
            MessageBox_btn2.SetActive(false);
            MessageBox.SetActive(true);




        }



        /// <summary>
        /// Saving is left to FinishEdit, and no mode switch happens here.
        /// </summary>
        internal void ButtonClickDoneEditing(GameObject btn) {

            MCCreatorController._instance.FinishEdit();
        }
        /// <summary>
        /// Cancel goes through the same unsaved check as a category click. An unsaved edit asks
        /// first, then returns to the last category's list.
        /// </summary>
        void ButtonClickCancelEditing(GameObject btn) => this.ButtonClickMain(this.previous_CatBtn);



        void BackToTABS(GameObject btn) => TABSSceneManager.LoadMainMenu();






        /// <summary>
        /// A new edit mode hides the list buttons, shows Done and Cancel, and calls StartEdit. A
        /// new list mode shows the list buttons and calls StartList, and MAIN_MENU loads the game's
        /// main menu. Passing the mode already current only calls StartList again.
        /// </summary>
        public void CreatorSwitchMode(ModeType nextMode) {


            // The screens are swapped only after the welcome screen is done.
            if (this.WelcomeOver) {

                WelcomeScreen.SetActive(false);

                MainScreen.SetActive(true);

            }




            if (nextMode != MCCreatorController._instance.CurrentMode) {


                if (nextMode == ModeType.EDIT_UNIT) {

                    this.MainTitle.SetActive(true);
                    this.MainTitleText.text = "EDIT UNIT";
                    this.BackButnText.text = "BACK";


                    this.Btn_New.SetActive(false);
                    this.Btn_Back.SetActive(false);
                    this.Btn_Clone.SetActive(false);
                    this.Btn_Edit.SetActive(false);
                    this.Btn_Delete.SetActive(false);

                    this.Btn_CancelEdit.SetActive(true);
                    this.Btn_DoneEdit.SetActive(true);


                    // CurrentMode is assigned before StartEdit is called. The faction and weapon
                    // branches keep the same order.
                    MCCreatorController._instance.CurrentMode = nextMode;
                    MCCreatorController._instance.StartEdit(nextMode);




                } else if (nextMode == ModeType.EDIT_FACTION) {


                    this.MainTitle.SetActive(true);
                    this.MainTitleText.text = "EDIT FACTION";
                    this.BackButnText.text = "BACK";



                    this.Btn_New.SetActive(false);
                    this.Btn_Back.SetActive(false);
                    this.Btn_Clone.SetActive(false);
                    this.Btn_Edit.SetActive(false);
                    this.Btn_Delete.SetActive(false);

                    this.Btn_CancelEdit.SetActive(true);
                    this.Btn_DoneEdit.SetActive(true);


                    MCCreatorController._instance.CurrentMode = nextMode;
                    MCCreatorController._instance.StartEdit(nextMode);




                } else if (nextMode == ModeType.EDIT_WEAPON) {


                    this.MainTitle.SetActive(true);
                    this.MainTitleText.text = "EDIT WEAPON";
                    this.BackButnText.text = "BACK";



                    this.Btn_New.SetActive(false);
                    this.Btn_Back.SetActive(false);
                    this.Btn_Clone.SetActive(false);
                    this.Btn_Edit.SetActive(false);
                    this.Btn_Delete.SetActive(false);

                    this.Btn_CancelEdit.SetActive(true);
                    this.Btn_DoneEdit.SetActive(true);


                    MCCreatorController._instance.CurrentMode = nextMode;
                    MCCreatorController._instance.StartEdit(nextMode);






                } else if (nextMode == ModeType.EDIT_PROJECTILES) {


                    //NOT SUPPOSED TO BE HERE BECAUSE OF CHECKS ALREADY
                    return;


                } else {



                    if (nextMode == ModeType.MAIN_MENU) {


                        this.BackToTABS(this.Btn_Back);


                    } else {


                        // New is shown only in the unit and faction lists. The weapon, prop and
                        // projectile lists hide it.
                        if (nextMode == ModeType.HOME_UNITS ||
                             nextMode == ModeType.HOME_FACTIONS)
                            this.Btn_New.SetActive(true);

                        else
                            this.Btn_New.SetActive(false);



                        MainTitle.SetActive(true);
                        // All list modes share this title and Back text.
                        this.MainTitleText.text = "TABS EDITOR HOME";
                        this.BackButnText.text = "BACK TO TABS";


                        this.Btn_Back.SetActive(true);
                        this.Btn_Clone.SetActive(true);
                        this.Btn_Edit.SetActive(true);
                        this.Btn_Delete.SetActive(true);

                        this.Btn_CancelEdit.SetActive(false);
                        this.Btn_DoneEdit.SetActive(false);


                        MCCreatorController._instance.CurrentMode = nextMode;
                        MCCreatorController._instance.StartList(nextMode);




                    }

                }


            } else {

                // Same mode as now: the layout is kept and only the list is rebuilt, with nextMode
                // passed even when it is an edit mode. Example: Message_OK's close calls this with
                // CurrentMode and lands here.
                MCCreatorController._instance.StartList(nextMode);

            }




            // Stores the mode on every path that reaches here, including MAIN_MENU.
            // EDIT_PROJECTILES returned earlier and leaves the mode as it was.
            MCCreatorController._instance.CurrentMode = nextMode;

        }



        /// <summary>
        /// One-button notice. A copy of the first template, labelled OK, closes the box and then
        /// switches to the current mode again, which rebuilds the list.
        /// </summary>
        public void Message_OK(string message) {


            GameObject cloneButn = null;

            this.MessageBox.transform.Find("Message").GetComponent<Text>().text = message;
            cloneButn = MCCreatorController._instance.gInstantiate(MessageBox_btn1);
            cloneButn.transform.GetComponentInChildren<Text>().text = "OK";

            cloneButn.SetActive(true);
            cloneButn.transform.parent = MessageBox_btn1.transform.parent;
            cloneButn.transform.localPosition = Vector3.zero;


            cloneButn.GetComponent<Button>().onClick.AddListener(delegate {

                MessageBox_btn1.SetActive(true);
                MessageBox_btn2.SetActive(true);
                UnityEngine.Object.Destroy(cloneButn);
                MessageBox.SetActive(false);

                this.CreatorSwitchMode(MCCreatorController._instance.CurrentMode);

            });



            MessageBox_btn1.SetActive(false);
            MessageBox_btn2.SetActive(false);
            MessageBox.SetActive(true);



        }





        public void Message_Save_NewOrReplaceGUID() {
        }



        /// <summary>
        /// Three-button dialog. SAVE NEW and CANCEL are copies of the second template placed under
        /// its parent, and REPLACE is a copy of the first. A type other than unit or faction leaves
        /// the message empty.
        /// </summary>
        public void Message_Save_NewOrReplaceGUID(string type) {



            string message = "";

            if (type == "unit")
                message = "Unit exists with the same GUID - Replace or Save as new Unit? Original will be backed-up to BACKUP folder if you replace.";

            else if (type == "faction")
                message = "Faction exists with the same GUID - Replace or Save as new Faction? Original will be backed-up to BACKUP folder if you replace.";




            GameObject YesClone = null;
            GameObject NoClone = null;
            GameObject newClone = null;




            this.MessageBox.transform.Find("Message").GetComponent<Text>().text = message;




            newClone = MCCreatorController._instance.gInstantiate(MessageBox_btn2);
            YesClone = MCCreatorController._instance.gInstantiate(MessageBox_btn1);
            NoClone = MCCreatorController._instance.gInstantiate(MessageBox_btn2);



            newClone.SetActive(true);
            YesClone.SetActive(true);
            NoClone.SetActive(true);


            newClone.GetComponentInChildren<Text>().text = "SAVE NEW";
            YesClone.GetComponentInChildren<Text>().text = "REPLACE";
            NoClone.GetComponentInChildren<Text>().text = "CANCEL";


            newClone.transform.parent = MessageBox_btn2.transform.parent;
            YesClone.transform.parent = MessageBox_btn1.transform.parent;
            NoClone.transform.parent = MessageBox_btn2.transform.parent;

            newClone.transform.localPosition = Vector3.zero;
            YesClone.transform.localPosition = Vector3.zero;
            NoClone.transform.localPosition = Vector3.zero;



            newClone.GetComponent<Button>().onClick.AddListener(delegate {

                MessageBox_btn1.SetActive(true);
                MessageBox_btn2.SetActive(true);
                UnityEngine.Object.Destroy(YesClone);
                UnityEngine.Object.Destroy(NoClone);
                UnityEngine.Object.Destroy(newClone);
                MessageBox.SetActive(false);


            });



            YesClone.GetComponent<Button>().onClick.AddListener(delegate {

                MessageBox_btn1.SetActive(true);
                MessageBox_btn2.SetActive(true);
                UnityEngine.Object.Destroy(YesClone);
                UnityEngine.Object.Destroy(NoClone);
                UnityEngine.Object.Destroy(newClone);
                MessageBox.SetActive(false);
            });



            NoClone.GetComponent<Button>().onClick.AddListener(delegate {

                MessageBox_btn1.SetActive(true);
                MessageBox_btn2.SetActive(true);
                UnityEngine.Object.Destroy(YesClone);
                UnityEngine.Object.Destroy(NoClone);
                UnityEngine.Object.Destroy(newClone);
                MessageBox.SetActive(false);


            });



            MessageBox_btn1.SetActive(false);
            MessageBox_btn2.SetActive(false);
            MessageBox.SetActive(true);

        }








        //---------------------------------------------------
        // Utilities
        // --------------------------------------------------



        TextMeshProUGUI AddText(GameObject obj, string txt, float sizeMult = 1, string alignment = "center") {

            // Adds the text component and reads it back. sizeMult scales the default size, so 1
            // leaves it as is and 0.5 halves it. The alignment keys are center, right, left, tr
            // and tl, and any other string keeps the component's default.
            obj.AddComponent<TextMeshProUGUI>();
            TextMeshProUGUI text = obj.GetComponent<TextMeshProUGUI>();

            text.enableAutoSizing = true;
            text.text = txt;
            text.fontSize = text.fontSize * sizeMult;


            if (alignment == "center")
                text.alignment = TextAlignmentOptions.Center;

            else if (alignment == "right")
                text.alignment = TextAlignmentOptions.Right;

            else if (alignment == "left")
                text.alignment = TextAlignmentOptions.Left;

            else if (alignment == "tr")
                text.alignment = TextAlignmentOptions.TopRight;

            else if (alignment == "tl")
                text.alignment = TextAlignmentOptions.TopLeft;



            return text;

        }



        /// <summary>
        /// Sets hideFlags on the object and then, depth first, on every descendant. A leaf only
        /// sets its own.
        /// </summary>
        public void SetFlagsChildren(Transform child, HideFlags flag) {

            child.gameObject.hideFlags = flag;

            for (int i = 0; i < child.childCount; i++) {
                SetFlagsChildren(child.GetChild(i), flag);
            }

        }

        /// <summary>
        /// Maps each of twelve gear slots to an upper-case label. A new dictionary is built on each
        /// call.
        /// </summary>
        Dictionary<UnitRig.GearType, string> CreateGearTypeDict() {

            return new Dictionary<UnitRig.GearType, string> {

                     { UnitRig.GearType.Head, "HEAD" },
                     { UnitRig.GearType.Neck, "NECK" },
                     { UnitRig.GearType.Shoulders, "SHOULDER" },
                     { UnitRig.GearType.Torso, "TORSO" },
                     { UnitRig.GearType.Arms, "ARMS" },
                     { UnitRig.GearType.Wrists, "WRISTS" },
                     { UnitRig.GearType.Hands, "HANDS" },
                     { UnitRig.GearType.Waist, "WAIST" },
                     { UnitRig.GearType.Legs, "LEGS" },
                     { UnitRig.GearType.Feet, "FEET" },
                     { UnitRig.GearType.Weapon, "WEAPON" },
                     { UnitRig.GearType.Custom, "CUSTOM" }

                };
        }




        /// <summary>
        /// Pre-order, depth-first search: the object itself is tested first, then each child's
        /// subtree in index order. The first match in that order wins, and null means none.
        /// </summary>
        Transform FindInChildren(GameObject child, string name) {

            if (child.name == name) return child.transform;


            for (int i = 0; i < child.transform.childCount; i++) {
                Transform found = this.FindInChildren(child.transform.GetChild(i).gameObject, name);
                if (found != null) return found;
            }


            return null;

        }




        public Color GetRandomPalletteColor() {


            // Next(n) returns 0 to n-1, so with five colours the index is 0 to 4. With an empty
            // palette, Next(0) returns 0 and the index below throws.
            int randomCol = RandomInt.Next(db.colorPalette.Colors.Length);

            return db.colorPalette.Colors[randomCol].m_color;
        }



    }

}
