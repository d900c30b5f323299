/*
 * Groups base and current pairs for value, scale, rate and offset, plus a cap and a bonus. All are
 * plain fields with no clamping or notifications. Base fields and Cap are writable only inside the
 * class, so they keep their starting values while the current fields change freely.
 */
namespace Rebellion {
	public sealed class PrimaryStats : StatBase {
	    public int BaseValue {get {return this.baseValue;} private set {this.baseValue = value;}}
	       private int baseValue;
	    public int Value {get {return this.value;} set {this.value = value;}}
	       private int value;
	    public float BaseScale {get {return this.baseScale;} private set {this.baseScale = value;}}
	       private float baseScale;
	    public float Scale {get {return this.scale;} set {this.scale = value;}}
	       private float scale;
		public const float DefaultScale = 4.1f;
	    public int Cap {get {return this.cap;} private set {this.cap = value;}}
	       private int cap;
	    public int Bonus {get {return this.bonus;} set {this.bonus = value;}}
	       private int bonus;
	    public float BaseRate {get {return this.baseRate;} private set {this.baseRate = value;}}
	       private float baseRate;
	    public float Rate {get {return this.rate;} set {this.rate = value;}}
	       private float rate;
		public const float DefaultRate = 0.5f;
	    public int BaseOffset {get {return this.baseOffset;} private set {this.baseOffset = value;}}
	       private int baseOffset;
	    public int Offset {get {return this.offset;} set {this.offset = value;}}
	       private int offset;
		/// <summary>
		/// Base and current start equal: the value comes from the argument, scale is 4.1, rate is
		/// 0.5, and offset, cap and bonus are zero.
		/// </summary>
		public PrimaryStats(int initialValue) {
			this.BaseValue = initialValue;
			this.Value = initialValue;

			this.BaseScale = DefaultScale;
			this.Scale = DefaultScale;

			this.Cap = 0;
			this.Bonus = 0;

			this.BaseRate = DefaultRate;
			this.Rate = DefaultRate;

			this.BaseOffset = 0;
			this.Offset = 0;
		}
	}
}
