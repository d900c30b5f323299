/*
 * Keeps stun chance in StatStore with the same salt-and-total check as CritStats, next to plain
 * base value and scale fields; no change notifications are raised.
 */
namespace Rebellion {
	public sealed class StunStats : StatBase {
	    public int BaseValue {get {return this.baseValue;} private set {this.baseValue = value;}}
	       private int baseValue;
	    public int Chance {
	    	get {
				int salt = StatStore.GetSalt(this.chanceKey);
				int total = StatStore.GetTotal(this.chanceKey);

				// If the saved total minus salt differs from the local number, the local one is
				// reported through PlayerData and replaced.
				if (this.storedChance + salt != total) {
					ModuleLocator.Get<PlayerData>().ReportError(this.chanceKey, StatStore.ToDisplayValue(this.chanceKey, this.storedChance).ToString());
					this.storedChance = total - salt;
				}

				return StatStore.ToDisplayValue(this.chanceKey, this.storedChance);
			}

			set {
				if (!this.chanceKeySalted) {
					this.chanceKey += this.GetHashCode();
					this.chanceKeySalted = true;
				}

				this.storedChance = StatStore.ToStoredValue(this.chanceKey, value);
				StatStore.SaveValue(this.chanceKey, this.storedChance);
			}
	    }
		private bool chanceKeySalted;
		private int storedChance;
	    private string chanceKey = "Stun_Chance";
	    public float BaseScale {get {return this.baseScale;} private set {this.baseScale = value;}}
	       private float baseScale;
	    public float Scale {get {return this.scale;} set {this.scale = value;}}
	       private float scale;
		public const float DefaultScale = 1f;
		public StunStats(int initialValue) {
			this.BaseValue = initialValue;
			this.Chance = initialValue;

			// The literal 1 equals DefaultScale; BaseValue and BaseScale cannot change after this.
			this.BaseScale = 1;
			this.Scale = 1;
		}
	}
}
