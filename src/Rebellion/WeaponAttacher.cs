/*
 * Puts weapon sprites onto a Spine skeleton's gun or sword slot at runtime. Awake caches the
 * SkeletonAnimation and both slots and creates a private skin, so the weapon methods only work
 * after Awake has run. Start attaches DefaultGunSprite when one is assigned. The public
 * AttachWeapon loads a sprite by WeaponData.Texture and picks the slot. The private overload
 * builds a material and attachment, stores it in the runtime skin under the slot's key, then
 * applies the skin and refreshes the pose.
 */
using Rebellion.AssetBundles;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using UnityEngine;

namespace Rebellion
{
    public class WeaponAttacher : MonoBehaviour
    {
        public Sprite DefaultGunSprite;
        public const string DefaultPMAShader = "Spine/Skeleton";
        public const string DefaultStraightAlphaShader = "Sprites/Default";

        [SpineSlot("", "", false, true, false)]
        public string GunSlot;
        [SpineSlotKey(true, false, false, nameof (GunSlot), "", "baseSkinName", true, false)]
        public string gunKey;

        [SpineSlot("", "", false, true, false)]
        public string SwordSlot;
        [SpineSlotKey(true, false, false, nameof (SwordSlot), "", "", true, false)]
        public string swordKey;

        [SpineSkin("", "", true, false)]
        public string templateAttachmentsSkin = "skin";

        private Slot gunSlot;
        private Slot swordSlot;
        private Skin runtimeAtlasSkin;
        private SkeletonAnimation skeletonAnimation;

		void Awake()
		{
            skeletonAnimation = GetComponent<SkeletonAnimation>();

            gunSlot = skeletonAnimation.Skeleton.FindSlot(GunSlot);
            swordSlot = skeletonAnimation.Skeleton.FindSlot(SwordSlot);
            runtimeAtlasSkin = runtimeAtlasSkin ?? new Skin("custom skin");
		}

		void Start()
		{
			if (DefaultGunSprite)
			{
                AttachWeapon(DefaultGunSprite, GunSlot, gunKey);
            }
		}

        public void AttachWeapon(WeaponData wd)
		{
            // With no texture name, nothing is loaded and the current weapon stays.
            if(string.IsNullOrEmpty(wd.Texture))
			{
                return;
			}
            var sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(wd.Texture);
            // A WeaponType of 0 selects the gun slot; any other value selects the sword slot.
            if (wd.WeaponType == 0)
            {
                AttachWeapon(sprite, GunSlot, gunKey);
            }
            else
            {
                AttachWeapon(sprite, SwordSlot, swordKey);
            }
        }

        void AttachWeapon(Sprite AttachSprite, string skinSlot, string skinKey)
		{
            var material = new Material(Shader.Find(DefaultPMAShader));
            material.mainTexture = AttachSprite.texture;
            // Wraps the sprite in a region attachment that uses the material built above.
            var attachment = AttachSprite.ToRegionAttachmentPMAClone(material);

            int SlotIndex = skeletonAnimation.skeleton.FindSlotIndex(skinSlot);
            SkinAttachmentSetter.SetAttachment(runtimeAtlasSkin, SlotIndex, skinKey, (Attachment)attachment);

            skeletonAnimation.skeleton.SetSkin(runtimeAtlasSkin);
            // Resetting slots to the setup pose makes them show attachments from the newly set
            // skin.
            skeletonAnimation.skeleton.SetSlotsToSetupPose();
            // Advances the animation by one frame's delta so the current pose is applied again
            // over the setup pose.
            skeletonAnimation.Update(Time.deltaTime);
        }
    }
}
