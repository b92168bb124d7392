// Stand-in for the Spine runtime's skeleton model (namespace Spine): Skeleton, Slot, Skin,
// Attachment, SkeletonData, SlotData. Which skins and slots a skeleton has is data the host's
// part gives (see Spine.Unity.SkeletonDataAsset); there are no bones, animations or meshes.
// Members the game reads that are internal in Spine's own runtime (data, skins, name) are public.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>What a slot shows. Attachments are art: a name the data does not list is made on
    /// the spot as a named placeholder.</summary>
    public class Attachment
    {
        public string name;
        Attachment() { }
        public Attachment(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    public class SlotData
    {
        public int index;
        public string name;
        /// <summary>The attachment the slot shows in the setup pose; null for none.</summary>
        public string attachmentName;
        public float R = 1, G = 1, B = 1, A = 1;

        SlotData() { }
        public SlotData(int index, string name) { this.index = index; this.name = name; }
    }

    /// <summary>A named set of attachments, keyed by slot index and the placeholder name used in
    /// the setup pose.</summary>
    public class Skin
    {
        public string name;
        public Dictionary<(int, string), Attachment> attachments = new Dictionary<(int, string), Attachment>();

        Skin() { }
        public Skin(string name) { this.name = name; }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment found;
            return attachments.TryGetValue((slotIndex, name), out found) ? found : null;
        }

        /// <summary>Slots showing an attachment of the old skin get this skin's attachment of the same
        /// key, when this skin has one.</summary>
        internal void AttachAll(Skeleton skeleton, Skin oldSkin)
        {
            foreach (var entry in oldSkin.attachments)
            {
                Slot slot = skeleton.slots[entry.Key.Item1];
                if (slot.attachment != entry.Value) continue;
                Attachment attachment = GetAttachment(entry.Key.Item1, entry.Key.Item2);
                if (attachment != null) slot.attachment = attachment;
            }
        }

        public override string ToString() { return name; }
    }

    public class SkeletonData
    {
        public List<SlotData> slots = new List<SlotData>();
        public List<Skin> skins = new List<Skin>();
        public Skin defaultSkin;

        /// <summary>Builds data from names: the "default" skin first (when not listed), then the
        /// given skins, and one slot per slot name, showing nothing in the setup pose.</summary>
        public static SkeletonData FromNames(IEnumerable<string> skinNames, IEnumerable<string> slotNames)
        {
            var data = new SkeletonData();
            if (slotNames != null)
                foreach (string slot in slotNames) data.slots.Add(new SlotData(data.slots.Count, slot));
            if (skinNames != null)
                foreach (string skin in skinNames) data.skins.Add(new Skin(skin));
            data.defaultSkin = data.FindSkin("default");
            if (data.defaultSkin == null)
            {
                data.defaultSkin = new Skin("default");
                data.skins.Insert(0, data.defaultSkin);
            }
            return data;
        }

        public Skin FindSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException("skinName");
            foreach (Skin skin in skins) if (skin.name == skinName) return skin;
            return null;
        }

    }

    public class Slot
    {
        public SlotData data;
        public Skeleton skeleton;
        public Attachment attachment;
        public float R = 1, G = 1, B = 1, A = 1;

        Slot() { }
        public Slot(SlotData data, Skeleton skeleton)
        {
            this.data = data;
            this.skeleton = skeleton;
            SetToSetupPose();
        }

        /// <summary>The setup colour and the setup attachment (through the skin, then the default skin).</summary>
        public void SetToSetupPose()
        {
            R = data.R; G = data.G; B = data.B; A = data.A;
            attachment = data.attachmentName == null ? null : skeleton.GetAttachment(data.index, data.attachmentName);
        }

        public override string ToString() { return data.name; }
    }

    public class Skeleton
    {
        public SkeletonData data;
        public List<Slot> slots = new List<Slot>();
        public Skin skin;
        public float A = 1;

        Skeleton() { }
        public Skeleton(SkeletonData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
            foreach (SlotData slotData in data.slots) slots.Add(new Slot(slotData, this));
        }

        public SkeletonData Data { get { return data; } }

        public void SetToSetupPose() { SetSlotsToSetupPose(); }

        public void SetSlotsToSetupPose()
        {
            foreach (Slot slot in slots) slot.SetToSetupPose();
        }

        /// <summary>Throws for a skin the data does not have, as Spine does.</summary>
        public void SetSkin(string skinName)
        {
            Skin found = data.FindSkin(skinName);
            if (found == null) throw new ArgumentException("Skin not found: " + skinName, "skinName");
            SetSkin(found);
        }

        /// <summary>Attachments shown from the old skin are swapped for the new skin's; with no old
        /// skin, the setup attachments the new skin has are shown. SetToSetupPose shows the rest.</summary>
        public void SetSkin(Skin newSkin)
        {
            if (newSkin != null)
            {
                if (skin != null) newSkin.AttachAll(this, skin);
                else
                {
                    for (int i = 0; i < slots.Count; i++)
                    {
                        string name = slots[i].data.attachmentName;
                        if (name == null) continue;
                        Attachment attachment = newSkin.GetAttachment(i, name);
                        if (attachment != null) slots[i].attachment = attachment;
                    }
                }
            }
            skin = newSkin;
        }

        public Slot FindSlot(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException("slotName");
            foreach (Slot slot in slots) if (slot.data.name == slotName) return slot;
            return null;
        }

        /// <summary>Looks in the skin, then the default skin; a name neither has is made as a placeholder.</summary>
        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            if (attachmentName == null) throw new ArgumentNullException("attachmentName");
            Attachment attachment = skin == null ? null : skin.GetAttachment(slotIndex, attachmentName);
            if (attachment == null && data.defaultSkin != null) attachment = data.defaultSkin.GetAttachment(slotIndex, attachmentName);
            return attachment ?? new Attachment(attachmentName);
        }

        /// <summary>A null attachment name empties the slot. Throws for a slot the data does not have.</summary>
        public void SetAttachment(string slotName, string attachmentName)
        {
            if (slotName == null) throw new ArgumentNullException("slotName");
            Slot slot = FindSlot(slotName);
            if (slot == null) throw new Exception("Slot not found: " + slotName);
            slot.attachment = attachmentName == null ? null : GetAttachment(slot.data.index, attachmentName);
        }
    }
}
