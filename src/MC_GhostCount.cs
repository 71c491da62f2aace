/*
 * Destroying the holder lowers MC_FxPlus.GhostPieces by one, never below zero.
 */
using UnityEngine;

namespace GarneNo {
  public class MC_GhostCount : MonoBehaviour {
    internal void OnDestroy() { MC_FxPlus.GhostPieces = Mathf.Max(0, MC_FxPlus.GhostPieces - 1); }
  }
}
