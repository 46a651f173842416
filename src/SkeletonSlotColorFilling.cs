using UnityEngine;
using Spine.Unity;
using Spine;


#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode, RequireComponent(typeof(SkeletonAnimation))]
public class SkeletonSlotColorFilling : MonoBehaviour
{
    public bool update;
    private SkeletonAnimation skeletonAnimation;
    public SlotNameAndColor[] filledSlots;

    [System.Serializable]
    public class SlotNameAndColor
    {
        public string slotName;
        public Color color = Color.white;
    }

	void OnEnable () {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
        if (Application.isPlaying)
        {
            UpdateSlotColors();
        }
	}


	void Update () {
		if (!(Application.isPlaying) || update){
            UpdateSlotColors();
		}
	}

    public void UpdateSlotColors()
    {
        if (skeletonAnimation == null || skeletonAnimation.skeleton == null || filledSlots == null || filledSlots.Length <= 0)
        {
            return;
        }
        for (int i = 0; i < filledSlots.Length; i++)
        {
            if (skeletonAnimation.skeleton.FindSlot(filledSlots[i].slotName) != null){
                skeletonAnimation.skeleton.FindSlot(filledSlots[i].slotName).SetColor(filledSlots[i].color);
            }
        }
    }
}
