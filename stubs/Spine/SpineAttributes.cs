// Stand-in for the Spine Unity runtime (Spine.Unity): the inspector attributes that mark skeleton names on fields.
using UnityEngine;

namespace Spine.Unity
{
    public abstract class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = "";
        public string startsWith = "";
        public bool includeNone = true;
        public bool fallbackToTextField;
    }

    /// <summary>Marks a field holding an animation name.</summary>
    public class AnimationReferenceAttribute : SpineAttributeBase
    {
        public AnimationReferenceAttribute(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    /// <summary>Marks a field holding a slot name.</summary>
    public class SpineSlot : SpineAttributeBase
    {
        public bool containsBoundingBoxes;

        public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.containsBoundingBoxes = containsBoundingBoxes;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    /// <summary>Marks a field holding a skin name.</summary>
    public class SpineSkin : SpineAttributeBase
    {
        public SpineSkin(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    /// <summary>Marks a field holding the key of an attachment in a slot (named by slotField) of a skin.</summary>
    public class SpineSlotKey : SpineAttributeBase
    {
        public bool currentSkinOnly;
        public bool returnAttachmentPath;
        public bool placeholdersOnly;
        public string slotField;
        public string skinField;

        public SpineSlotKey(bool currentSkinOnly = true, bool returnAttachmentPath = false, bool placeholdersOnly = false, string slotField = "", string dataField = "", string skinField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.currentSkinOnly = currentSkinOnly;
            this.returnAttachmentPath = returnAttachmentPath;
            this.placeholdersOnly = placeholdersOnly;
            this.slotField = slotField;
            this.dataField = dataField;
            this.skinField = skinField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    /// <summary>Marks a field holding the name of an event of the skeleton.</summary>
    public class EventNameAttribute : SpineAttributeBase
    {
        public EventNameAttribute(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }
}
