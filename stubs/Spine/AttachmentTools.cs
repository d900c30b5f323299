// Stand-in for the Spine Unity runtime (Spine.Unity.Modules.AttachmentTools): attachments made from sprites, set into skins.
using UnityEngine;

namespace Spine.Unity.Modules.AttachmentTools
{
    public static class RegionAttachmentTools
    {
        /// <summary>A region attachment showing the sprite with the material, turned by rotation degrees.</summary>
        public static RegionAttachment ToRegionAttachment(this Sprite sprite, Material material, float rotation)
        {
            return new RegionAttachment(sprite.name) { RendererObject = material, Rotation = rotation };
        }

        /// <summary>A region attachment showing the sprite with a copy of the material.</summary>
        public static RegionAttachment ToRegionAttachmentPMAClone(this Sprite sprite, Material material)
        {
            return new RegionAttachment(sprite.name) { RendererObject = new Material(material) };
        }
    }

    public static class SkinAttachmentSetter
    {
        public static void AddAttachment(Skin skin, int slotIndex, string keyName, Attachment attachment)
        {
            skin.SetAttachment(slotIndex, keyName, attachment);
        }

        public static void SetAttachment(Skin skin, int slotIndex, string keyName, Attachment attachment)
        {
            skin.SetAttachment(slotIndex, keyName, attachment);
        }
    }
}
