/*
 * Pairs a fixed base scale with a changeable current scale, both set to the constructor argument.
 */
namespace Rebellion {
	public sealed class ScaleStats : StatBase {
	    public float BaseScale {get {return this.baseScale;} private set {this.baseScale = value;}}
	       private float baseScale;
	    public float Scale {get {return this.scale;} set {this.scale = value;}}
	       private float scale;
		public ScaleStats(float initialScale) {
			this.BaseScale = initialScale;
			this.Scale = initialScale;
		}
	}
}
