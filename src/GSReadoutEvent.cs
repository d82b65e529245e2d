/*
 * Declares three public serialized fields on the partial readout event class.
 */
using System;
using UnityEngine;

[Serializable]
public partial class GSReadoutEvent : GSEvent<GSReadoutEvent>
{
    public int item_id;
    public bool appear_in_store;
    public ReadoutEvent.ReadoutCategory readoutCategory;
}
