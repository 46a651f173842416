// Stand-in for the Spine runtime's skeleton model (SkeletonData, Skeleton, Slot, Skin, Animation, attachments, atlas):
// written from what this game's scripts call, not the library's source. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
    public class Animation {
        public string Name { get; }
        public float Duration { get; set; }
        public Animation(string name, float duration) { Name = name; Duration = duration; }
    }

    public class Event { }

    public class SlotData {
        public int Index { get; }
        public string Name { get; }
        public SlotData(int index, string name) { Index = index; Name = name; }
    }

    // No skeleton file is read: animations are registered by name (FindAnimation adds one of 1 s when
    // it is not there yet; set its Duration to change it), slots and skins are added to the lists.
    public class SkeletonData {
        public List<SlotData> slots = new List<SlotData>();
        public List<Skin> skins = new List<Skin>();
        public Skin defaultSkin;
        public List<Animation> animations = new List<Animation>();

        public SkeletonData() {
            defaultSkin = new Skin("default");
            skins.Add(defaultSkin);
        }

        /// <summary>
        /// A null name is compared like any other and finds no skin, where Spine throws
        /// ArgumentNullException.
        /// </summary>
        public Skin FindSkin(string skinName) { return skins.Find(s => s.Name == skinName); }

        public Animation FindAnimation(string animationName) {
            // A null name gives null here, where Spine throws ArgumentNullException; SetAnimation
            // then turns this null into its ArgumentException.
            if (animationName == null) return null;
            var a = animations.Find(x => x.Name == animationName);
            if (a == null) animations.Add(a = new Animation(animationName, 1f));
            return a;
        }
    }

    public class Skeleton {
        public SkeletonData data;
        public List<Slot> slots = new List<Slot>();
        public SkeletonData Data { get { return data; } }

        public Skeleton(SkeletonData data) {
            this.data = data;
            foreach (var sd in data.slots) slots.Add(new Slot(sd));
        }

        /// <summary>
        /// There is no null check: a null name just finds no slot (null here, -1 from
        /// FindSlotIndex), where Spine throws ArgumentNullException.
        /// </summary>
        public Slot FindSlot(string slotName) { return slots.Find(s => s.Data.Name == slotName); }
        public int FindSlotIndex(string slotName) { return slots.FindIndex(s => s.Data.Name == slotName); }
    }

    public class Slot {
        public float r = 1, g = 1, b = 1, a = 1;
        public SlotData Data { get; }
        public Attachment Attachment { get; set; }
        public Slot(SlotData data) { Data = data; }

        public void SetColor(Color color) {
            r = color.r;
            g = color.g;
            b = color.b;
            a = color.a;
        }
    }

    public class Skin {
        readonly Dictionary<(int, string), Attachment> attachments = new Dictionary<(int, string), Attachment>();
        public string Name { get; }
        public Skin(string name) { Name = name; }

        public void AddAttachment(int slotIndex, string name, Attachment attachment) { attachments[(slotIndex, name)] = attachment; }

        public Attachment GetAttachment(int slotIndex, string name) {
            Attachment found;
            return attachments.TryGetValue((slotIndex, name), out found) ? found : null;
        }
    }

    public abstract class Attachment {
        public string Name { get; }
        protected Attachment(string name) { Name = name; }
        public override string ToString() { return Name; }
    }

    public class MeshAttachment : Attachment {
        MeshAttachment parentMesh;
        public float r = 1, g = 1, b = 1, a = 1;
        public float regionOffsetX, regionOffsetY, regionWidth, regionHeight, regionOriginalWidth, regionOriginalHeight;
        public float RegionU { get; set; }
        public float RegionV { get; set; }
        public float RegionU2 { get; set; }
        public float RegionV2 { get; set; }
        public bool RegionRotate { get; set; }
        public string Path { get; set; }
        public object RendererObject { get; set; }
        public float[] RegionUVs { get; set; }
        public float[] UVs { get; set; }
        public float[] Vertices { get; set; }
        public int[] Triangles { get; set; }

        public MeshAttachment(string name) : base(name) { }

        // A linked mesh shares its parent's geometry and keeps its own region.
        public MeshAttachment ParentMesh {
            get { return parentMesh; }
            set {
                parentMesh = value;
                if (value == null) return;
                RegionUVs = value.RegionUVs;
                Vertices = value.Vertices;
                Triangles = value.Triangles;
            }
        }

        // Maps the mesh's 0..1 region coordinates into the atlas region (turned 90 degrees when rotated).
        public void UpdateUVs() {
            var src = RegionUVs ?? new float[0];
            if (UVs == null || UVs.Length != src.Length) UVs = new float[src.Length];
            float w = RegionU2 - RegionU, h = RegionV2 - RegionV;
            for (int i = 0; i + 1 < src.Length; i += 2) {
                if (RegionRotate) {
                    UVs[i] = RegionU + src[i + 1] * w;
                    UVs[i + 1] = RegionV + h - src[i] * h;
                } else {
                    UVs[i] = RegionU + src[i] * w;
                    UVs[i + 1] = RegionV + src[i + 1] * h;
                }
            }
        }
    }

    public class AtlasRegion {
        public string name;
        public float u, v, u2, v2, offsetX, offsetY;
        public int width, height, originalWidth, originalHeight;
        public bool rotate;
    }

    public class Atlas {
        public List<AtlasRegion> regions = new List<AtlasRegion>();
        public AtlasRegion FindRegion(string name) { return regions.Find(r => r.name == name); }
    }
}
