/*
 * Places a sprite into a configured Spine slot at runtime by adding it to a private skin and
 * switching the skeleton to that skin. Awake must run before Attach, which uses the cached
 * component and skin.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;

public class SpineAttacher : MonoBehaviour {
	public const string DefaultStraightAlphaShader = "Sprites/Default";
	[SpineSlot]
	public string AttacherSlot;
	[SpineSlotKey(true, false, false, "AttacherSlot", "", "baseSkinName", true, false)]
	public string AttacherKey;

	private Skin customSkin;
	private SkeletonAnimation spineComponent;
	
	void Awake () {
		spineComponent = GetComponent<SkeletonAnimation>();
		var skeleton = spineComponent.Skeleton;

		customSkin = customSkin ?? new Skin("custom skin");
		
		
		
	}
	
	void Start () {
	}
	

	public void Attach(Sprite sprite)
	{
		// Each call makes a new material from the sprite's texture.
		Material m = new Material(Shader.Find(DefaultStraightAlphaShader));
		m.mainTexture = sprite.texture;
		var regionAttachment = RegionAttachmentTools.ToRegionAttachment(sprite, m, 0f);
		var slotIndex = spineComponent.skeleton.FindSlotIndex(AttacherSlot);
		SkinAttachmentSetter.AddAttachment(customSkin, slotIndex, AttacherKey, (Attachment)regionAttachment);
		spineComponent.skeleton.SetSkin(customSkin);
		// Resets slots so they take their attachments from the new skin, and the update applies
		// the change this frame.
		spineComponent.skeleton.SetSlotsToSetupPose();
		spineComponent.Update(Time.deltaTime);
	}
}
