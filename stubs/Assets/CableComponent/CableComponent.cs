// Stand-in for the CableComponent asset: a cable-drawing component; nothing is simulated or drawn.
using UnityEngine;

public class CableComponent : MonoBehaviour { }
