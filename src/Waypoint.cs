using UnityEngine;

/// <summary>
/// A point of a rail: where the party walks through, and where it stops to fight at a segment's end.
/// </summary>
public class Waypoint : MonoBehaviour
{
}
