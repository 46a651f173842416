using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class LinkedMeshSample : MonoBehaviour
{

    SkeletonAnimation skeletonAnimation;

    [SpineSlot]
    public string slotName;

    [Header("Parent/Master Mesh")]

    [SpineSkin]
    public string skinOfParent;

    [SpineAttachment(true, false, false, "slotName")]
    public string parentAttachment;

    public AtlasAsset atlasAsset;
    [SpineAtlasRegion]
    public string regionName;
    [SpineAtlasRegion]
    public string anotherRegionForFun;

    [Header("New Linked Mesh")]
    public string linkedMeshName = "New Linked Mesh";

    IEnumerator Start()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();

        // Find the attached mesh in the current skin
        MeshAttachment parentMesh = LinkedMeshUtilities.FindAttachment(skeletonAnimation.skeleton, slotName, skinOfParent, parentAttachment) as MeshAttachment;

        if (parentMesh == null)
        {
            Debug.LogError(parentAttachment + " in [" + skinOfParent + "] is not a MeshAttachment.");
            yield break;
        }

        // Finding AtlasRegion
        AtlasRegion region = atlasAsset.GetAtlas().FindRegion(regionName);

        // Create LinkedMesh
        MeshAttachment newLinkedMesh = LinkedMeshUtilities.NewLinkedMeshAttachment(linkedMeshName, region, parentMesh);
        skeletonAnimation.skeleton.FindSlot(slotName).Attachment = newLinkedMesh;
        yield return new WaitForSeconds(2);
        AtlasRegion region2 = atlasAsset.GetAtlas().FindRegion(anotherRegionForFun);
        LinkedMeshUtilities.SetRegion(newLinkedMesh, region2);
    }

    public static class LinkedMeshUtilities
    {
        public static Attachment FindAttachment(Skeleton skeleton, string slotName, string skinName, string attachmentName)
        {
            int slotIndex = skeleton.FindSlotIndex(slotName);
            Skin skin = string.IsNullOrEmpty(skinName) ? skeleton.data.defaultSkin : skeleton.data.FindSkin(skinName);
            Attachment attachment = skin.GetAttachment(slotIndex, attachmentName);
            return attachment;
        }

        public static MeshAttachment NewLinkedMeshAttachment(string attachmentName, AtlasRegion region, MeshAttachment parentMesh, bool inheritDeform = true)
        {
            if (string.IsNullOrEmpty(attachmentName))
                throw new ArgumentException("attachmentName can't be null or empty.", "attachmentName");
            if (region == null) throw new ArgumentNullException("region");
            if (parentMesh == null) throw new ArgumentNullException("parentMesh");

            MeshAttachment linkedMesh = new MeshAttachment(attachmentName);
            SetRegion(linkedMesh, region, updateUVs: false);

            // Attachment name must be set exactly this.
            linkedMesh.Path = attachmentName;

            // Linked meshes must be white to be color-treated the same as their parent.
            linkedMesh.r = 1f;
            linkedMesh.g = 1f;
            linkedMesh.b = 1f;
            linkedMesh.a = 1f;

            linkedMesh.ParentMesh = parentMesh;            
            linkedMesh.UpdateUVs();
            return linkedMesh;
        }

        public static void SetRegion(MeshAttachment attachment, AtlasRegion region, bool updateUVs = true)
        {
            attachment.RendererObject = region;
            attachment.RegionU = region.u;
            attachment.RegionV = region.v;
            attachment.RegionU2 = region.u2;
            attachment.RegionV2 = region.v2;
            attachment.RegionRotate = region.rotate;
            attachment.regionOffsetX = region.offsetX;
            attachment.regionOffsetY = region.offsetY;
            attachment.regionWidth = region.width;
            attachment.regionHeight = region.height;
            attachment.regionOriginalWidth = region.originalWidth;
            attachment.regionOriginalHeight = region.originalHeight;
            if (updateUVs) attachment.UpdateUVs();
        }
    }
}
