// Stand-in for Spine's Skeleton, Skin, Slot and Attachment (namespace Spine): a skeleton holds the
// skin name set on it and its slots; any slot name asked for exists, white and opaque, showing an
// attachment named after it.
using System.Collections.Generic;

namespace Spine
{
    public class Skeleton
    {
        private readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

        public Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }

        public void SetSkin(string skinName)
        {
            // Unlike Spine, which throws for a skin name the data lacks, any non-empty name makes
            // a new skin here.
            Skin = string.IsNullOrEmpty(skinName) ? null : new Skin(skinName);
        }

        public void SetToSetupPose()
        {
            foreach (Slot slot in slots.Values) slot.SetToSetupPose();
        }

        public Slot FindSlot(string slotName)
        {
            if (slotName == null) return null;
            Slot slot;
            // Unlike Spine, which gives null for a slot the data lacks, any name makes a slot
            // here.
            if (!slots.TryGetValue(slotName, out slot))
            {
                slot = new Slot(slotName);
                slots[slotName] = slot;
            }
            return slot;
        }
    }

    public class Skin
    {
        public Skin(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Attachment
    {
        public Attachment(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Slot
    {
        private readonly Attachment setupAttachment;

        public Slot(string name)
        {
            setupAttachment = new Attachment(name);
            SetToSetupPose();
        }

        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }
        public Attachment Attachment { get; set; }

        public void SetToSetupPose()
        {
            R = G = B = A = 1f;
            Attachment = setupAttachment;
        }
    }
}
