// Stand-in for the Spine Unity runtime (SkeletonRenderer, SkeletonAnimation, SkeletonDataAsset, AtlasAsset, the
// inspector attributes): written from what this game's scripts call, not the library's source. Nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity {
    public interface ISkeletonComponent { }

    public class SkeletonDataAsset : ScriptableObject {
        [NonSerialized] SkeletonData data;
        /// <summary>
        /// Nothing is loaded and the quiet flag is ignored: each asset hands out one empty
        /// SkeletonData, created on the first call and shared by every later caller.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet) { return data ?? (data = new SkeletonData()); }
    }

    public class AtlasAsset : ScriptableObject {
        [NonSerialized] Atlas atlas;
        public Atlas GetAtlas() { return atlas ?? (atlas = new Atlas()); }
    }

    // Held by the mesh buffers struct that the game's copy of the library declares.
    public class MeshGenerator { }

    // Without a data asset the skeleton gets empty data of its own (animations are added as they are named).
    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent {
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] Skeleton skel;

        public Skeleton skeleton { get { if (skel == null) Initialize(false); return skel; } }

        public virtual void Initialize(bool overwrite) {
            if (skel != null && !overwrite) return;
            // Spine-unity leaves the skeleton unset when no data asset is given, rather than
            // building one from empty data.
            skel = new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData());
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }

        public virtual void Awake() { Initialize(false); }
    }

    public class SkeletonAnimation : SkeletonRenderer {
        [NonSerialized] AnimationState animState;
        [SerializeField] string _animationName;
        public bool loop;
        public float timeScale = 1;

        public AnimationState state { get { if (animState == null) Initialize(false); return animState; } }
        public AnimationState AnimationState { get { return state; } }

        public string AnimationName {
            get {
                var e = state.GetCurrent(0);
                return e == null ? null : e.Animation.Name;
            }
            set {
                _animationName = value;
                var e = state.GetCurrent(0);
                if (e != null && e.Animation.Name == value) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        public override void Initialize(bool overwrite) {
            if (animState != null && !overwrite) return;
            base.Initialize(overwrite);
            animState = new AnimationState(skeleton.Data);
            if (!string.IsNullOrEmpty(_animationName)) animState.SetAnimation(0, _animationName, loop);
        }

        void Update() {
            // Only the animation state's time moves; nothing is applied to the skeleton, unlike
            // Spine-unity's Update, which also applies the state and updates the bones.
            state.Update(Time.deltaTime * timeScale);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSlot : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSkin : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAtlasRegion : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAttachment : Attribute {
        public bool currentSkinOnly, returnAttachmentPath, placeholdersOnly;
        public string slotField;

        public SpineAttachment(bool currentSkinOnly = true, bool returnAttachmentPath = false, bool placeholdersOnly = false, string slotField = "") {
            this.currentSkinOnly = currentSkinOnly;
            this.returnAttachmentPath = returnAttachmentPath;
            this.placeholdersOnly = placeholdersOnly;
            this.slotField = slotField;
        }
    }
}
