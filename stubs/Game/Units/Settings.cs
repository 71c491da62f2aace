// Stand-in for the game's code: the settings menu, localization and other menu/UI pieces.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>One row of the settings menu: a slider or a list of options.</summary>
public class SettingsInstance
{
    public enum SettingsType { Options, Slider }
    public string m_settingsKey = "";
    public string settingName = "";
    public string toolTip = "";
    public bool localizeOptions = true;
    public SettingsType settingsType;
    public string[] options = new string[0];
    public int defaultValue, currentValue;
    public float min, max = 1f, defaultSliderValue, currentSliderValue;
    private bool m_displayPercentage;
    public event Action<int> OnValueChanged;
    public event Action<float> OnSliderValueChanged;

    public void ChangeValue(int value) { currentValue = value; OnValueChanged?.Invoke(value); }
    public void ChangeSliderValue(float value) { currentSliderValue = value; OnSliderValueChanged?.Invoke(value); }
}

/// <summary>The settings menu: six tabs along the top, each showing its page of settings.</summary>
public class SettingsHandler : MonoBehaviour
{
    public static readonly string[] TabNames = { "GAMEPLAY", "VIDEO", "AUDIO", "CONTROLS", "ACCESSIBILITY", "TWITCH" };
    private Toggle m_tabTwitch;
    private Toggle[] m_topButtons;
    private UIScaleJiggle[] m_topButtonsScaleJiggles;
    private List<GameObject> m_dots = new List<GameObject>();
    private Transform m_content;
    private readonly Dictionary<int, SettingsInstance[]> pages = new Dictionary<int, SettingsInstance[]>();
    public int CurrentTab { get; private set; } = -1;

    /// <summary>Builds the menu under the parent: a "Tabs" row of toggles with a dot between each two, and a "Content" area, then the handler.</summary>
    public static SettingsHandler Build(Transform parent)
    {
        GameObject tabs = GameStandIn.Ui("Tabs", parent);
        for (int i = 0; i < TabNames.Length; i++)
        {
            if (i > 0) ((RectTransform)GameStandIn.Ui("Dot", tabs.transform).transform).anchoredPosition = new Vector2(i * 100f - 50f, 0f);
            GameObject tab = GameStandIn.Ui("Tab_" + TabNames[i], tabs.transform);
            ((RectTransform)tab.transform).anchoredPosition = new Vector2(i * 100f, 0f);
            tab.AddComponent<Toggle>();
            tab.AddComponent<UIScaleJiggle>();
            GameObject label = GameStandIn.Ui("Text", tab.transform);
            label.AddComponent<Text>().text = TabNames[i];
            label.AddComponent<LocalizeText>().LocaleID = "SETTINGS_" + TabNames[i];
        }
        GameStandIn.Ui("Content", parent);
        return parent.gameObject.AddComponent<SettingsHandler>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Transform tabs = transform.Find("Tabs");
        m_content = transform.Find("Content");
        var buttons = new List<Toggle>();
        var jiggles = new List<UIScaleJiggle>();
        m_dots = new List<GameObject>();
        if (tabs != null)
        {
            foreach (Transform child in tabs)
            {
                Toggle t = child.GetComponent<Toggle>();
                if (t != null) { buttons.Add(t); jiggles.Add(child.GetComponent<UIScaleJiggle>()); }
                else if (child.name == "Dot") m_dots.Add(child.gameObject);
            }
        }
        m_topButtons = buttons.ToArray();
        m_topButtonsScaleJiggles = jiggles.ToArray();
        m_tabTwitch = buttons.Count > 0 ? buttons[buttons.Count - 1] : null;
        for (int i = 0; i < m_topButtons.Length; i++)
        {
            int tab = i;
            m_topButtons[i].onValueChanged.AddListener(on => { if (on) OpenSettingsMenu(tab); });
        }
    }

    /// <summary>The game's own settings for a tab.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public SettingsInstance[] GetSettingsForTab(int tabID)
    {
        if (!pages.TryGetValue(tabID, out SettingsInstance[] page))
        {
            string tab = tabID >= 0 && tabID < TabNames.Length ? TabNames[tabID] : "TAB" + tabID;
            page = new[]
            {
                new SettingsInstance { m_settingsKey = tab + "_VOLUME", settingName = "Volume", settingsType = SettingsInstance.SettingsType.Slider, max = 1f, defaultSliderValue = 1f, currentSliderValue = 1f },
                new SettingsInstance { m_settingsKey = tab + "_ENABLED", settingName = "Enabled", options = new[] { "Off", "On" }, defaultValue = 1, currentValue = 1 },
            };
            pages[tabID] = page;
        }
        return page;
    }

    /// <summary>Shows a tab's page: one MenuSettingsButton per setting under Content.</summary>
    private void OpenSettingsMenu(int tabID)
    {
        CurrentTab = tabID;
        Transform content = m_content != null ? m_content : transform;
        for (int i = content.childCount - 1; i >= 0; i--) Destroy(content.GetChild(i).gameObject);
        foreach (SettingsInstance s in GetSettingsForTab(tabID) ?? new SettingsInstance[0])
        {
            if (s == null) continue;
            GameObject row = GameStandIn.Ui(s.m_settingsKey, content);
            row.AddComponent<MenuSettingsButton>().Init(s);
        }
        for (int i = 0; m_topButtons != null && i < m_topButtons.Length; i++)
            if (m_topButtons[i] != null && i != tabID) m_topButtons[i].SetIsOnWithoutNotify(false);
    }
}

/// <summary>A settings row on the page; UpdateValue pushes its value to the instance.</summary>
public class MenuSettingsButton : MonoBehaviour
{
    public SettingsInstance settingsInstance;
    private int pendingValue;
    private float pendingSlider;

    public void Init(SettingsInstance instance)
    {
        settingsInstance = instance;
        pendingValue = instance.currentValue;
        pendingSlider = instance.currentSliderValue;
    }

    /// <summary>Picks an option (the row's arrows/dropdown).</summary>
    public void SetValue(int value) { pendingValue = value; UpdateValue(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateValue()
    {
        if (settingsInstance == null) return;
        if (settingsInstance.settingsType == SettingsInstance.SettingsType.Slider)
            settingsInstance.ChangeSliderValue(Mathf.Clamp(pendingSlider, settingsInstance.min, settingsInstance.max));
        else
            settingsInstance.ChangeValue(Mathf.Clamp(pendingValue, 0, Mathf.Max(0, settingsInstance.options.Length - 1)));
    }
}

/// <summary>The game's phrase tables, one per language.</summary>
public static class Localizer
{
    private static string m_locale = "LANG_EN";
    private static Dictionary<string, Dictionary<string, string>> m_localization = new Dictionary<string, Dictionary<string, string>>
    {
        { "LANG_EN", new Dictionary<string, string>() }
    };

    /// <summary>The phrase for the key in the current language (the key itself if missing), with {0}.. filled in.</summary>
    public static string GetSinglePhrase(string key, params string[] args)
    {
        if (key == null) return "";
        string phrase = TryGetPhrase(key, out string p) ? p : key;
        return args != null && args.Length > 0 ? string.Format(phrase, args) : phrase;
    }

    public static bool TryGetPhrase(string key, out string phrase)
    {
        phrase = null;
        return key != null && m_localization.TryGetValue(m_locale, out var table) && table.TryGetValue(key, out phrase);
    }
}

/// <summary>Sets a Text from the localizer by id.</summary>
public class LocalizeText : MonoBehaviour
{
    public string LocaleID = "";
    public bool Localized = true;

    /// <summary>Puts the phrase (when the localizer has one) into the Text or TextMeshPro text beside it.</summary>
    private void Start()
    {
        if (!Localized || !Localizer.TryGetPhrase(LocaleID, out string phrase)) return;
        Text t = GetComponent<Text>();
        if (t != null) t.text = phrase;
        TMPro.TMP_Text tmp = GetComponent<TMPro.TMP_Text>();
        if (tmp != null) tmp.text = phrase;
    }
}

/// <summary>The map creator; its presets hold the sky and ground colours.</summary>
public class LevelCreator : MonoBehaviour
{
    public class LevelPresetData : ScriptableObject
    {
        public Material Skybox;
        public Color TopColor = Color.white;
    }
}

/// <summary>A unit's animation set.</summary>
public class MovementAnimation : MonoBehaviour
{
    public enum MovementType { Normal, Run, Walk, Fly }
    public MovementType movementType;
}

namespace Landfall.TABC
{
    /// <summary>The health bar and name plate over a unit.</summary>
    public class TABCUnitUI : MonoBehaviour
    {
        public Image m_HealthBar;
        public DataHandler data;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LateUpdate()
        {
            if (m_HealthBar != null && data != null && data.maxHealth > 0f) m_HealthBar.fillAmount = Mathf.Clamp01(data.health / data.maxHealth);
        }
    }
}

namespace TABS_Localization
{
    /// <summary>Language ids the game knows.</summary>
    public static class Localization
    {
        public static readonly string[] Languages = { "LANG_EN", "LANG_FR", "LANG_IT", "LANG_DE", "LANG_ES", "LANG_PT_BR", "LANG_RU", "LANG_CH", "LANG_JA" };
    }
}

namespace TABS_ENUMS
{
    public enum StatusEffect { None, Burn, Freeze, Stun, Poison, Fear }
    public enum TargetingType { Enemy, Friend }
    public enum Stats { Health, Damage, Speed, Cost }
    public enum ItemType { Weapon, Prop, Unit, Projectile, Ability }
}

namespace HSVPicker
{
    /// <summary>The colour picker: the picked colour and its glow.</summary>
    public class ColorPicker : MonoBehaviour
    {
        private Color currentColor = Color.white;
        public float GLO;
        public ColorChangedEvent onValueChanged = new ColorChangedEvent();

        public Color CurrentColor
        {
            get { return currentColor; }
            set { if (currentColor == value) return; currentColor = value; onValueChanged.Invoke(value); }
        }
    }

    [Serializable]
    public class ColorChangedEvent : UnityEngine.Events.UnityEvent<Color> { }
}

namespace InControl
{
    /// <summary>The gamepad layer: no device until the host attaches one.</summary>
    public static class InputManager
    {
        /// <summary>
        /// IsSetup starts out true and any caller can set it in this stub. In InControl it stays
        /// false until the input manager has run its setup, and callers cannot set it.
        /// </summary>
        public static bool IsSetup { get; set; } = true;
        public static InputDevice ActiveDevice { get; set; } = InputDevice.Null;
    }

    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice { IsAttached = false };
        public bool IsAttached { get; set; } = true;
        public TwoAxisInputControl LeftStick { get; } = new TwoAxisInputControl();
        public TwoAxisInputControl RightStick { get; } = new TwoAxisInputControl();
        public InputControl Action1 { get; } = new InputControl();
        public InputControl Action2 { get; } = new InputControl();
        public InputControl Action3 { get; } = new InputControl();
        public InputControl Action4 { get; } = new InputControl();
        public InputControl LeftTrigger { get; } = new InputControl();
        public InputControl RightTrigger { get; } = new InputControl();
        public InputControl LeftBumper { get; } = new InputControl();
        public InputControl RightBumper { get; } = new InputControl();
        public TwoAxisInputControl DPad { get; } = new TwoAxisInputControl();
        public InputControl DPadUp { get; } = new InputControl();
        public InputControl DPadDown { get; } = new InputControl();
        public InputControl DPadLeft { get; } = new InputControl();
        public InputControl DPadRight { get; } = new InputControl();
    }

    /// <summary>A button or trigger; the host sets WasPressed, and Value for a trigger.</summary>
    public class InputControl
    {
        public float Value { get; set; }
        /// <summary>
        /// WasPressed is a plain settable flag in this stub, so it stays true until the host clears
        /// it. In InControl it is read-only and is true only on the update in which the control
        /// went down.
        /// </summary>
        public bool WasPressed { get; set; }
    }

    public class TwoAxisInputControl
    {
        public Vector2 Vector { get; set; }
    }
}
