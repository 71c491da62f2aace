using UnityEngine;

namespace GarneNo
{
    // Marker component put on a unit that has revived.
    public class MC_Revived : MonoBehaviour { }
}
