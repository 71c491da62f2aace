/*
 * Builds one row of the editor's field panel. For the given UI_FieldType, the constructor
 * instantiates a prefab from MC_FieldMaster, fills in its labels and wires its controls, then
 * parents the row under the creator's content panel. Values flow both ways through the owning
 * MC_UIElement. The element calls UpdateField to show a stored value, and user edits return
 * through PushToAsset, which filters them with MC_Ed2Rows, or through direct UpdateFromField
 * calls. Picker, faction-list and group-toggle actions go through the helper methods near the end.
 * Static helpers split "Title:a/b/c" dropdown labels and shorten long captions.
 */
using System.Collections.Generic;
using GarneNo.Helpers;
using UnityEngine;
using UnityEngine.UI;
using System;
using Landfall.TABS;
using Unity.Entities;
using GarneNo.Database;
using GarneNo.Assets;

namespace GarneNo.Fields
{
    //UI Fields
    public class MC_UIField
    {
        #region params
        ///<summary> Dropdown display labels → (category title, option names). Long labels are split once and cached,
        /// so the ":" scan + option-array allocation happen only the first time such a label is shown. </summary>
        private static readonly Dictionary<string, KeyValuePair<string, string[]>> dropdownParts =
            new Dictionary<string, KeyValuePair<string, string[]>>();

        /// <summary>
        /// The row's instantiated widget; every handler below reaches into it by child name or
        /// index. It stays null when the field type matches no case, and then the row is never
        /// parented.
        /// </summary>
        public GameObject fieldObject;
        /// <summary>
        /// The data element this row edits and reports to. Cases that read or store a value cast it
        /// to MC_UIData, and SpawnPickerAdd casts it to MC_UIList, so the element's runtime type
        /// must match the field type.
        /// </summary>
        public MC_UIElement ParentDataField;
        /// <summary>
        /// Set by the constructor to a per-type display routine. ADD, SPACER, TOGGLE and
        /// SEARCHFIELD never assign it, so it stays null for those rows, and Destroy sets it back
        /// to null.
        /// </summary>
        public Action<object> UpdateField;
        /// <summary>
        /// Assigned only for HOME_ITEM rows; for every other type it stays null.
        /// </summary>
        public Action<Color, bool> SetColor;
        /// <summary>
        /// The "Content" transform of a TOGGLE group, under which child rows can be placed; it is
        /// null for other types.
        /// </summary>
        public Transform GroupFieldContent;
        /// <summary>
        /// The arrow graphic of a TOGGLE group. Toggle(bool) rotates it, so calling Toggle on a row
        /// of any other type dereferences null.
        /// </summary>
        private RectTransform ToggleArrow;
        /// <summary>
        /// Copied from the constructor argument only in the TOGGLE case; it decides whether the
        /// group head is kept.
        /// </summary>
        public bool HeadVisible;
        /// <summary>
        /// The type the row was built as, kept so other code can tell rows apart after
        /// construction.
        /// </summary>
        public UI_FieldType FieldType;
        /// <summary>
        /// Read only in the HOME_ITEM and PICKITEM cases, and only while the constructor runs.
        /// </summary>
        public Color TextColor;
        public bool CustomTextColor;

        // The widget's own colour block, captured once when it's built so SetColor can revert to it.
        private ColorBlock ListButtonColors;

        /// <summary>Split a picker label "CATEGORY:a/b/c" into its title and options (long labels are
        /// cached see <see cref="dropdownParts"/>).</summary>
        private static void DropdownParts(string label, out string title, out string[] options)
        {
            // A cached entry hands back the same options array each time, so callers must not
            // modify the array they receive.
            KeyValuePair<string, string[]> cached;
            if (dropdownParts.TryGetValue(label, out cached))
            {
                title = cached.Key;
                options = cached.Value;
                return;
            }
            // Splits at the first colon, so any later colons stay inside the options. A label with
            // no colon makes colon -1, and Substring(0, -1) throws. For example, "Mode:Fast/Slow"
            // gives title "Mode" and options ["Fast", "Slow"].
            int colon = label.IndexOf(":");
            title = label.Substring(0, colon);
            options = label.Substring(colon + 1).Split('/');
            // Only labels longer than 256 characters are cached, and only until 512 entries exist.
            // After that, new long labels are split on every call, because nothing is ever
            // evicted.
            if (label.Length > 256 && dropdownParts.Count < 512)
                dropdownParts[label] = new KeyValuePair<string, string[]>(title, options);
        }

        /// <summary>Short caption for a long option: drops the trailing " (...)" part when there is one.</summary>
        internal static string CaptionOf(string option)
        {
            // Null, empty and short options of 30 characters or fewer come back unchanged.
            if (string.IsNullOrEmpty(option) || option.Length <= 30)
                return option;
            // A paren index below 6 covers both the no-match case (-1) and a " (" so early that
            // cutting there would leave almost nothing. For example, "Shield Bearer (heavy
            // infantry variant)" is 38 long with " (" at 13, so it returns "Shield Bearer".
            int paren = option.IndexOf(" (");
            if (paren < 6)
                return option;
            return option.Substring(0, paren);
        }

        /// <summary>Let the caption shrink to fit the button instead of spilling over it.</summary>
        internal static void CrispCaption(Text caption)
        {
            // A missing caption is ignored, so callers can pass captionText without checking it
            // first.
            if (caption == null) return;
            // Best fit picks a size between 13 and 18. Text wraps horizontally, and anything that
            // still doesn't fit vertically is cut off.
            caption.resizeTextForBestFit = true;
            caption.resizeTextMinSize = 13;
            caption.resizeTextMaxSize = 18;
            caption.horizontalOverflow = HorizontalWrapMode.Wrap;
            caption.verticalOverflow = VerticalWrapMode.Truncate;
        }
        #endregion params

        #region fields
        /// <summary>
        /// parentData must be non-null, because its DisplayName and ParamName are read before the
        /// switch. headVisible matters only for TOGGLE rows, and deletable only for LISTITEM rows.
        /// </summary>
        public MC_UIField(UI_FieldType fieldType, MC_UIElement parentData, bool headVisible = true, bool deletable = true)
        {
            ParentDataField = parentData;
            // The visible label comes from MC_FieldText.Label, which receives both the element's
            // display name and the field type. paramName keeps the raw parameter name for pickers
            // and tooltips.
            string displayName = MC_FieldText.Label(parentData.DisplayName, fieldType);
            string paramName = parentData.ParamName;
            FieldType = fieldType;

            // Every case instantiates its own prefab and assigns the handlers it needs. A type
            // with no case leaves fieldObject null.
            switch (fieldType)
            {
                // HOME_ITEM rows take their starting value from the decoded parameter name, before
                // the widget exists.
                case UI_FieldType.HOME_ITEM:
                    {
                        ((MC_UIData)ParentDataField).value = MC_Compat.DecodeID(paramName);

                        // Each prefab is looked up in FieldTypes by a fixed key, so the key must
                        // be registered before any row of that type is built.
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_name"]);
                        fieldObject.GetComponentInChildren<Text>().text = displayName;
                        if (CustomTextColor)
                            fieldObject.GetComponentInChildren<Text>().color = TextColor;

                        // A click is handed to the data element's ListItemClicked; the row itself
                        // stores no selection state.
                        fieldObject.GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            ParentDataField.ListItemClicked();
                        });

                        // The base widget's own colour blocks (one row shifts the whole ladder, so the press shade stays in range).
                        ListButtonColors = fieldObject.GetComponentInChildren<Button>().colors;
                        // revert restores the block captured above. Otherwise a copy of that block
                        // (ColorBlock is a struct) gets the new colour for normal, highlighted and
                        // pressed, and its remaining entries keep their captured values.
                        SetColor = delegate (Color color, bool revert)
                        {
                            if (revert)
                            {
                                fieldObject.GetComponent<Button>().colors = ListButtonColors;
                                return;
                            }
                            ColorBlock colors = ListButtonColors;
                            colors.normalColor = color;
                            colors.highlightedColor = color;
                            colors.pressedColor = color;
                            fieldObject.GetComponent<Button>().colors = colors;
                        };

                        // newValue is unboxed straight to DatabaseID, so it must be a boxed
                        // DatabaseID; null or any other type throws. The default ID shows "None"
                        // and clears the stored value to null.
                        UpdateField = (object newValue) =>
                        {
                            if ((DatabaseID)newValue == default(DatabaseID))
                            {
                                fieldObject.GetComponentInChildren<Text>().text = "None";
                                ((MC_UIData)ParentDataField).value = null;
                            }
                            else
                            {
                                ((MC_UIData)ParentDataField).value = newValue;
                                // A real ID is stored, and its display name is resolved against
                                // the element's valueAssetType.
                                fieldObject.GetComponentInChildren<Text>().text = MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                            }
                        };
                        break;
                    }

                // ITEM rows show a name and a value button; clicking the button opens the shared
                // asset picker for this element.
                case UI_FieldType.ITEM:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_item"]);
                        // The first child of "FieldName" holds the label text, and the first child
                        // of "FieldValue_String" holds the value text that UpdateField later
                        // rewrites.
                        fieldObject.transform.FindChildRecursive("FieldName").GetChild(0).GetComponent<Text>().text = displayName;
                        fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = "Default";

                        fieldObject.GetComponentInChildren<Button>().onClick.AddListener(delegate ()
                        {
                            SpawnPicker();
                        });

                        // Only a DatabaseID is stored back into the element. A string is shown but
                        // not stored, and null or any other type leaves the text empty.
                        UpdateField = (object newValue) =>
                        {
                            string newString = "";
                            if (newValue is DatabaseID)
                            {
                                DatabaseID dbID = (DatabaseID)newValue;
                                newString = dbID == default(DatabaseID) ? ("None") : MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                                ((MC_UIData)ParentDataField).value = newValue;
                            }
                            else if (newValue is string)
                                newString = (string)newValue;

                            // A db name is in-game programming syntax, so surface its clean display name
                            // here (e.g. PanelTreasure01 -> Treasure), mirroring the picker and row labels.
                            if (!string.IsNullOrEmpty(newString) && newString != "None" && !newString.StartsWith("("))
                                newString = MC_Names.Pretty(newString);

                            // The Unit model / Unit entity / UI-entity pickers AND their NONE-AFFECTED check
                            // boxes (MCB:/MCU:/MCUE:/MCMuzzle:) carry the slot name in the field's own label,
                            // so name the FIELD after it, "Model:  PanelTreasure01", "NONE-AFFECTED:  True".
                            // A box is saved as a string now (a category ref, for the entity boxes), so it
                            // shows True/False like a check box without ever reading the thing it points at.
                            string pn = ParentDataField.ParamName ?? "";
                            // Example: ParamName "MCU:…" with DisplayName "Model" and an empty
                            // value gives "Model:  None". Rows without these prefixes show an
                            // empty value as blank text.
                            if (pn.StartsWith("MCB:") || pn.StartsWith("MCU:") || pn.StartsWith("MCUE:") || pn.StartsWith("MCMuzzle:"))
                                newString = ParentDataField.DisplayName + ":  " + (string.IsNullOrEmpty(newString) ? "None" : newString);
                            // This overwrites the "Default" placeholder set at construction.
                            fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = newString;
                        };
                        break;
                    }

                // LISTITEM rows behave like ITEM rows but add an optional bin button. The two
                // debug lines only report whether the prefab key is registered.
                case UI_FieldType.LISTITEM:
                    {
                        if (MCCreatorController._instance.DebugMode)
                            Debug.Log("MC_UIField Creating LISTITEM TypesDict = " + MC_FieldMaster._instance.FieldTypes);
                        if (MCCreatorController._instance.DebugMode)
                            Debug.Log("MC_UIField Creating LISTITEM TypesDict HasKey =" + MC_FieldMaster._instance.FieldTypes.ContainsKey("field_listitem"));
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_listitem"]);
                        fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = "Default";

                        // Here only the value area is the picker button, unlike ITEM, where the
                        // first Button found in the row is used.
                        fieldObject.transform.FindChildRecursive("FieldValue_String").GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            SpawnPicker();
                        });

                        // A bin click sends null straight to UpdateFromField, bypassing
                        // PushToAsset and its MC_Ed2Rows filter. It then attaches a hover handler
                        // that shows the bin while the pointer is over the row and hides it when
                        // the pointer leaves.
                        if (deletable)
                        {
                            fieldObject.transform.FindChildRecursive("Bin").GetComponent<Button>().onClick.AddListener(delegate ()
                            {
                                ParentDataField.UpdateFromField(null);
                                MC_ButtonHoverHandler buttonHover = fieldObject.AddComponent<MC_ButtonHoverHandler>();
                                buttonHover.onEnter.AddListener(delegate ()
                                {
                                    fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(true);
                                });
                                buttonHover.onExit.AddListener(delegate ()
                                {
                                    fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(false);
                                });
                            });
                        }
                        else
                        {
                            // DestroyImmediate removes the bin at once instead of at the end of
                            // the frame, so nothing found later in the row's hierarchy includes
                            // it.
                            UnityEngine.Object.DestroyImmediate(fieldObject.transform.FindChildRecursive("Bin").gameObject);
                        }

                        // Same display rules as ITEM: DatabaseIDs are stored and named, strings
                        // are shown but not stored, and prefixed slot rows get their display name
                        // in front of the value.
                        UpdateField = (object newValue) =>
                        {
                            string newString = "";
                            if (newValue is DatabaseID)
                            {
                                DatabaseID dbID = (DatabaseID)newValue;
                                newString = dbID == default(DatabaseID) ? ("None") : MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                                ((MC_UIData)ParentDataField).value = newValue;
                            }
                            else if (newValue is string)
                                newString = (string)newValue;

                            // A db name is in-game programming syntax, so surface its clean display name
                            // here (e.g. PanelTreasure01 -> Treasure), mirroring the picker and row labels.
                            if (!string.IsNullOrEmpty(newString) && newString != "None" && !newString.StartsWith("("))
                                newString = MC_Names.Pretty(newString);

                            // The Unit model / Unit entity / UI-entity pickers AND their NONE-AFFECTED check
                            // boxes (MCB:/MCU:/MCUE:/MCMuzzle:) carry the slot name in the field's own label,
                            // so name the FIELD after it, "Model:  PanelTreasure01", "NONE-AFFECTED:  True".
                            // A box is saved as a string now (a category ref, for the entity boxes), so it
                            // shows True/False like a check box without ever reading the thing it points at.
                            string pn = ParentDataField.ParamName ?? "";
                            if (pn.StartsWith("MCB:") || pn.StartsWith("MCU:") || pn.StartsWith("MCUE:") || pn.StartsWith("MCMuzzle:"))
                                newString = ParentDataField.DisplayName + ":  " + (string.IsNullOrEmpty(newString) ? "None" : newString);
                            fieldObject.transform.FindChildRecursive("FieldValue_String").GetChild(0).GetComponent<Text>().text = newString;
                        };
                        break;
                    }
                // Reuses the plain name prefab of HOME_ITEM. It starts with "Default" instead of
                // the label, and a click opens the picker.
                case UI_FieldType.PICKITEM:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_name"]);
                        fieldObject.GetComponentInChildren<Text>().text = ("Default");
                        if (CustomTextColor)
                            fieldObject.GetComponentInChildren<Text>().color = TextColor;

                        fieldObject.GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            SpawnPicker();
                        });


                        // Unlike ITEM, string values are shown as given: they are not prettified
                        // and get no slot-name prefix.
                        UpdateField = (object newValue) =>
                        {
                            string newString = "";
                            if (newValue is DatabaseID)
                            {
                                DatabaseID dbID = (DatabaseID)newValue;
                                newString = dbID == default(DatabaseID) ? ("None") : MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, ((MC_UIData)ParentDataField).valueAssetType);
                                ((MC_UIData)ParentDataField).value = newValue;
                            }
                            if (newValue is string)
                                newString = (string)newValue;

                            // Null or an unexpected type blanks the text.
                            fieldObject.GetComponentInChildren<Text>().text = newString;
                        };
                        break;
                    }
                // The prefab's placeholder Text is turned into a live InputField at runtime. The
                // Text becomes the input's own text component, and raycastTarget is switched on so
                // clicks reach it.
                case UI_FieldType.EDITTEXT:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_string"]);
                        fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = displayName;
                        Text inputPlaceholderText = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Text>();
                        inputPlaceholderText.raycastTarget = true;
                        InputField inputField = fieldObject.transform.GetChild(1).GetChild(0).gameObject.AddComponent<InputField>();
                        inputField.textComponent = inputPlaceholderText;
                        // Set before the listener is attached, so this starting text is not pushed
                        // to the asset.
                        inputField.text = "value";
                        // Every keystroke pushes the validated string, not only the final
                        // committed text.
                        inputField.onValueChanged.AddListener(delegate (string text3)
                        {
                            string newString = MC_HelperFunctions.ValidateStringInput(inputField);
                            PushToAsset(newString);
                        });

                        UpdateField = (object newValue) =>
                        {
                            // SetTextWithoutNotify shows a loaded value without firing
                            // onValueChanged, so displaying a value does not push it straight
                            // back. The cast requires a string or null.
                            inputField.SetTextWithoutNotify((string)newValue);
                        };
                        break;
                    }
                // FLOAT rows push only on onEndEdit, that is, when editing is committed. The "0"
                // written first does not push, because the listener is attached afterwards.
                case UI_FieldType.FLOAT:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_float"]);
                        fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = displayName;
                        InputField inputText = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<InputField>();
                        inputText.text = "0";
                        inputText.onEndEdit.AddListener(delegate (string text3)
                        {
                            // The text is passed through ValidateFloatInput before the float is
                            // pushed.
                            float value = MC_HelperFunctions.ValidateFloatInput(inputText);
                            PushToAsset(value);
                        });

                        // Null is ignored. Any other value must be a boxed float, since unboxing a
                        // boxed int or double to float throws.
                        UpdateField = (object newValue) =>
                        {
                            if (newValue != null)
                                inputText.text = ((float)newValue).ToString();
                        };
                        break;
                    }

                case UI_FieldType.INT:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_int"]);
                        fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = displayName;
                        InputField inputText2 = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<InputField>();
                        // Text that int.TryParse rejects, such as "12a", pushes nothing and stays
                        // in the box as typed.
                        inputText2.onEndEdit.AddListener(delegate (string text3)
                        {
                            int parsed;
                            if (int.TryParse(text3, out parsed))
                                PushToAsset(parsed);
                        });

                        // Null is ignored. Otherwise the value must be a boxed int.
                        UpdateField = (object newValue) =>
                        {
                            if (newValue != null)
                                inputText2.text = ((int)newValue).ToString();
                        };
                        break;
                    }
                case UI_FieldType.BOOL:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_bool"]);
                        fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = displayName;
                        Toggle toggle = fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Toggle>();
                        // Each flip of the toggle pushes its new state at once.
                        toggle.onValueChanged.AddListener(delegate (bool flag)
                        {
                            PushToAsset(flag);
                        });
                        // SetIsOnWithoutNotify keeps a loaded value from firing the listener above
                        // and echoing back to the asset.
                        UpdateField = (object newValue) =>
                        {
                            if (newValue != null)
                                toggle.SetIsOnWithoutNotify((bool)newValue);
                        };
                        break;
                    }
                // DROPDOWN labels take the "Title:a/b/c" form. The title fills the name slot, and
                // the part after the colon becomes the option list.
                case UI_FieldType.DROPDOWN:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_dropdown"]);

                        // Split "Title:a/b/c" (cached above for long labels).
                        DropdownParts(displayName, out string fieldTitle, out string[] fieldParams);
                        fieldObject.transform.Find("FieldName").GetChild(0).gameObject.GetComponent<Text>().text = fieldTitle;
                        Dropdown fieldDropDown = fieldObject.GetComponentInChildren<Dropdown>();

                        // Up to 8 options stay on the stock dropdown, whose selected index is what
                        // gets pushed. Example: "Mode:Fast/Slow" builds two options, each
                        // translated by MC_Lang.T.
                        if (fieldParams.Length <= 8)
                        {
                            // Short lists go on the stock dropdown (fits on screen). Each label is shown in
                            // the active language via MC_Lang.T.
                            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
                            for (int nm = 0; nm < fieldParams.Length; nm++)
                                options.Add(new Dropdown.OptionData(MC_Lang.T(fieldParams[nm])));
                            fieldDropDown.options = options;
                        }
                        else
                        {
                            // Long lists can't fit on screen, so the stock dropdown is replaced by a button
                            // in its own slot that opens the option picker.
                            MC_UIField dropdownField = this;
                            // The target graphic and caption are read into locals before the
                            // dropdown component is destroyed, because the closures below still
                            // need them afterwards.
                            Graphic hitGraphic = fieldDropDown.targetGraphic;
                            string title = fieldTitle;
                            string[] options = fieldParams;
                            // current is shared by onPick, the click handler and UpdateField, so
                            // the picker always opens at the last picked or loaded index.
                            int current = 0;
                            Text caption = fieldDropDown.captionText;
                            // A pick stores its index, shows the shortened caption and pushes the
                            // index, not the text, so saved values match the stock dropdown's.
                            Action<int> onPick = (int picked) =>
                            {
                                current = picked;
                                if (caption != null)
                                    caption.text = CaptionOf(options[picked]);
                                dropdownField.PushToAsset(picked);
                            };

                            GameObject root = fieldDropDown.gameObject;
                            // The dropdown is removed at once so the Button added next takes over
                            // the same object. The button reuses the captured graphic for its hit
                            // area.
                            UnityEngine.Object.DestroyImmediate(fieldDropDown);
                            Button button = root.AddComponent<Button>();
                            if (caption != null)
                            {
                                CrispCaption(caption);
                                // options[0] always exists here, because this branch runs only
                                // when there are more than 8 options.
                                caption.text = CaptionOf(options[0]);
                            }

                            button.targetGraphic = hitGraphic;
                            button.onClick.AddListener(delegate ()
                            {
                                // The picker is given the element's parameter name along with the
                                // title, options and current index, and it reports back through
                                // onPick.
                                MC_EditorTools.OpenOptionPicker(title, options, current, paramName, onPick);
                            });

                            UpdateField = (object newValue) =>
                            {
                                if (newValue != null)
                                {
                                    // Out-of-range values are clamped before indexing. With 12
                                    // options, 15 becomes 11 and -1 becomes 0.
                                    current = Mathf.Clamp((int)newValue, 0, options.Length - 1);
                                    if (caption != null)
                                        caption.text = CaptionOf(options[current]);
                                }
                            };
                            // This break leaves the whole switch, so the long-list path skips the
                            // stock listener and UpdateField set up below.
                            break;
                        }

                        // The stock path pushes the selected index on every change.
                        fieldDropDown.onValueChanged.AddListener(delegate (int num4)
                        {
                            PushToAsset(num4);
                        });

                        UpdateField = (object newValue) =>
                        {
                            // Null is ignored. Otherwise the value must be a boxed int, which is
                            // applied without firing onValueChanged.
                            if (newValue != null)
                                fieldDropDown.SetValueWithoutNotify((int)newValue);
                        };
                        break;
                    }
                // Reuses the four-input vector prefab and removes its "Va" input. Destroy takes
                // effect at the end of the frame.
                case UI_FieldType.VECTOR3:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_vector4"]);
                        // A 3-component field uses only the first row of field_vector4, so give that row its
                        // full height or the inputs clip.
                        fieldObject.GetComponent<RectTransform>().sizeDelta = new Vector2(2f, 40f);
                        fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = displayName;
                        GameObject valueGameObject = fieldObject.transform.Find("FieldValue_Color/Text/Va").gameObject;
                        UnityEngine.Object.Destroy(valueGameObject);
                        InputField vx = fieldObject.transform.Find("FieldValue_Color/Text/Vx/input").gameObject.GetComponent<InputField>();
                        InputField vy = fieldObject.transform.Find("FieldValue_Color/Text/Vy/input").gameObject.GetComponent<InputField>();
                        InputField vz = fieldObject.transform.Find("FieldValue_Color/Text/Vz/input").gameObject.GetComponent<InputField>();
                        // The check matches "Colour" and "Color" in any case. Both tests are
                        // needed, because "Colour" does not contain "Color".
                        if (parentData.DisplayName != null && parentData.DisplayName.IndexOf("Colour", StringComparison.OrdinalIgnoreCase) >= 0
                                || parentData.DisplayName != null && parentData.DisplayName.IndexOf("Color", StringComparison.OrdinalIgnoreCase) >= 0)
                            // Colour fields get a swatch with a pop-up slider next to the inputs.
                            MC_RgbSwatch.AddTo(fieldObject, vx, vy, vz, (Vector3 v) =>
                            {
                                // A swatch change writes all three boxes before pushing, so they
                                // match what was stored.
                                vx.text = v.x.ToString();
                                vy.text = v.y.ToString();
                                vz.text = v.z.ToString();
                                PushToAsset(v);
                            });
                        // Editing one axis validates that box and reads the other two with
                        // float.Parse, which throws on text it cannot parse. A push sends all
                        // three components together.
                        vx.onEndEdit.AddListener(delegate (string text3)
                        {
                            float fx = MC_HelperFunctions.ValidateFloatInput(vx);
                            float fy = float.Parse(vy.text);
                            float fz = float.Parse(vz.text);
                            PushToAsset(new Vector3(fx, fy, fz));
                        });
                        vy.onEndEdit.AddListener(delegate (string text3)
                        {
                            float fx = float.Parse(vx.text);
                            float fy = MC_HelperFunctions.ValidateFloatInput(vy);
                            float fz = float.Parse(vz.text);
                            PushToAsset(new Vector3(fx, fy, fz));
                        });
                        vz.onEndEdit.AddListener(delegate (string text3)
                        {
                            float fx = float.Parse(vx.text);
                            float fy = float.Parse(vy.text);
                            float fz = MC_HelperFunctions.ValidateFloatInput(vz);
                            PushToAsset(new Vector3(fx, fy, fz));
                        });

                        // Null disables the three inputs and shows zeros. Any other value must be
                        // a boxed Vector3.
                        UpdateField = (object newValue) =>
                        {
                            if (newValue == null)
                            {
                                vx.enabled = false; vy.enabled = false; vz.enabled = false;
                                vx.text = "0"; vy.text = "0"; vz.text = "0";
                            }
                            else
                            {
                                vx.enabled = true; vy.enabled = true; vz.enabled = true;
                                vx.text = ((Vector3)newValue).x.ToString();
                                vy.text = ((Vector3)newValue).y.ToString();
                                vz.text = ((Vector3)newValue).z.ToString();
                            }
                        };
                        break;
                    }
                // MATERIAL rows reuse the colour prefab. The label starts as "Mat" and UpdateField
                // replaces it with the material's row label.
                case UI_FieldType.MATERIAL:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_color"]);
                        fieldObject.transform.FindChildRecursive("FieldName").GetChild(0).GetComponent<Text>().text = "Mat";
                        Toggle boolToggle = fieldObject.transform.FindChildRecursive("FieldValue_Bool").GetComponentInChildren<Toggle>();
                        Transform fieldValue = fieldObject.transform.FindChildRecursive("FieldValue_Color");
                        Image fieldValueImage = fieldValue.GetChild(0).GetComponent<Image>();
                        fieldValueImage.color = Color.cyan;

                        // The colour tile gets a Button added at runtime. With the toggle on it
                        // opens the asset picker, and with it off it opens the colour picker.
                        fieldValue.gameObject.AddComponent<Button>().onClick.AddListener(delegate ()
                        {
                            if (boolToggle.isOn)
                                SpawnPicker();
                            else
                                SpawnColorPicker();
                        });

                        UpdateField = (object newValue) =>
                        {
                            // newValue must be a non-null Material, because its name is read on
                            // the next lines without a check.
                            Material newMat = (Material)newValue;
                            string newMatName = "DefaultName";
                            Color newColor = Color.blue;

                            // A name without "custom_", compared in lower case, counts as a stock
                            // material and turns the toggle on. A "custom_" material turns it off.
                            bool defaultMat = !newMat.name.ToLower().Contains("custom_");
                            if (defaultMat)
                                boolToggle.isOn = true;
                            else
                                boolToggle.isOn = false;

                            // If RowLabel throws, the label stays "DefaultName", and the failure
                            // is logged only in debug mode.
                            try
                            {
                                // The saved row's honest label (the pick itself is written at save time).
                                newMatName = MC_MatSpec.RowLabel(newMat);
                            }
                            catch
                            {
                                if (MCCreatorController._instance.DebugMode)
                                    Debug.Log("Couldn't get name for Mat - " + newMat);
                            }

                            // The tile shows the material colour with alpha forced to 1. It stays
                            // blue if reading the colour throws.
                            try
                            {
                                newColor = newMat.color;
                                newColor.a = 1f;
                            }
                            catch
                            {
                                if (MCCreatorController._instance.DebugMode)
                                    Debug.Log("Couldn't get color for Mat - " + newMat);
                            }

                            fieldObject.transform.FindChildRecursive("FieldName").GetChild(0).GetComponent<Text>().text = newMatName;
                            fieldObject.transform.FindChildRecursive("FieldValue_Color").GetChild(0).GetComponent<Image>().color = newColor;
                        };
                        break;
                    }
                // SPRITE rows are clickable as a whole, through a Button added to the root, and
                // open the picker.
                case UI_FieldType.SPRITE:
                    fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_sprite"]);
                    fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = displayName;
                    fieldObject.AddComponent<Button>().onClick.AddListener(delegate ()
                    {
                        SpawnPicker();
                    });

                    UpdateField = (object newValue) =>
                    {
                        // newValue is cast to Sprite, so null clears the image.
                        fieldObject.transform.GetChild(1).GetChild(0).gameObject.GetComponent<Image>().sprite = ((Sprite)newValue);
                    };
                    break;

                // SOUND rows combine a source-name button, a pitch knob and a play button.
                case UI_FieldType.SOUND:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_sound"]);
                        fieldObject.transform.FindChildRecursive("FieldNameText").GetComponentInChildren<Text>().text = displayName;
                        Text SourceText = fieldObject.transform.FindChildRecursive("SourceNameText").GetComponent<Text>();

                        Button SourcePicker = fieldObject.transform.FindChildRecursive("SourceName").GetComponent<Button>();
                        SourcePicker.onClick.AddListener(delegate ()
                        {
                            SpawnPicker();
                        });

                        // The pitch knob is added at runtime. It both parses the stored value in
                        // UpdateField and builds the string that gets pushed back.
                        GameObject knob = fieldObject.transform.FindChildRecursive("KnobButton").gameObject;
                        MC_PitchKnob knobComponent = knob.AddComponent<MC_PitchKnob>();

                        Button PlayButton = fieldObject.transform.FindChildRecursive("PlayButton").GetComponent<Button>();
                        // Play appends "(p =" plus the knob's current pitch to the shown source
                        // name and passes that string to PlaySound.
                        PlayButton.onClick.AddListener(delegate ()
                        {
                            MCCreatorController._instance.PlaySound(SourceText.text + "(p =" + knobComponent.GetPitch().ToString() + ")");
                        });

                        // The value is pushed only when the knob is released, not while it is
                        // being dragged.
                        knobComponent.MouseUpEvent.AddListener(delegate
                        {
                            string soundNameAndPitch = knobComponent.GetSourceNameAndPitch();
                            Debug.Log("SRC PITCH = " + soundNameAndPitch);
                            this.PushToAsset(soundNameAndPitch);
                        });



                        UpdateField = (object newValue) =>
                        {
                            // The stored string goes through the knob, which takes its pitch part.
                            // The label shows only the name without the pitch.
                            SourceText.text = knobComponent.SetPitchAndGetSoundNameWithoutPitch((string)newValue);
                        };
                        break;
                    }
                // ADD rows only open the picker; UpdateField is never set, so it stays null.
                case UI_FieldType.ADD:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_factionunitadd"]);
                        fieldObject.transform.GetChild(0).GetChild(0).gameObject.GetComponent<Text>().text = MC_Lang.T("Add Item");

                        fieldObject.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            SpawnPicker();
                        });
                        break;
                    }
                // SPACER rows have no handlers and no UpdateField.
                case UI_FieldType.SPACER:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_spacer"]);
                        break;
                    }
                // The note text is set once by MC_FieldNote.Setup. The no-op UpdateField lets
                // callers update every row without a null check.
                case UI_FieldType.NOTE:
                    {
                        // Reusing field_bool for its empty row: a line that explains the field above it.
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_bool"]);
                        fieldObject.name = "field_note";
                        MC_FieldNote.Setup(fieldObject, displayName);

                        UpdateField = (object newValue) => { };
                        break;
                    }
                // TOGGLE rows are group containers. The arrow starts at -90°, the same angle
                // Toggle(true) uses for an open group.
                case UI_FieldType.TOGGLE:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_group"]);
                        GroupFieldContent = fieldObject.transform.FindChildRecursive("Content");

                        HeadVisible = headVisible;
                        ToggleArrow = fieldObject.transform.FindChildRecursive("Arrow").GetChild(0).GetComponent<RectTransform>();
                        ToggleArrow.localRotation = Quaternion.Euler(0, 0, -90f);

                        if (HeadVisible)
                        {
                            fieldObject.transform.FindChildRecursive("Name").GetComponent<Text>().text = displayName;
                            // The head click goes to the element's Toggle. This row changes only
                            // its arrow, through Toggle(bool).
                            fieldObject.transform.FindChildRecursive("GroupHead").GetComponent<Button>().onClick.AddListener(delegate ()
                            {
                                ParentDataField.Toggle();
                            });
                        }
                        else
                        {
                            // Without a head, the group's padding is zeroed so the contents sit
                            // flush in the panel.
                            UnityEngine.Object.Destroy(fieldObject.transform.FindChildRecursive("GroupHead").gameObject);
                            GroupFieldContent.GetComponent<VerticalLayoutGroup>().padding = new RectOffset();
                        }

                        break;
                    }
                // FACTION_UNIT rows show the index while idle. On hover they hide it and show the
                // move arrows and bin.
                case UI_FieldType.FACTION_UNIT:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_factionunit"]);
                        MC_ButtonHoverHandler buttonHover = fieldObject.AddComponent<MC_ButtonHoverHandler>();
                        buttonHover.onEnter.AddListener(delegate ()
                        {
                            fieldObject.transform.FindChildRecursive("MoveArrows").gameObject.SetActive(true);
                            fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(true);
                            fieldObject.transform.FindChildRecursive("Index").gameObject.SetActive(false);
                        });
                        buttonHover.onExit.AddListener(delegate ()
                        {
                            fieldObject.transform.FindChildRecursive("MoveArrows").gameObject.SetActive(false);
                            fieldObject.transform.FindChildRecursive("Bin").gameObject.SetActive(false);
                            fieldObject.transform.FindChildRecursive("Index").gameObject.SetActive(true);
                        });

                        // Up, Down and Bin all go through FactionButtons, which also redraws the
                        // list.
                        fieldObject.transform.FindChildRecursive("Up").GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            FactionButtons("Up");
                        });
                        fieldObject.transform.FindChildRecursive("Down").GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            FactionButtons("Down");
                        });
                        fieldObject.transform.FindChildRecursive("Bin").GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            FactionButtons("Bin");
                        });

                        // Clicking the unit name opens the picker to swap the unit.
                        Button NameButton = fieldObject.transform.FindChildRecursive("Field_Name").GetComponent<Button>();
                        NameButton.onClick.AddListener(delegate ()
                        {
                            SpawnPicker();
                        });

                        // A non-default ID is looked up as a UnitBlueprint. It shows "[cost] name"
                        // plus the unit's icon; for example, cost 120 and name "Archer" show
                        // "[120] Archer".
                        UpdateField = (object newValue) =>
                        {
                            string newString = "";
                            Sprite newSprite = null;
                            DatabaseID dbID;
                            // The default ID shows "None" with no icon. Anything other than a
                            // DatabaseID leaves an empty name and icon, and nothing is stored.
                            if (newValue is DatabaseID)
                            {
                                dbID = (DatabaseID)newValue;
                                if (dbID != default(DatabaseID))
                                {
                                    UnitBlueprint blueprint = (UnitBlueprint)MC_DatabaseMaster._instance.GetItemByGUID((DatabaseID)newValue, AssetType.UNIT);
                                    newString = "[" + MC_AssetHandler_Faction.UnitCost(blueprint, false).ToString() + "] " + MC_DatabaseMaster._instance.GetDisplayNameFromGUID((DatabaseID)newValue, AssetType.UNIT);
                                    newSprite = blueprint.Entity.SpriteIcon;
                                }
                                else
                                    newString = "None";
                                ((MC_UIData)ParentDataField).value = newValue;
                            }
                            // The index text is refreshed on every update, so it follows the row's
                            // current ListIndex after moves.
                            fieldObject.transform.FindChildRecursive("Index").GetComponentInChildren<Text>().text = ParentDataField.ListIndex.ToString();
                            fieldObject.transform.FindChildRecursive("Field_Name").GetComponentInChildren<Text>().text = newString;
                            fieldObject.transform.FindChildRecursive("Icon").GetComponent<Image>().sprite = newSprite;
                        };
                        break;

                    }
                // FACTION_SORT is a plain button. It sorts the active faction by cost and then
                // redraws the parent element so the rows show the new order.
                case UI_FieldType.FACTION_SORT:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_name"]);
                        fieldObject.GetComponentInChildren<Text>().text = displayName;

                        fieldObject.GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            MC_AssetHandler_Faction._instance.Faction_SortByCost();
                            ParentDataField.ParentElement.Redraw();

                        });

                        // Only string values change the label; null and other types are ignored.
                        UpdateField = (object newValue) =>
                        {
                            string newString = newValue as string;
                            if (newString != null)
                                fieldObject.GetComponentInChildren<Text>().text = newString;
                        };
                        break;
                    }

                // FACTION_COLOR rows open an RGB picker for the active faction's colour. An alpha
                // at or below 0.01 means no colour is set.
                case UI_FieldType.FACTION_COLOR:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_name"]);
                        // The clicky row keeps "Faction Colour" as its NAME, followed by the colour's own
                        // value, with a swatch of the colour at the row's right.
                        Text colourText = fieldObject.GetComponentInChildren<Text>();
                        colourText.text = displayName;
                        // The swatch sits over the right hand edge of the row, outside its layout.
                        GameObject container = new GameObject("MC_FactionSwatch",
                            typeof(RectTransform), typeof(Image), typeof(LayoutElement));
                        container.transform.SetParent(fieldObject.transform, false);
                        // ignoreLayout keeps the swatch out of the row's layout group. It is
                        // anchored at the middle right, 14 px in from the edge and 56×28 in size.
                        container.GetComponent<LayoutElement>().ignoreLayout = true;
                        RectTransform swatchRect = container.GetComponent<RectTransform>();
                        swatchRect.anchorMin = new Vector2(1f, 0.5f);
                        swatchRect.anchorMax = new Vector2(1f, 0.5f);
                        swatchRect.pivot = new Vector2(1f, 0.5f);
                        swatchRect.anchoredPosition = new Vector2(-14f, 0f);
                        swatchRect.sizeDelta = new Vector2(56f, 28f);
                        Image swatchImage = container.GetComponent<Image>();
                        // The swatch ignores raycasts, so clicks on it still reach the row's
                        // Button.
                        swatchImage.raycastTarget = false;
                        fieldObject.GetComponent<Button>().onClick.AddListener(delegate ()
                        {
                            // Nothing happens unless the asset open in the creator is a Faction.
                            Faction opened = MCCreatorController._instance.ActiveAsset as Faction;
                            if (opened != null)
                            {
                                //clear means No color
                                Color stored = opened.m_FactionColor;
                                // An unset colour starts the picker at the faction default.
                                bool wasNone = stored.a <= 0.01f;
                                Color start = wasNone ? MC_AssetHandler_Faction.DefaultColor() : stored;
                                // Confirming that unchanged default pushes Color.clear, so the
                                // colour stays unset; any other pick is pushed as is.
                                MC_ColorExtras.OpenRgb(start, (Color picked) =>
                                {
                                    // Picking the unchanged default keeps the colour unset.
                                    PushToAsset(wasNone && MC_AssetHandler_Faction.SameColour(picked, start)
                                        ? Color.clear : picked);
                                });
                            }
                        });

                        UpdateField = (object newValue) =>
                        {
                            if (newValue is Color)
                            {
                                Color col = (Color)newValue;
                                bool unset = col.a <= 0.01f;
                                // Unset shows a fixed grey swatch and "(default)"; otherwise the
                                // swatch is the colour made opaque, with its hex value after the
                                // name.
                                swatchImage.color = unset ? new Color(0.35f, 0.35f, 0.35f, 1f) : new Color(col.r, col.g, col.b, 1f);
                                colourText.text = displayName + (unset ? "   (default)" : "   " + MC_AssetHandler_Faction.Hex(col));
                            }
                        };
                        break;
                    }

                // FACTION_ADDUNIT opens the add-unit picker, which needs the element to be an
                // MC_UIList.
                case UI_FieldType.FACTION_ADDUNIT:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_factionunitadd"]);
                        fieldObject.GetComponentInChildren<Button>().onClick.AddListener(delegate ()
                        {
                            SpawnPickerAdd();
                        });
                        UpdateField = (object newValue) =>
                        {
                            // The value must be a string or null.
                            fieldObject.transform.FindChildRecursive("Name").GetComponent<Text>().text = (string)newValue;
                        };
                        break;
                    }

                // BUTTON rows send null straight to UpdateFromField on click. They have no display
                // state, so UpdateField does nothing.
                case UI_FieldType.BUTTON:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_factionunitadd"]);
                        fieldObject.transform.FindChildRecursive("Name").GetComponent<Text>().text = displayName;
                        fieldObject.GetComponentInChildren<Button>().onClick.AddListener(delegate ()
                        {
                            ParentDataField.UpdateFromField(null);
                        });
                        UpdateField = (object newValue) =>
                        {

                        };
                        break;
                    }
                // Every edit to the search text runs FinderSearch straight away; the row has no
                // UpdateField.
                case UI_FieldType.SEARCHFIELD:
                    {
                        fieldObject = GameObject.Instantiate(MC_FieldMaster._instance.FieldTypes["field_finder"]);
                        fieldObject.transform.FindChildRecursive("InputText").gameObject.GetComponent<InputField>().onValueChanged.AddListener(delegate (string str)
                        {
                            MC_FieldMaster._instance.FinderSearch(str);
                        });
                        break;
                    }
            }
            // Only built rows are parented and positioned; SetParent keeps the world position, so
            // localPosition is reset to zero afterwards.
            if (fieldObject != null)
            {
                fieldObject.transform.SetParent(MCCreator._instance.ContentPanel.transform);
                fieldObject.transform.localPosition = Vector3.zero;
                // Only FLOAT, INT and VECTOR3 rows get the MC_Ed2Rows attachment. Its Filter is
                // applied to every push in PushToAsset.
                if (fieldType == UI_FieldType.FLOAT || fieldType == UI_FieldType.INT || fieldType == UI_FieldType.VECTOR3)
                    MC_Ed2Rows.Attach(fieldObject, fieldType, ParentDataField);

                // Only the rows MC_FieldText.Prettify accepts get the tooltip naming their parameter.
                if (MC_FieldText.Prettify(fieldType))
                    MC_FieldText.AttachTooltip(fieldObject, paramName);
            }
        }
        #endregion fields

        #region custom
        /// <summary>
        /// ActiveAsset is cast to Faction explicitly, so this must only run while a faction is
        /// open. The auto-sort state is read before the action so the change can be detected
        /// afterwards.
        /// </summary>
        public void FactionButtons(string button)
        {
            Faction activeFaction = (Faction)MCCreatorController._instance.ActiveAsset;
            bool faction_autosorted = MC_AssetHandler_Faction.GetAutoSort(activeFaction);

            switch (button)
            {
                case "Up":
                    MC_AssetHandler_Faction._instance.Faction_MoveUp((MC_UIData)ParentDataField);
                    break;
                case "Down":
                    MC_AssetHandler_Faction._instance.Faction_MoveDown((MC_UIData)ParentDataField);
                    break;
                case "Bin":
                    MC_AssetHandler_Faction._instance.Faction_RemoveUnit((MC_UIData)ParentDataField);
                    break;

            }
            MC_UIElement element = ParentDataField.ParentElement;
            // If the action changed the faction's auto-sort state and a grandparent exists, the
            // redraw moves one level up, so rows beyond the list itself are rebuilt too.
            if (faction_autosorted != MC_AssetHandler_Faction.GetAutoSort(activeFaction) && element.ParentElement != null)
                element = element.ParentElement;
            element.Redraw();
        }

        /// <summary>
        /// The shared picker works on the element's MC_UIData and writes the chosen value back
        /// through it.
        /// </summary>
        public void SpawnPicker()
        {
            MCPicker._instance.SpawnPicker((MC_UIData)ParentDataField);
        }

        /// <summary>
        /// Used by MATERIAL rows whose toggle is off.
        /// </summary>
        public void SpawnColorPicker()
        {
            MCPickerColor._instance.SpawnPicker((MC_UIData)ParentDataField);
        }
        /// <summary>
        /// The add picker needs the element to be an MC_UIList.
        /// </summary>
        public void SpawnPickerAdd()
        {
            MCPicker._instance.SpawnPickerAdd((MC_UIList)ParentDataField);
        }
        #endregion custom

        #region push
        /// <summary>
        /// Most widget edits pass through here. The value is first run through MC_Ed2Rows.Filter
        /// and then handed to the element's UpdateFromField; the LISTITEM bin and BUTTON rows
        /// bypass this.
        /// </summary>
        public void PushToAsset(object value)
        {
            if (MCCreatorController._instance.DebugMode)
                Debug.Log("UIFIELD PushToAsset - " + ParentDataField + " - " + ParentDataField.DisplayName + " - " + ParentDataField.ParamName + " - " + ParentDataField.ListIndex + " - " + ParentDataField.ParentListIndex);
            ParentDataField.UpdateFromField(MC_Ed2Rows.Filter(ParentDataField, value));
        }
        #endregion push

        /// <summary>
        /// -90° marks an open group and 0° a closed one. Only TOGGLE rows have an arrow to rotate.
        /// </summary>
        public void Toggle(bool isOpen)
        {
            if (isOpen)
                ToggleArrow.localRotation = Quaternion.Euler(0, 0, -90f);
            else
                ToggleArrow.localRotation = Quaternion.Euler(0, 0, 0);
        }

        /// <summary>
        /// GameObject.Destroy removes the widget at the end of the frame. UpdateField is cleared at
        /// once, so it must not be invoked after this.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(fieldObject);
            UpdateField = null;
        }
    }
}
