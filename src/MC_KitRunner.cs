using System.Collections;
using UnityEngine;

namespace GarneNo
{
    /// Runs ability routines on a runner object of its own. Each step of a routine runs with these in place:
    /// - the unit that started it,
    /// - the effect style,
    /// - the particle scale,
    /// - the second colour.
    public class MC_KitRunner : MonoBehaviour
    {
        public static DataHandler Owner; // the unit behind the coroutine, wherever it is running
        public static float FxScale = 1f; // the scale of the particles of the effect being shown

        /// A second colour mixed into effect particles, or none.
        public static System.Nullable<UnityEngine.Color> FxColour2;

        /// Sets the scale (kept between 0.1 and 4) and the second colour for the effects that follow. EndFx puts them back.
        public static void BeginFx(float scale, System.Nullable<UnityEngine.Color> colour2)
        {
            // For example, 10 becomes 4 and 0 becomes 0.1.
            FxScale = Mathf.Clamp(scale, 0.1f, 4f);
            FxColour2 = colour2;
        }

        /// <summary>
        /// Resets to the defaults, not to earlier values, so nested BeginFx calls are not unwound.
        /// </summary>
        public static void EndFx()
        {
            FxScale = 1f;
            FxColour2 = null;
        }

        /// A colour with the second colour mixed in now and then, keeping its alpha.
        public static Color Tint(Color c)
            => FxColour2.HasValue && UnityEngine.Random.value < 0.4f ? new Color(FxColour2.Value.r, FxColour2.Value.g, FxColour2.Value.b, c.a) : c;

        static MC_KitRunner? instance;

        public static MC_KitRunner Instance
        {
            get
            {
                // Unity's == also treats a destroyed runner as null, so a new one is made on next
                // use. DontDestroyOnLoad keeps running routines alive across scene loads.
                if (instance == null)
                {
                    GameObject go = new GameObject("MC_AbilityRunner");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<MC_KitRunner>();
                }
                return instance;
            }
        }

        /// Starts a routine. Each of its steps runs with the current owner, effect style, scale and second colour in place.
        public new Coroutine? StartCoroutine(IEnumerator routine)
        {
            DataHandler? owner = Owner; // set by whoever starts the routine (from the unit behind it), carried with it below
            var fx = MC_FxStyle.AnyCel ? (MC_FxStyle.Family?)MC_FxStyle.Current : null;
            // Owner, style, scale and second colour are captured here, when the routine starts.
            // Later steps keep these values even after the caller changes Owner or calls EndFx.
            return base.StartCoroutine(Owned(routine, owner, fx, FxScale, FxColour2));
        }

        static IEnumerator Owned(IEnumerator inner, DataHandler? owner, MC_FxStyle.Family? fam = null, float fxScale = 1f, Color? fxColour2 = null)
        {
            // Label for logs. A type named "<Blast>x" becomes "Blast", and a unit named
            // "Knight(Clone)" shows as "Knight".
            string doing = "running " + inner.GetType().Name.Replace("<", "").Replace(">", " ").Split(' ')[0] + " for "
                + (owner != null && owner.unit != null ? owner.unit.name.Replace("(Clone)", "").Trim() : "nobody");
            while (true)
            {
                // While MC_Hooks holds the unit, the ability waits a frame before its next step.
                if (owner != null && MC_Hooks.RoutineHeld != null && MC_Hooks.RoutineHeld(owner))
                {
                    // The step is skipped while the unit is held, so the routine resumes where it
                    // left off once it is released.
                    yield return null;
                    continue;
                }
                DataHandler? was = Owner;
                Owner = owner;
                float keptScale = FxScale;
                Color? keptColour2 = FxColour2;
                FxScale = fxScale;
                FxColour2 = fxColour2;
                string keptDoing = MC_Debug.Doing;
                MC_Debug.Doing = MC_FreezeWatch.Doing = doing;
                // A style scope is entered only when one was captured at start.
                var fxScope = fam.HasValue ? MC_FxStyle.As(fam.Value) : default;
                // The game can interleave several routines. After every step, these go back to what they were:
                // the owner, scale, colour and style.
                bool more;
                // An exception from a step is logged under this routine's label and ends only this
                // routine. The finally block still puts back the owner, scale, colour, label and
                // style.
                try { more = inner.MoveNext(); }
                catch (System.Exception e) { MC_Debug.Caught(MC_Debug.Doing, e); more = false; }
                finally
                {
                    Owner = was;
                    FxScale = keptScale;
                    FxColour2 = keptColour2;
                    MC_Debug.Doing = MC_FreezeWatch.Doing = keptDoing;
                    fxScope.Dispose();
                }
                if (!more) yield break;
                yield return inner.Current; // yield from outside the try, so a caught exception never closes the game's yields
            }
        }
    }
}
