/*
 * Holds a reserve value, cap, bonus and scale as plain fields with no limits enforced; base value,
 * base scale and cap are fixed after construction.
 */
namespace Rebellion {
	public sealed class ReserveStats : StatBase {
	    public int BaseValue {get {return this.baseValue;} private set {this.baseValue = value;}}
	       private int baseValue;
	    public int Value {get {return this.value;} set {this.value = value;}}
	       private int value;
	    public int Cap {get {return this.cap;} private set {this.cap = value;}}
	       private int cap;
	    public int Bonus {get {return this.bonus;} set {this.bonus = value;}}
	       private int bonus;
	    public float BaseScale {get {return this.baseScale;} private set {this.baseScale = value;}}
	       private float baseScale;
	    public float Scale {get {return this.scale;} set {this.scale = value;}}
	       private float scale;
		public const int DefaultCap = 25;
		public const float DefaultScale = 1.5f;
		/// <summary>
		/// Base and current value come from the argument and both scales from DefaultScale; cap and
		/// bonus start at DefaultCap.
		/// </summary>
		public ReserveStats(int initialValue) {
			this.BaseValue = initialValue;
			this.Value = initialValue;

			this.Cap = DefaultCap;
			this.Bonus = DefaultCap;

			this.BaseScale = DefaultScale;
			this.Scale = DefaultScale;
		}
	}
}
