/*
 * Adds nothing to ACOverride except an empty public parameterless constructor.
 */
using Core;
using UnityEngine;

public class BlockOverride : ACOverride
{
    public BlockOverride()
    {
    }
}
