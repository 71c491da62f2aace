/*
 * Builds one editor row from a prefab chosen by field type and links it to a parent data element
 * in both directions. The constructor takes a prefab from MC_FieldMaster._instance.FieldTypes by
 * string key and fills in its labels. It attaches listeners that send edits out through
 * PushToAsset, which forwards to ParentDataField.UpdateFromField, or that open the asset picker.
 * It also assigns UpdateField, which writes incoming values back into the widgets and, for several
 * types, stores DatabaseID values on the parent. Finished rows are parented to the creator's
 * content panel, and Destroy tears the row down.
 */
using GarneNo.Assets;
using GarneNo.Helpers;
using GarneNo.Database;
using Landfall.TABS;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GarneNo.Fields
{
    /// <summary>
    /// Class for generating and handling events for UI Fields
    /// - Typically generated in proper data field script
    /// </summary>
    public class MC_UIField
    {
        /// <summary>
        /// The instantiated prefab for this row. It stays null only when the field type matches
        /// none of the branches, and then the constructor returns before parenting.
        /// </summary>
        public GameObject fieldObject;
        public MC_UIElement ParentDataField;
        /// <summary>
        /// Refreshes the widgets from a data value. It is assigned only by the branches that
        /// display a value, so it is null for SPACER, ADD, TOGGLE and FINDER.
        /// </summary>
        public Action<object> UpdateField;
        /// <summary>
        /// Assigned only in the HOME_ITEM branch and null for every other field type.
        /// </summary>
        public Action<Color, bool> SetColor;
        /// <summary>
        /// The group prefab's "Content" transform, set only for TOGGLE fields.
        /// </summary>
        public Transform GroupFieldContent;
        /// <summary>
        /// The rotated child of the group's "Arrow" object. It is set only for TOGGLE fields and is
        /// what Toggle(bool) rotates.
        /// </summary>
        RectTransform ToggleArrow;
        public bool HeadVisible;
        public UI_FieldType FieldType;
        public Color TextColor;
        public bool CustomTextColor = false;
        /// <summary>
        /// Snapshot of the button colours taken once at creation. SetColor restores it on revert,
        /// so any number of recolours can be undone.
        /// </summary>
        private ColorBlock ListButtonColors;

        /// <summary>
        /// Main MC_UIField Constructor using UI_FieldType enum
        /// </summary>
        /// <param name="fieldType">Field Type - To Create</param>
        /// <param name="parentData">Field's Parent Data Class - to Get/Set values from</param>
        /// <param name="headVisible">Are heads Visible on Toggle/Group Field - Default = true</param>
        /// <param name="deletable">Can Field be deleted - Default = true</param>
        public MC_UIField(UI_FieldType fieldType, MC_UIElement parentData, bool headVisible = true, bool deletable = true)
        {
            // Stored before any branch runs because every listener and UpdateField delegate below
            // reads ParentDataField when it fires.
            ParentDataField = parentData;

            string DisplayNameString = parentData.DisplayName;
            string fieldNameString = parentData.ParamName;
            FieldType = fieldType;

            if (fieldType == UI_FieldType.HOME_ITEM)
            {
                // ParamName carries an ID as digits: the first five characters form one element
                // and the rest form the other. For example "1320400224" gives 13204 and 224,
                // because int.Parse drops the leading zeros. A name shorter than five characters
                // or with non-digits throws here.
                int element0 = int.Parse(fieldNameString.Substring(0, 5)); //13204
                int element1 = int.Parse(fieldNameString.Substring(5)); //00224
                ((MC_UIData)ParentDataField).value = new DatabaseID(element0, element1);

                // HOME_ITEM reuses the single-button "field_name" prefab, with the display name as
                // its label.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_name"]);
                fieldObject.GetComponentInChildren<Text>().text = DisplayNameString;

                if (CustomTextColor) fieldObject.GetComponentInChildren<Text>().color = TextColor;
                // A click does not open a picker. It tells the parent element through
                // ListItemClicked.
                fieldObject.GetComponent<Button>().onClick.AddListener(delegate { ParentDataField.ListItemClicked(); });

                ListButtonColors = fieldObject.GetComponentInChildren<Button>().colors;
                // With revert true, the snapshot colours are restored. Otherwise the normal,
                // highlighted and pressed states all take the given colour, and the other states
                // keep their snapshot values.
                SetColor = delegate (Color color, bool revert) {
                    if (revert) fieldObject.GetComponent<Button>().colors = ListButtonColors;
                    else {
                        // ColorBlock is a struct, so this assignment copies it and the stored
                        // snapshot stays unchanged.
                        ColorBlock newColor = ListButtonColors;
                        newColor.normalColor = color;
                        newColor.highlightedColor = color;
                        newColor.pressedColor = color;
                        fieldObject.GetComponent<Button>().colors = newColor;
                    }
                };
                // Unboxes newValue as a DatabaseID. The default ID counts as no selection: the
                // label shows "None" and the parent's value is cleared to null rather than kept as
                // the default ID.
                UpdateField = delegate (object newValue) {
                    if ((DatabaseID)newValue == default(DatabaseID))
                    {
                        fieldObject.GetComponentInChildren<Text>().text = "None";
                        ((MC_UIData)ParentDataField).value = null;
                    }
                    else
                    {
                        ((MC_UIData)ParentDataField).value = newValue;
                        // The display name is looked up using the parent's valueAssetType, so the
                        // same ID can resolve differently for different asset types.
                        fieldObject.GetComponentInChildren<Text>().text = MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                    }

                };
            }
            else if (fieldType == UI_FieldType.ITEM)
            {
                // ITEM is a labelled row whose value button opens the picker for this element,
                // starting with the text "Default".
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_item"]);

                // FindChildRecursive looks up nested children by name. The visible Text sits on
                // the first child of each named part.
                fieldObject.transform.FindChildRecursive("FieldName").GetChild(0).GetComponent<Text>().text = DisplayNameString;
                fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = "Default";

                fieldObject.GetComponentInChildren<Button>().onClick.AddListener(delegate { SpawnPicker(); });

                // A DatabaseID is stored on the parent and shown by its display name, or "None"
                // for the default ID. A string is shown as-is without touching the parent's value.
                // Any other value leaves the label empty.
                UpdateField = delegate (object newValue)
                {
                    string nameString = "";
                    
                    if (newValue is DatabaseID)
                    {
                        DatabaseID id = (DatabaseID)newValue;

                        // The default ID is still written to the parent's value below; only the
                        // label differs.
                        if (id != default(DatabaseID))
                            nameString = MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                        else nameString = "None";

                        ((MC_UIData)ParentDataField).value = newValue;
                    }
                    else if (newValue is string str) nameString = str;

                    fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = nameString;
                };
            }
            else if (fieldType == UI_FieldType.LISTITEM)
            {
                // LISTITEM behaves like ITEM but has no name label and adds a "Bin" delete button.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_listitem"]);

                fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = "Default";

                fieldObject.transform.FindChildRecursive("FieldValue_String").GetComponent<Button>().onClick.AddListener(delegate { SpawnPicker(); });

                // When deletable, a Bin click clears the element by pushing null through
                // UpdateFromField. Otherwise the Bin object is removed with DestroyImmediate, so
                // it is gone within the same frame.
                if (deletable) fieldObject.transform.FindChildRecursive("Bin").GetComponent<Button>().onClick.AddListener(delegate {
                    ((MC_UIData)ParentDataField).UpdateFromField(null);

                    var hover = fieldObject.AddComponent<MC_ButtonHoverHandler>();
                    hover.onEnter.AddListener(() => 
                        fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(true));

                    hover.onExit.AddListener(() =>
                        fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(false));
                });

                else UnityEngine.Object.DestroyImmediate(fieldObject.transform.FindChildRecursive("Bin").gameObject);

                // Same DatabaseID-or-string handling as the ITEM branch, writing into this
                // prefab's "FieldValue_String" label.
                UpdateField = delegate (object newValue) 
                    {
                        string nameString = "";

                        if (newValue is DatabaseID)
                        {
                            DatabaseID id = (DatabaseID)newValue;

                            if (id != default(DatabaseID))
                                nameString = MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                            else nameString = "None";

                            ((MC_UIData)ParentDataField).value = newValue;
                        }
                        else if (newValue is string str) nameString = str;

                        fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = nameString;
                    };
            }
            else if (fieldType == UI_FieldType.PICKITEM)
            {
                // PICKITEM uses the same "field_name" prefab as HOME_ITEM, but a click opens the
                // picker and the label starts as "Default" instead of the display name.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_name"]);
                fieldObject.GetComponentInChildren<Text>().text = "Default";

                if (CustomTextColor) fieldObject.GetComponentInChildren<Text>().color = TextColor;
                fieldObject.GetComponent<Button>().onClick.AddListener(delegate { SpawnPicker(); });

                UpdateField = delegate (object newValue)
                {
                    string nameString = "";

                    if (newValue is DatabaseID)
                    {
                        DatabaseID id = (DatabaseID)newValue;

                        if (id != default(DatabaseID))
                            nameString = MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                        else nameString = "None";

                        ((MC_UIData)ParentDataField).value = newValue;
                    }
                    else if (newValue is string str) nameString = str;

                    // This prefab has no named value child, so the result goes into the first Text
                    // found under the row.
                    fieldObject.GetComponentInChildren<Text>().text = nameString;
                };
            }
            else if (fieldType == UI_FieldType.EDITTEXT)
            {
                // EDITTEXT adds an InputField at runtime to the prefab's value object and uses
                // that object's existing Text as the input's text component.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_string"]);

                fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = DisplayNameString;

                Text TextPlaceholder = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Text>();
                // Turned on so pointer clicks on the text reach the InputField that sits on the
                // same object.
                TextPlaceholder.raycastTarget = true;

                InputField inputField = fieldObject.transform.GetChild(1).GetChild(0).gameObject.AddComponent<InputField>();
                inputField.textComponent = TextPlaceholder;
                // Set before the change listener is attached, so this placeholder is never pushed
                // to the data.
                inputField.text = "value";

                // Pushes on every change, not only at end of edit, after ValidateStringInput has
                // processed the input's text. Setting text through UpdateField also raises
                // onValueChanged, so a refresh is pushed back as well.
                inputField.onValueChanged.AddListener(delegate (string val) { PushToAsset(MC_HelperFunctions.ValidateStringInput(inputField)); });
                // Casts to string. A null value shows as empty text.
                UpdateField = delegate (object newValue) { inputField.text = (string)newValue; };
            }
            else if (fieldType == UI_FieldType.FLOAT)
            {
                // FLOAT pushes only when editing ends, after ValidateFloatInput has turned the
                // input into a float.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_float"]);

                fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = DisplayNameString;

                InputField inputText = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<InputField>();
                inputText.text = "0";

                inputText.onEndEdit.AddListener(delegate (string val) { PushToAsset(MC_HelperFunctions.ValidateFloatInput(inputText)); });
                // A null value is ignored. Unboxing needs a boxed float, so a boxed int or double
                // throws InvalidCastException.
                UpdateField = delegate (object newValue) { if (newValue != null) inputText.text = ((float)newValue).ToString(); };
            }
            else if (fieldType == UI_FieldType.INT)
            {
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_int"]);

                fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = DisplayNameString;

                InputField inputText = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<InputField>();

                // INT parses the submitted text directly with int.Parse. Empty or non-numeric text
                // throws inside the listener, so nothing is pushed.
                inputText.onEndEdit.AddListener(delegate (string val) { PushToAsset(int.Parse(val)); });
                UpdateField = delegate (object newValue) { if (newValue != null) inputText.text = ((int)newValue).ToString(); };
            }
            else if (fieldType == UI_FieldType.BOOL)
            {
                // BOOL pushes on every toggle change. Setting isOn in UpdateField raises the same
                // event, so a refresh with a new value is pushed back.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_bool"]);

                fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = DisplayNameString;

                Toggle toggle = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Toggle>();

                toggle.onValueChanged.AddListener(delegate (bool val) { PushToAsset(val); });
                UpdateField = delegate (object newValue) { if (newValue != null) toggle.isOn = (bool)newValue; };
            }
            else if (fieldType == UI_FieldType.DROPDOWN)
            {
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_dropdown"]);

                // The display name packs a label and the options as "Label:A/B/C", which gives
                // label "Label" and options A, B and C. Without a ':' character, IndexOf returns
                // -1 and this Substring throws.
                string DisplayName = DisplayNameString.Substring(0, DisplayNameString.IndexOf(":"));
                fieldObject.transform.Find("FieldName").GetChild(0).gameObject.GetComponent<Text>().text = DisplayName;

                Dropdown dropDown = fieldObject.GetComponentInChildren<Dropdown>();

                List<Dropdown.OptionData> optionDataList = new List<Dropdown.OptionData>();

                foreach (var str in DisplayNameString.Substring(DisplayNameString.IndexOf(":") + 1).Split('/'))
                {
                    optionDataList.Add(new Dropdown.OptionData(str));
                }
                dropDown.options = optionDataList;

                // The pushed value is the selected option's index, and UpdateField expects a boxed
                // int index in return.
                dropDown.onValueChanged.AddListener(delegate (int val) { PushToAsset(val); });
                UpdateField = delegate (object newValue) { if (newValue != null) dropDown.value = (int)newValue; };
            }
            else if (fieldType == UI_FieldType.VECTOR3)
            {
                // VECTOR3 reuses the four-input "field_vector4" prefab and removes its fourth "Va"
                // input. That removal through Destroy takes effect at the end of the frame.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_vector4"]);
                fieldObject.GetComponent<RectTransform>().sizeDelta = new Vector2(2f, 40f);

                fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = DisplayNameString;

                UnityEngine.Object.Destroy(fieldObject.transform.Find("FieldValue_Color/Text/Va").gameObject);

                InputField Vx = fieldObject.transform.Find("FieldValue_Color/Text/Vx/input").gameObject.GetComponent<InputField>();
                InputField Vy = fieldObject.transform.Find("FieldValue_Color/Text/Vy/input").gameObject.GetComponent<InputField>();
                InputField Vz = fieldObject.transform.Find("FieldValue_Color/Text/Vz/input").gameObject.GetComponent<InputField>();

                // Each axis validates only its own input and reads the other two with float.Parse,
                // then pushes the whole vector. For example, ending an edit of Vy at 5 while Vx
                // shows "1" and Vz shows "2" pushes (1, 5, 2).
                Vx.onEndEdit.AddListener(delegate (string val) {
                    float floatx = MC_HelperFunctions.ValidateFloatInput(Vx);
                    float floaty = float.Parse(Vy.text);
                    float floatz = float.Parse(Vz.text);
                    PushToAsset(new Vector3(floatx, floaty, floatz));
                });
                Vy.onEndEdit.AddListener(delegate (string val) {
                    float floatx = float.Parse(Vx.text);
                    float floaty = MC_HelperFunctions.ValidateFloatInput(Vy);
                    float floatz = float.Parse(Vz.text);
                    PushToAsset(new Vector3(floatx, floaty, floatz));
                });
                Vz.onEndEdit.AddListener(delegate (string val) {
                    float floatx = float.Parse(Vx.text);
                    float floaty = float.Parse(Vy.text);
                    float floatz = MC_HelperFunctions.ValidateFloatInput(Vz);
                    PushToAsset(new Vector3(floatx, floaty, floatz));
                });
                UpdateField = delegate (object newValue) 
                {
                    // A null value disables all three inputs and shows zeros. A Vector3 re-enables
                    // them and fills in its components.
                    if (newValue == null)
                    {
                        Vx.enabled = false;
                        Vy.enabled = false;
                        Vz.enabled = false;
                        Vx.text = "0";
                        Vy.text = "0";
                        Vz.text = "0";
                    }
                    else
                    {
                        Vx.enabled = true;
                        Vy.enabled = true;
                        Vz.enabled = true;
                        Vx.text = ((Vector3)newValue).x.ToString();
                        Vy.text = ((Vector3)newValue).y.ToString();
                        Vz.text = ((Vector3)newValue).z.ToString();
                    }
                };
            }
            else if (fieldType == UI_FieldType.MATERIAL)
            {
                // MATERIAL uses the "field_color" prefab. It shows "Mat" and a cyan swatch until
                // UpdateField supplies a real material.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_color"]);

                fieldObject.transform.FindChildRecursive("FieldName").GetChild(0).GetComponent<Text>().text = "Mat";
                fieldObject.transform.FindChildRecursive("FieldValue_Color").GetChild(0).GetComponent<Image>().color = Color.cyan;

                // The Button is added to the row's root, so clicking anywhere on the row opens the
                // picker.
                fieldObject.AddComponent<Button>().onClick.AddListener(delegate { SpawnPicker(); });

                UpdateField = delegate (object newValue) 
                {
                    // Looks up the DatabaseID as a MATERIAL asset and casts the result to
                    // Material.
                    Material mat = (Material)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)newValue, AssetType.MATERIAL);
                    var name = "DefaultName";
                    var color = Color.blue;

                    // Name and colour are read in separate try blocks, so either can fall back on
                    // its own to "DefaultName" or blue. The failure is logged only in debug mode.
                    try 
                    { 
                        name = mat.name; 
                    }
                    catch 
                    {
                        if (MCCreatorController._instance.DebugMode) Debug.Log("Couldn't get name for Mat - " + mat);
                    }
                    try 
                    { 
                        color = mat.color; 
                    }
                    catch 
                    {
                        if (MCCreatorController._instance.DebugMode) Debug.Log("Couldn't get color for Mat - " + mat);
                    }

                    fieldObject.transform.FindChildRecursive("FieldName").GetChild(0).GetComponent<Text>().text = name;
                    fieldObject.transform.FindChildRecursive("FieldValue_Color").GetChild(0).GetComponent<Image>().color = color;
                };
            }
            else if (fieldType == UI_FieldType.SPRITE)
            {
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_sprite"]);

                fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = DisplayNameString;

                fieldObject.AddComponent<Button>().onClick.AddListener(delegate { SpawnPicker(); });
                // Casts newValue to Sprite and shows it on the second child's image; a null value
                // clears the image.
                UpdateField = delegate (object newValue) { fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>().sprite = (Sprite)newValue; };
            }
            else if (fieldType == UI_FieldType.SOUND)
            {
                // SOUND rows have a source button that opens the picker, a pitch knob and a play
                // button.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_sound"]);

                fieldObject.transform.FindChildRecursive("FieldNameText").GetComponentInChildren<Text>().text = DisplayNameString;

                // Asset
                Text SourceText = fieldObject.transform.FindChildRecursive("SourceNameText").GetComponent<Text>();
                fieldObject.transform.FindChildRecursive("SourceName").GetComponent<Button>().onClick.AddListener(delegate { SpawnPicker(); });

                // Pitch
                var knob = fieldObject.transform.FindChildRecursive("KnobButton").gameObject;
                var knobComponent = knob.AddComponent<MC_PitchKnob>();
                fieldObject.transform.FindChildRecursive("PlayButton").GetComponent<Button>().onClick.AddListener(delegate 
                    { MCCreatorController._instance.PlaySound($"{SourceText.text}(p ={knobComponent.GetPitch()})"); });
                // Pushes only when the knob is released, sending what GetSourceNameAndPitch
                // returns.
                knobComponent.MouseUpEvent.AddListener(delegate { PushToAsset(knobComponent.GetSourceNameAndPitch()); });

                // Passes the incoming string to the knob component, which sets its pitch, and
                // shows the returned text as the source label.
                UpdateField = delegate (object newValue) { SourceText.text = knobComponent.SetPitchAndGetSoundNameWithoutPitch((string)newValue); };

            }
            else if (fieldType == UI_FieldType.ADD)
            {
                // ADD reuses the "field_factionunitadd" prefab labelled "Add Item". It opens the
                // per-element picker through SpawnPicker, not SpawnPickerAdd, and sets no
                // UpdateField.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_factionunitadd"]);

                fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = "Add Item";
                fieldObject.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(delegate { SpawnPicker(); });
            }
            else if (fieldType == UI_FieldType.SPACER)
            {
                // SPACER only takes up layout space; it wires no events.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_spacer"]);
            }
            else if (fieldType == UI_FieldType.TOGGLE)
            {
                // TOGGLE builds a collapsible group container.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_group"]);

                GroupFieldContent = fieldObject.transform.FindChildRecursive("Content");

                HeadVisible = headVisible;
                ToggleArrow = fieldObject.transform.FindChildRecursive("Arrow").GetChild(0).GetComponent<RectTransform>();
                // The -90 degree starting angle matches the open state that Toggle(true) sets.
                ToggleArrow.localRotation = Quaternion.Euler(0, 0, -90);

                // A headless group destroys its header and sets the content's padding to an empty
                // RectOffset, which is zero on all sides.
                if (HeadVisible)
                {
                    fieldObject.transform.FindChildRecursive("Name").GetComponent<Text>().text = DisplayNameString;
                    fieldObject.transform.FindChildRecursive("GroupHead").GetComponent<Button>().onClick.AddListener(delegate { ParentDataField.Toggle(); });
                }
                else
                {
                    UnityEngine.Object.Destroy(fieldObject.transform.FindChildRecursive("GroupHead").gameObject);
                    GroupFieldContent.GetComponent<VerticalLayoutGroup>().padding = new RectOffset();
                }
            }
            else if (fieldType == UI_FieldType.FACTION_UNIT)
            {
                // On FACTION_UNIT rows, hovering hides the index label and shows the move arrows
                // and the Bin button; leaving reverses this.
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_factionunit"]);
                var hover = fieldObject.AddComponent<MC_ButtonHoverHandler>();
                hover.onEnter.AddListener(delegate { 
                    fieldObject.transform.FindChildRecursive("MoveArrows").gameObject.SetActive(true); 
                    fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(true); 
                    fieldObject.transform.FindChildRecursive("Index").gameObject.SetActive(false); });
                hover.onExit.AddListener(delegate { 
                    fieldObject.transform.FindChildRecursive("MoveArrows").gameObject.SetActive(false); 
                    fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(false); 
                    fieldObject.transform.FindChildRecursive("Index").gameObject.SetActive(true); });

                // All three buttons route through FactionButtons using a fixed string key.
                fieldObject.transform.FindChildRecursive("Up").GetComponent<Button>().onClick.AddListener(delegate { FactionButtons("Up"); });
                fieldObject.transform.FindChildRecursive("Down").GetComponent<Button>().onClick.AddListener(delegate { FactionButtons("Down"); });
                fieldObject.transform.FindChildRecursive("Bin").GetComponent<Button>().onClick.AddListener(delegate { FactionButtons("Bin"); });

                fieldObject.transform.FindChildRecursive("Field_Name").GetComponent<Button>().onClick.AddListener(delegate { SpawnPicker(); });
                // A non-default unit ID is resolved to a name and icon. The default ID shows
                // "None" with no icon. A non-DatabaseID value leaves the name empty and does not
                // touch the parent's value.
                UpdateField = delegate (object newValue) {
                    string itemName = "";
                    Sprite itemSprite = null;

                    if (newValue is DatabaseID)
                    {
                        DatabaseID id = (DatabaseID)newValue;

                        if (id != default(DatabaseID))
                        {
                            itemName = MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, AssetType.UNIT);
                            // Looked up as a UNIT asset and cast to UnitBlueprint to read the
                            // entity's sprite icon.
                            itemSprite = ((UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)newValue, AssetType.UNIT)).Entity.SpriteIcon;
                        }
                        else itemName = "None";

                        ((MC_UIData)ParentDataField).value = newValue;
                    }

                    // The index label is rewritten on every update from ParentDataField.ListIndex,
                    // so it reflects the current position after a reorder.
                    fieldObject.transform.FindChildRecursive("Index").GetComponentInChildren<Text>().text = ParentDataField.ListIndex.ToString();
                    fieldObject.transform.FindChildRecursive("Field_Name").GetComponentInChildren<Text>().text = itemName;
                    fieldObject.transform.FindChildRecursive("Icon").GetComponent<Image>().sprite = itemSprite;
                };
            }
            else if (fieldType == UI_FieldType.FACTION_ADDUNIT)
            {
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_factionunitadd"]);
                // SpawnPickerAdd casts the parent to MC_UIList, so this type needs a list element
                // as its parent.
                fieldObject.GetComponentInChildren<Button>().onClick.AddListener(delegate { SpawnPickerAdd(); });
                UpdateField = delegate (object newValue) { fieldObject.transform.FindChildRecursive("Name").GetComponent<Text>().text = (string)newValue; };
            }
            else if (fieldType == UI_FieldType.FINDER)
            {
                fieldObject = UnityEngine.Object.Instantiate(MC_FieldMaster._instance.FieldTypes["field_finder"]);
                // Each text change runs FinderSearch with the full current text. This row never
                // touches ParentDataField.
                fieldObject.transform.FindChildRecursive("InputText").gameObject.GetComponent<InputField>().onValueChanged.AddListener(str => MC_FieldMaster._instance.FinderSearch(str));
            }

            // fieldObject is null here only when fieldType matched none of the branches above.
            if (fieldObject == null) return;


            // SetParent keeps the world position, so the local position is reset to zero right
            // after.
            fieldObject.transform.SetParent(MCCreator._instance.ContentPanel.transform);
            fieldObject.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Exposed UI functionality for 
        /// Faction Unit Buttons - Up, Down, & Bin
        /// - Only Use in Faction field
        /// </summary>
        /// <param name="button"></param>
        public void FactionButtons(string button)
        {
            // Matching is exact and case-sensitive. An unknown string moves nothing, but the
            // Redraw below still runs.
            if (button == "Up") MC_AssetHandler_Faction._instance.Faction_MoveUp((MC_UIData)ParentDataField);
            else if (button == "Down") MC_AssetHandler_Faction._instance.Faction_MoveDown((MC_UIData)ParentDataField);
            else if (button == "Bin") MC_AssetHandler_Faction._instance.Faction_RemoveUnit((MC_UIData)ParentDataField);
            
            ((MC_UIData)ParentDataField).ParentElement.Redraw();
        }

        /// <summary>
        /// Launch Asset Picker with Selected Item
        /// </summary>
        public void SpawnPicker() => MCPicker._instance.SpawnPicker((MC_UIData)ParentDataField);

        /// <summary>
        /// Launch Asset Picker for Adding Item to List
        /// </summary>
        public void SpawnPickerAdd() => MCPicker._instance.SpawnPickerAdd((MC_UIList)ParentDataField);

        /// <summary>
        /// Push Value/Change back to Element.value
        /// </summary>
        /// <param name="value"></param>
        public void PushToAsset(object value) => ParentDataField.UpdateFromField(value);

        /// <summary>
        /// Toggle Groupe Field's Content - Closes and Opens Field Group
        /// </summary>
        /// <param name="isOpen">Is Toggle Open?</param>
        public void Toggle(bool isOpen) {
            // Rotates the arrow to -90 degrees when open and to 0 when closed. ToggleArrow is set
            // only for TOGGLE fields, so any other field throws NullReferenceException here.
            if (isOpen)
            {
                ToggleArrow.localRotation = Quaternion.Euler(0, 0, -90);
            }
            else
            {
                ToggleArrow.localRotation = Quaternion.Euler(0, 0, 0);
            }
        }

        /// <summary>
        /// Destroy Field's Object
        /// </summary>
        public void Destroy()
        {
            // Destroy is deferred to the end of the frame, and clearing UpdateField stops later
            // refreshes from going through this object.
            UnityEngine.Object.Destroy(fieldObject);
            this.UpdateField = null;
        }
    }
}
