// Stand-in for the Spine runtime (Spine): skeleton data (animations, bones, slots, skins) and the skeleton instance; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A growable array whose Items can be read directly.</summary>
    public class ItemList<T> : IEnumerable<T>
    {
        public T[] Items = new T[4];

        public int Count { get; private set; }

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        public void Add(T item)
        {
            if (Count == Items.Length)
                Array.Resize(ref Items, Items.Length * 2);
            Items[Count++] = item;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, Count);
            Count = 0;
        }

        public T Find(Predicate<T> match)
        {
            for (int i = 0; i < Count; i++)
                if (match(Items[i]))
                    return Items[i];
            return default(T);
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Enumerator : IEnumerator<T>
        {
            private readonly ItemList<T> list;
            private int index;

            internal Enumerator(ItemList<T> list)
            {
                this.list = list;
                index = -1;
            }

            public T Current
            {
                get { return list.Items[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < list.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }

    public abstract class Timeline
    {
    }

    /// <summary>The events of an animation, each at its own time.</summary>
    public class EventTimeline : Timeline
    {
        public SpineEventArgs[] Events;

        public EventTimeline(params SpineEventArgs[] events)
        {
            Events = events;
        }
    }

    /// <summary>A bone's rotation keys, (time, angle) pairs in time order, linear between keys.</summary>
    public class RotateTimeline : Timeline
    {
        public int BoneIndex { get; private set; }
        public float[] Frames { get; private set; }

        public RotateTimeline(int boneIndex, float[] frames)
        {
            BoneIndex = boneIndex;
            Frames = frames;
        }

        /// <summary>Sets the bone's rotation to the keys' angle at time (the first or last key's outside them).</summary>
        public void Apply(Skeleton skeleton, float time)
        {
            if (Frames.Length == 0)
                return;
            int i = 0;
            while (i + 2 < Frames.Length && Frames[i + 2] <= time)
                i += 2;
            float angle = Frames[i + 1];
            if (i + 2 < Frames.Length && time > Frames[i])
                angle += (Frames[i + 3] - angle) * (time - Frames[i]) / (Frames[i + 2] - Frames[i]);
            skeleton.Bones.Items[BoneIndex].Rotation = angle;
        }
    }

    /// <summary>An animation of a skeleton: its name, length and timelines.</summary>
    public class AnimationEntry
    {
        public string Name { get; private set; }
        public float Duration { get; set; }
        public ItemList<Timeline> Timelines { get; private set; }

        /// <summary>Duration under the name some callers use.</summary>
        public float duration
        {
            get { return Duration; }
        }

        public AnimationEntry(string name, ItemList<Timeline> timelines, float duration)
        {
            Name = name;
            Timelines = timelines;
            Duration = duration;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class EventData
    {
        public string Name { get; private set; }

        public EventData(string name)
        {
            Name = name;
        }
    }

    /// <summary>An event keyed in an animation, fired as its time passes.</summary>
    public class SpineEventArgs
    {
        public EventData Data { get; private set; }
        public float Time { get; private set; }

        public SpineEventArgs(float time, EventData data)
        {
            Time = time;
            Data = data;
        }
    }

    public abstract class Attachment
    {
        public string Name { get; private set; }

        protected Attachment(string name)
        {
            Name = name;
        }
    }

    /// <summary>An image shown in a slot.</summary>
    public class RegionAttachment : Attachment
    {
        public float Rotation;
        public object RendererObject;

        public RegionAttachment(string name) : base(name)
        {
        }
    }

    /// <summary>Attachments by slot and name.</summary>
    public class Skin
    {
        private readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

        public string Name { get; private set; }

        public Skin(string name)
        {
            Name = name;
        }

        public void SetAttachment(int slotIndex, string name, Attachment attachment)
        {
            attachments[new KeyValuePair<int, string>(slotIndex, name)] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment attachment;
            attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
            return attachment;
        }
    }

    public class BoneData
    {
        public int Index { get; private set; }
        public string Name { get; private set; }

        public BoneData(int index, string name)
        {
            Index = index;
            Name = name;
        }
    }

    /// <summary>
    /// A bone of a skeleton, turned by its animations' rotate timelines (the setup pose is 0 degrees). The stand-in's
    /// bones hang from the root with no position of their own.
    /// </summary>
    public class Bone
    {
        public BoneData Data { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public float Rotation { get; set; }

        /// <summary>The bone's angle in the skeleton's space: a skeleton flipped in x mirrors it (180 - Rotation).</summary>
        public float WorldRotationX
        {
            get { return Skeleton.FlipX ? 180f - Rotation : Rotation; }
        }

        public Bone(BoneData data, Skeleton skeleton)
        {
            Data = data;
            Skeleton = skeleton;
        }

        public void SetToSetupPose()
        {
            Rotation = 0f;
        }
    }

    public class SlotData
    {
        public int Index { get; private set; }
        public string Name { get; private set; }
        public string AttachmentName { get; set; }

        public SlotData(int index, string name)
        {
            Index = index;
            Name = name;
        }
    }

    /// <summary>A slot of a skeleton: the attachment it shows and its tint.</summary>
    public class Slot
    {
        public SlotData Data { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public Attachment Attachment { get; set; }

        public Slot(SlotData data, Skeleton skeleton)
        {
            Data = data;
            Skeleton = skeleton;
        }

        public void SetToSetupPose()
        {
            Attachment = Data.AttachmentName == null ? null : Skeleton.GetAttachment(Data.Index, Data.AttachmentName);
        }
    }

    /// <summary>
    /// What a skeleton asset holds: the animations of its data file. An animation that the game plays by
    /// name and the data does not list is added as a blank placeholder of PlaceholderDuration; a skeleton
    /// with no data (Blank) finds every name so, by lookup as by play.
    /// </summary>
    public class SkeletonData
    {
        public const float PlaceholderDuration = 1f;

        public string Name { get; set; }
        internal bool Blank { get; set; }
        public ItemList<AnimationEntry> Animations { get; private set; }
        public ItemList<BoneData> Bones { get; private set; }
        public ItemList<SlotData> Slots { get; private set; }
        public Skin DefaultSkin { get; set; }

        public SkeletonData()
        {
            Animations = new ItemList<AnimationEntry>();
            Bones = new ItemList<BoneData>();
            Slots = new ItemList<SlotData>();
        }

        /// <summary>The bone of that name, added to the data if it has none yet.</summary>
        internal BoneData FindOrAddBone(string boneName)
        {
            BoneData bone = Bones.Find(b => b.Name == boneName);
            if (bone == null)
                Bones.Add(bone = new BoneData(Bones.Count, boneName));
            return bone;
        }

        public AnimationEntry FindAnimation(string animationName)
        {
            return Blank ? FindOrAddPlaceholder(animationName) : Animations.Find(a => a.Name == animationName);
        }

        internal AnimationEntry FindOrAddPlaceholder(string animationName)
        {
            if (animationName == null)
                throw new ArgumentNullException("animationName");
            AnimationEntry animation = Animations.Find(a => a.Name == animationName);
            if (animation == null)
            {
                animation = new AnimationEntry(animationName, new ItemList<Timeline>(), PlaceholderDuration);
                Animations.Add(animation);
            }
            return animation;
        }
    }

    /// <summary>One instance of a skeleton: its bones, slots, skin, flip and tint.</summary>
    public class Skeleton
    {
        public SkeletonData Data { get; private set; }
        public ItemList<Bone> Bones { get; private set; }
        public ItemList<Slot> Slots { get; private set; }
        public Skin Skin { get; private set; }
        public bool FlipX;
        public float R = 1f, G = 1f, B = 1f, A = 1f;

        public Skeleton(SkeletonData data)
        {
            Data = data;
            Bones = new ItemList<Bone>();
            foreach (BoneData boneData in data.Bones)
                Bones.Add(new Bone(boneData, this));
            Slots = new ItemList<Slot>();
            foreach (SlotData slotData in data.Slots)
                Slots.Add(new Slot(slotData, this));
        }

        public Bone FindBone(string boneName)
        {
            return Bones.Find(b => b.Data.Name == boneName);
        }

        public Slot FindSlot(string slotName)
        {
            return Slots.Find(s => s.Data.Name == slotName);
        }

        public AnimationEntry FindAnimation(string animationName)
        {
            return Data.FindAnimation(animationName);
        }

        public int FindSlotIndex(string slotName)
        {
            for (int i = 0; i < Slots.Count; i++)
                if (Slots.Items[i].Data.Name == slotName)
                    return i;
            return -1;
        }

        public void SetSkin(Skin newSkin)
        {
            Skin = newSkin;
        }

        internal Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            Attachment attachment = Skin == null ? null : Skin.GetAttachment(slotIndex, attachmentName);
            if (attachment == null && Data.DefaultSkin != null)
                attachment = Data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
            return attachment;
        }

        /// <summary>Each slot shows its setup attachment, looked up in the current skin first.</summary>
        public void SetSlotsToSetupPose()
        {
            for (int i = 0; i < Slots.Count; i++)
                Slots.Items[i].SetToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
            for (int i = 0; i < Bones.Count; i++)
                Bones.Items[i].SetToSetupPose();
        }

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            SetSlotsToSetupPose();
        }
    }
}
