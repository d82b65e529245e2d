/*
 * A StoreEvent subtype that adds no members of its own.
 */
using UnityEngine;

public class TieredGacha : StoreEvent {
}
