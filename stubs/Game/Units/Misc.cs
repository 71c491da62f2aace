// Stand-in for the game's code: event components, pooling info and small types of the game's other namespaces.
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Raises its event a delay after it is enabled.</summary>
public class DelayEvent : MonoBehaviour
{
    public float delay = 1f;
    public bool playOnAwake = true;
    public UnityEvent delayedEvent = new UnityEvent();

    private void Start() { if (playOnAwake) Go(); }

    public void Go() { StartCoroutine(DelayTheEvent()); }

    private IEnumerator DelayTheEvent()
    {
        float t = delay;
        while (t > 0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }
        delayedEvent.Invoke();
    }
}

/// <summary>Raises its event when a condition on the holder's unit holds (used by parries and blocks).</summary>
public class ConditionalEvent : MonoBehaviour
{
    public DataHandler data;
    public Rigidbody cachedEnemyWeapon;
    public UnityEvent conditionalEvent = new UnityEvent();

    private void Start() { if (data == null) data = GetComponentInParent<DataHandler>(); }

    public void Check(Rigidbody enemyWeapon)
    {
        cachedEnemyWeapon = enemyWeapon;
        conditionalEvent.Invoke();
    }

    private void Update() { }
}

/// <summary>Raises its event when the object is destroyed.</summary>
public class DestroyEvent : MonoBehaviour
{
    public UnityEvent destroyEvent = new UnityEvent();

    private void OnDestroy() { destroyEvent?.Invoke(); }
}

namespace Landfall.TABS
{
    /// <summary>Casts rays for a projectile each frame (a marker here).</summary>
    public class RayCaster : MonoBehaviour { }
}

namespace Landfall.TABS.Workshop
{
    public enum WorkshopContentType { UNIT, FACTION, WEAPON, PROJECTILE, PROP, COMBAT_MOVE, UNIT_BASE }
}

namespace Landfall.TABS
{
    public partial class DatabaseEntity
    {
        /// <summary>A new entity with a fresh id, for workshop content of that type.</summary>
        public DatabaseEntity(Landfall.TABS.Workshop.WorkshopContentType type) : this() { }
    }
}

namespace TFBGames
{
    /// <summary>Which pool a spawned unit comes from.</summary>
    public struct UnitPoolInfo
    {
        public int poolIndex;
    }
}

namespace Landfall.TABS.UnitEditor
{
    /// <summary>A combat move (ability) prefab.</summary>
    public class SpecialAbility : MonoBehaviour, IDatabaseEntity
    {
        [SerializeField] private DatabaseEntity m_entity = new DatabaseEntity();
        public DatabaseEntity Entity { get { return m_entity; } set { m_entity = value; } }
    }
}

namespace Landfall.Modding
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace TABS.UnitEditor
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Landfall.TABS.UnitCreator
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Landfall.TABS.UnitConfiguration
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Landfall.TABS.UI
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Landfall.TABS.Services
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Landfall.TABS.AI.Behavior
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Pathfinding
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace BillyTheKid.Main
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace TableView
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace StructEditor_Pro
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace RenteVia
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Document.StartScreen.Character
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}

namespace Assets.Scripts.Utils
{
    /// <summary>Present so that the namespace exists for src's using directive (src uses no type of it).</summary>
    public static class Anchor { }
}
