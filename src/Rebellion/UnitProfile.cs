/*
 * Plain data for a unit option, with a slot check and a copy method.
 */
namespace Rebellion {
    public class UnitProfile {
        public int Id;
        public string Title;
        public string Description;
        public int Cost;
        public double Weight;
        public string Icon;
        public bool IsLocked;
        public int MaxCount;
        public int Power;
        public int Rank;
        public int Slot;
        public bool IsDisabled;

        public bool IsSlotValid()
        {
            // True only for Slot 1 through 10 when not disabled; Slot 0 or 11 fails.
            return ((Slot > 0 && Slot <= 10) && (!IsDisabled));
        }

        public UnitProfile Clone()
        {
            // Shallow copy, but every field is a value type or a string, so edits to the clone
            // leave the source unchanged.
            return (UnitProfile)MemberwiseClone();
        }

    }
}
