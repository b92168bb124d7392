// Stand-in for the Spine runtime's Unity components (namespaces Spine.Unity and
// Spine.Unity.Modules): SkeletonDataAsset, SkeletonRenderer, SkeletonAnimator, BoneFollower,
// SkeletonRenderSeparator and the Slot.SetColor extension. Nothing is drawn and no animation runs;
// the skeleton keeps its skin, slots, attachments and colours for the game's code to read.
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>The skeleton's data, given by the host's part: skin and slot names, or a whole
    /// SkeletonData set in skeletonData.</summary>
    public class SkeletonDataAsset : Object
    {
        public string[] skinNames = new string[0];
        public string[] slotNames = new string[0];
        public SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null) skeletonData = SkeletonData.FromNames(skinNames, slotNames);
            return skeletonData;
        }
    }

    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public bool valid;
        Skeleton skel;

        /// <summary>Built from skeletonDataAsset on Awake, or on first use when the asset is set later;
        /// null while there is no asset.</summary>
        public Skeleton skeleton
        {
            get
            {
                if (!valid) Initialize(false);
                return skel;
            }
        }

        // As in Unity, a copy made by Instantiate starts from the data and initialSkinName again.
        void Awake()
        {
            Initialize(true);
        }

        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            valid = false;
            skel = null;
            if (skeletonDataAsset == null) return;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            skel = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skel.SetSkin(initialSkinName);
            valid = true;
        }
    }

    /// <summary>A SkeletonRenderer posed by the Animator beside it (which keeps its parameters only).</summary>
    public class SkeletonAnimator : SkeletonRenderer
    {
    }

    /// <summary>Follows a bone of a skeleton; the stand-in has no bones, so it keeps its settings only.</summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Slot slot, Color color)
        {
            slot.R = color.r;
            slot.G = color.g;
            slot.B = color.b;
            slot.A = color.a;
        }
    }
}

namespace Spine.Unity.Modules
{
    /// <summary>Splits a skeleton's drawing over several renderers; here only its enabled state matters.</summary>
    public class SkeletonRenderSeparator : MonoBehaviour
    {
    }
}
