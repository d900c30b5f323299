/*
 * Bundles plain integer and float stat fields with no validation, storage or notifications.
 * Nothing ties Value to Cap or Ceiling, nor Charge to BaseCharge. Base fields have private setters
 * and so keep their constructor values.
 */
namespace Rebellion {
	public sealed class ExtendedStats : StatBase {
	    public int BaseValue {get {return this.baseValue;} private set {this.baseValue = value;}}
	       private int baseValue;
	    public int Value {get {return this.value;} set {this.value = value;}}
	       private int value;
	    public int Cap {get {return this.cap;} private set {this.cap = value;}}
	       private int cap;
	    public int Bonus {get {return this.bonus;} set {this.bonus = value;}}
	       private int bonus;
	    public int Offset {get {return this.offset;} set {this.offset = value;}}
	       private int offset;
	    public int Shift {get {return this.shift;} set {this.shift = value;}}
	       private int shift;
	    public float BaseScale {get {return this.baseScale;} private set {this.baseScale = value;}}
	       private float baseScale;
	    public float Scale {get {return this.scale;} set {this.scale = value;}}
	       private float scale;
	    public int Tier {get {return this.tier;} set {this.tier = value;}}
	       private int tier;
	    public int Level {get {return this.level;} set {this.level = value;}}
	       private int level;
	    public int Stack {get {return this.stack;} set {this.stack = value;}}
	       private int stack;
	    public int Charge {get {return this.charge;} set {this.charge = value;}}
	       private int charge;
	    public int BaseCharge {get {return this.baseCharge;} private set {this.baseCharge = value;}}
	       private int baseCharge;
	    public int Ceiling {get {return this.ceiling;} set {this.ceiling = value;}}
	       private int ceiling;
		public const float DefaultScale = 1f;
		/// <summary>
		/// Only the base and current value come from the argument; scales start at DefaultScale (1)
		/// and every other field at zero.
		/// </summary>
		public ExtendedStats(int initialValue) {
			this.BaseValue = initialValue;
			this.Value = initialValue;

			// A zero Cap is just the starting number; no code here treats it as unlimited or
			// enforces it.
			this.Cap = 0;
			this.Bonus = 0;

			this.Offset = 0;
			this.Shift = 0;

			this.BaseScale = DefaultScale;
			this.Scale = DefaultScale;

			this.Tier = 0;
			this.Level = 0;
			this.Stack = 0;
			this.Charge = 0;

			// BaseCharge can only be set here, so it stays zero for the object's lifetime.
			this.BaseCharge = 0;
			this.Ceiling = 0;
		}
	}
}
