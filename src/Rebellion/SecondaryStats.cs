/*
 * Uses the same plain-field layout as ReserveStats, but with a scale default of 4.1; nothing
 * clamps Value to Cap or raises changes.
 */
namespace Rebellion {
	public sealed class SecondaryStats : StatBase {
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
		public const int DefaultBonus = 0;
		public const float DefaultScale = 4.1f;
		/// <summary>
		/// Cap and Bonus both start at DefaultBonus, which is zero; base value and base scale stay
		/// fixed after this.
		/// </summary>
		public SecondaryStats(int initialValue) {
			this.BaseValue = initialValue;
			this.Value = initialValue;

			this.Cap = DefaultBonus;
			this.Bonus = DefaultBonus;

			this.BaseScale = DefaultScale;
			this.Scale = DefaultScale;
		}
	}
}
