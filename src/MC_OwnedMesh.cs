/*
 * Destroys the assigned mesh together with its holder, when one is set.
 */
using UnityEngine;

namespace GarneNo {
  public class MC_OwnedMesh : MonoBehaviour {
    public Mesh mesh;
    internal void OnDestroy() { if (mesh != null) Destroy(mesh); }
  }
}
