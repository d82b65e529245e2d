/*
 * Adds no behaviour beyond the base Effect class.
 */
using UnityEngine;


public class SilenceEffect : Effect
{
    public SilenceEffect() : base()
    {
    }
}
