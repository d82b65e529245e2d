// Stand-in for spine-unity's inspector attributes (Spine.Unity): [SpineSlot] marks a string field
// as a slot name; it changes nothing at run time.
using System;

namespace Spine.Unity
{
    public abstract class SpineAttributeBase : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSlot : SpineAttributeBase
    {
    }
}
