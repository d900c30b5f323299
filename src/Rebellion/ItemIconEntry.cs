/*
 * Holds a sprite with label and tooltip text, both defaulting to empty.
 */
using UnityEngine;

namespace Rebellion
{
    internal class ItemIconEntry
    {
        public Sprite Icon;
        public string Label = "";
        public string Tooltip = "";
    }
}
