/*
 * Holds critical-hit chance and multiplier, each saved through StatStore with the same
 * salt-and-total read check used for armor, alongside plain base, cap and bonus fields. It derives
 * from StatBase and raises no change notifications. The cap is only stored; the Chance setter does
 * not compare against it.
 */
namespace Rebellion {
	public sealed class CritStats : StatBase {
	    public int BaseValue {get {return this.baseValue;} set {this.baseValue = value;}}
	       private int baseValue;
	    public int Chance {
	    	get {
				int salt = StatStore.GetSalt(this.chanceKey);
				int total = StatStore.GetTotal(this.chanceKey);

				// On a mismatch, the stored number and StatStore disagree; StatStore's total minus
				// salt wins, and the old display value goes to PlayerData.
				if (this.storedChance + salt != total) {
					ModuleLocator.Get<PlayerData>().ReportError(this.chanceKey, StatStore.ToDisplayValue(this.chanceKey, this.storedChance).ToString());
					this.storedChance = total - salt;
				}

				return StatStore.ToDisplayValue(this.chanceKey, this.storedChance);
			}

			set {
				if (!this.chanceKeySalted) {
					// The first write appends the instance hash code, so each CritStats keeps its
					// own entry in StatStore.
					this.chanceKey += this.GetHashCode();
					this.chanceKeySalted = true;
				}

				this.storedChance = StatStore.ToStoredValue(this.chanceKey, value);
				StatStore.SaveValue(this.chanceKey, this.storedChance);
			}
	    }
		private bool chanceKeySalted;
		private int storedChance;
	    private string chanceKey = "Crit_Chance";
	    /// <summary>
	    /// Writable only inside the class, so it keeps its constructor value; the default is 200,
	    /// matching DefaultCap.
	    /// </summary>
	    public int ChanceCap {get {return this.chanceCap;} private set {this.chanceCap = value;}}
	       private int chanceCap;
	    public int Multiplier {
	    	get {
				int salt = StatStore.GetSalt(this.multiplierKey);
				int total = StatStore.GetTotal(this.multiplierKey);

				if (this.storedMultiplier + salt != total) {
					ModuleLocator.Get<PlayerData>().ReportError(this.multiplierKey, StatStore.ToDisplayValue(this.multiplierKey, this.storedMultiplier).ToString());
					this.storedMultiplier = total - salt;
				}

				return StatStore.ToDisplayValue(this.multiplierKey, this.storedMultiplier);
			}

			set {
				if (!this.multiplierKeySalted) {
					this.multiplierKey += this.GetHashCode();
					this.multiplierKeySalted = true;
				}

				this.storedMultiplier = StatStore.ToStoredValue(this.multiplierKey, value);
				StatStore.SaveValue(this.multiplierKey, this.storedMultiplier);
			}
	    }
		private bool multiplierKeySalted;
		private int storedMultiplier;
	    private string multiplierKey = "Crit_Multiplier";
		public const int DefaultCap = 200;
	    public int ChanceBonus {get {return this.chanceBonus;} private set {this.chanceBonus = value;}}
	       private int chanceBonus;
	    public int MultiplierBonus {get {return this.multiplierBonus;} set {this.multiplierBonus = value;}}
	       private int multiplierBonus;
		/// <summary>
		/// The cap default is a literal 200 equal to DefaultCap; changing one does not change the
		/// other.
		/// </summary>
		public CritStats(int initialValue, int cap = 200) {
			this.BaseValue = initialValue;
			this.Chance = initialValue;

			this.ChanceCap = cap;
			this.Multiplier = cap;

			this.ChanceBonus = 0;
			this.MultiplierBonus = 0;
		}
	}
}
