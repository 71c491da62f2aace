// Stand-in for the game's code: services, game state, scene loading and the stand-in's boot entry.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameState;

/// <summary>Finds the game's services by type; one is made (on its own kept GameObject) the first time it is asked for.</summary>
public static class ServiceLocator
{
    private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

    public static T GetService<T>() where T : class
    {
        Type t = typeof(T);
        if (services.TryGetValue(t, out object s) && !(s is UnityEngine.Object o && o == null) && s != null) return (T)s;
        T made = Create(t) as T;
        services[t] = made;
        return made;
    }

    public static void Clear() { services.Clear(); }

    private static object Create(Type t)
    {
        if (t == typeof(ITimeService)) t = typeof(TimeHandler);
        if (t.IsInterface || t.IsAbstract) return null;
        if (typeof(Component).IsAssignableFrom(t))
        {
            UnityEngine.Object found = UnityEngine.Object.FindObjectOfType(t);
            if (found != null) return found;
            GameObject go = new GameObject(t.Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            return go.AddComponent(t);
        }
        return Activator.CreateInstance(t);
    }
}

public static class TransformExtensions
{
    /// <summary>The first descendant with that name, depth first; null if none.</summary>
    public static Transform FindChildRecursive(this Transform parent, string name)
    {
        if (parent == null) return null;
        foreach (Transform child in parent)
        {
            if (child.name == name) return child;
            Transform found = FindChildRecursive(child, name);
            if (found != null) return found;
        }
        return null;
    }
}

/// <summary>Sets the game's time scale (slow motion, pause).</summary>
public class TimeHandler : ITimeService
{
    public float TimeScale { get; private set; } = 1f;
    public void SetState(float timeScale, float fixedDeltaTime, bool unscaled)
    {
        TimeScale = timeScale;
        Time.timeScale = timeScale;
    }
}

public interface ITimeService
{
    void SetState(float timeScale, float fixedDeltaTime, bool unscaled);
}

/// <summary>Plays a scale bounce on UI elements (keeps its settings, animates nothing).</summary>
public class UIScaleJiggle : MonoBehaviour
{
    public float scale = 1f;
}

public class ScaleJiggle : MonoBehaviour
{
}

public class ScaleJiggleAnimation : MonoBehaviour
{
    public float strength = 1f;
}

/// <summary>Host entry of the game stand-in: seeds the database and registers the game's scenes.</summary>
public static class GameStandIn
{
    public const string MainMenuScene = "MainMenu";
    public const string BattleScene = "Battle";

    /// <summary>Seeds the content database (again, after a StandIn.Reset) and registers the scene builders. Safe to call repeatedly.</summary>
    public static void Boot()
    {
        StandIn.SceneBuilders[MainMenuScene] = BuildMainMenu;
        StandIn.SceneBuilders[BattleScene] = BuildBattle;
        if (!GameSeed.Seeded) { DM.ContentDatabase.Clear(); ServiceLocator.Clear(); GameSeed.Seed(); }
    }

    /// <summary>The plain humanoid body units use when their blueprint names none.</summary>
    public static GameObject DefaultUnitBase()
    {
        Boot();
        return DM.ContentDatabase.Instance().GetGameObject(new DatabaseID(-1, 100));
    }

    /// <summary>Loads the battle scene and spawns each team's units facing each other; the battle starts.</summary>
    public static List<Unit> StartBattle(UnitBlueprint[] red, UnitBlueprint[] blue, float gap = 10f)
    {
        Boot();
        TABSSceneManager.LoadScene(BattleScene, false);
        var units = new List<Unit>();
        Spawn(red, Team.Red, -gap, units);
        Spawn(blue, Team.Blue, gap, units);
        ServiceLocator.GetService<GameModeService>().CurrentGameMode = new GameModeBase();
        ServiceLocator.GetService<GameStateManager>().EnterBattleState();
        return units;
    }

    private static void Spawn(UnitBlueprint[] bps, Team team, float x, List<Unit> into)
    {
        if (bps == null) return;
        for (int i = 0; i < bps.Length; i++)
        {
            if (bps[i] == null) continue;
            Unit u = null;
            Vector3 at = new Vector3(x, 0f, (i - (bps.Length - 1) * 0.5f) * 2f);
            bps[i].Spawn(at, Quaternion.LookRotation(x < 0f ? Vector3.right : Vector3.left), team, ref u, 1f, false, true, 0, null);
            if (u != null) into.Add(u);
        }
    }

    private static void BuildMainMenu()
    {
        Boot();
        ServiceLocator.GetService<GameStateManager>().EnterNoneState();
        GameObject canvasGo = new GameObject("Canvas", typeof(RectTransform));
        canvasGo.AddComponent<Canvas>();
        GameObject buttons = Ui("Buttons", canvasGo.transform);
        MenuButton("Play", buttons.transform).onClick.AddListener(() => TABSSceneManager.LoadScene(BattleScene, false));
        GameObject settings = Ui("Settings", canvasGo.transform);
        MenuButton("Options", buttons.transform).onClick.AddListener(() => settings.SetActive(!settings.activeSelf));
        Button quit = MenuButton("Quit", buttons.transform);
        MainMenuQuitGame quitter = quit.transform.GetChild(0).gameObject.AddComponent<MainMenuQuitGame>();
        quit.onClick.AddListener(quitter.QuitGame);
        SettingsHandler.Build(settings.transform);
    }

    private static void BuildBattle()
    {
        Boot();
        new GameObject("Ground").AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
        GameObject cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 10f, -20f);
        new GameObject("GooglyEyes").AddComponent<GooglyEyes>();
        ServiceLocator.GetService<GameStateManager>().EnterPlacementState();
    }

    internal static GameObject Ui(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A menu button: Image and Button, its first child the label (TextMeshProUGUI with LocalizeText).</summary>
    internal static Button MenuButton(string name, Transform parent)
    {
        GameObject go = Ui(name, parent);
        go.AddComponent<Image>();
        Button b = go.AddComponent<Button>();
        GameObject label = Ui("Text", go.transform);
        label.AddComponent<TMPro.TextMeshProUGUI>().text = name;
        label.AddComponent<LocalizeText>().LocaleID = "MAINMENU_" + name.ToUpperInvariant();
        return b;
    }
}

namespace Landfall.TABS
{
    /// <summary>Loads the game's scenes.</summary>
    public static class TABSSceneManager
    {
        static TABSSceneManager() { GameStandIn.Boot(); }

        public static void LoadScene(string sceneName, bool showLoadingScreen = true)
        {
            SceneManager.LoadScene(sceneName);
        }

        public static void LoadMainMenu() { LoadScene(GameStandIn.MainMenuScene, false); }
    }

    /// <summary>Quits from the main menu's Quit button.</summary>
    public class MainMenuQuitGame : MonoBehaviour
    {
        public void QuitGame() { Application.Quit(); }
    }

    /// <summary>The campaign's player data; the unit creator's test play marks it.</summary>
    public static class CampaignPlayerDataHolder
    {
        public static bool PlayingTest { get; private set; }
        public static void StartedPlayingTest() { PlayingTest = true; }
    }

    /// <summary>The game's main object.</summary>
    public class TABSMain : MonoBehaviour { }

    public class GameManager : MonoBehaviour { }
}

namespace Landfall.TABS.GameState
{
    public enum GameState { NoneState, PlacementState, BattleState }

    /// <summary>Which phase the game is in: none (menus), placement or battle.</summary>
    public class GameStateManager : MonoBehaviour
    {
        public GameState GameState { get; private set; } = GameState.NoneState;
        public event Action<GameState> OnGameStateChanged;

        public void EnterBattleState() { Set(GameState.BattleState); }
        public void EnterPlacementState() { Set(GameState.PlacementState); }
        public void EnterNoneState() { Set(GameState.NoneState); }

        private void Set(GameState s)
        {
            GameState = s;
            OnGameStateChanged?.Invoke(s);
        }
    }
}

namespace Landfall.TABS.GameMode
{
    /// <summary>The rules of the current match; a battle is over once one team has no unit left.</summary>
    public class GameModeBase
    {
        public bool MatchOver { get; set; }
    }

    public class GameModeService : MonoBehaviour
    {
        public GameModeBase CurrentGameMode { get; set; } = new GameModeBase();

        private void Update()
        {
            var sys = Landfall.TABS.AI.Systems.TeamSystem.Current;
            GameStateManager gsm = ServiceLocator.GetService<GameStateManager>();
            if (CurrentGameMode != null && gsm != null && gsm.GameState == GameState.GameState.BattleState && !CurrentGameMode.MatchOver)
                CurrentGameMode.MatchOver = sys.AliveCount(Team.Red) == 0 || sys.AliveCount(Team.Blue) == 0;
        }
    }
}
