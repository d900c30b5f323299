/*
 * Keeps current and maximum armor in StatStore, where each key has a salt and a total, alongside a
 * plain base armor field. Getters check the local stored number against salt and total, report a
 * mismatch to PlayerData and resync. Setters convert the value, save it and raise a change. The
 * current amount is capped by the maximum, so the maximum is set first.
 */
namespace Rebellion {
	public sealed class ArmorStats : NotifyingStat {
	    public int ArmorValue {
	    	get {
				int salt = StatStore.GetSalt(this.valueKey);
				int total = StatStore.GetTotal(this.valueKey);

				// Example: stored 10 and salt 7 match a total of 17; a total of 20 reports the old
				// value and resets stored to 13.
				if (this.storedValue + salt != total) {
					ModuleLocator.Get<PlayerData>().ReportError(this.valueKey, StatStore.ToDisplayValue(this.valueKey, this.storedValue).ToString());
					this.storedValue = total - salt;
				}

				return StatStore.ToDisplayValue(this.valueKey, this.storedValue);
			}

			set {
				if (value > this.MaxArmor ) {
					return;
				}

				if (!this.valueKeySalted) {
					// Runs once, turning the shared key name into one tied to this instance's hash
					// code for every later read and write.
					this.valueKey += this.GetHashCode();
					this.valueKeySalted = true;
				}

				this.storedValue = StatStore.ToStoredValue(this.valueKey, value);
				StatStore.SaveValue(this.valueKey, this.storedValue);

				this.RaiseChanged();
			}
	    }
		private bool valueKeySalted;
		private int storedValue;
	    private string valueKey = "Armor_Value";
	    public int BaseArmor {get {return this.baseArmor;} set {this.baseArmor = value;}}
	       private int baseArmor;
	    public int MaxArmor {
	    	get {
				int salt = StatStore.GetSalt(this.maxKey);
				int total = StatStore.GetTotal(this.maxKey);

				if (this.storedMax + salt != total) {
					ModuleLocator.Get<PlayerData>().ReportError(this.maxKey, StatStore.ToDisplayValue(this.maxKey, this.storedMax).ToString());
					this.storedMax = total - salt;
				}

				return StatStore.ToDisplayValue(this.maxKey, this.storedMax);
			}

			set {
				if (!this.maxKeySalted) {
					this.maxKey += this.GetHashCode();
					this.maxKeySalted = true;
				}

				this.storedMax = StatStore.ToStoredValue(this.maxKey, value);
				StatStore.SaveValue(this.maxKey, this.storedMax);

				this.RaiseChanged();
			}
	    }
	    private string maxKey = "Armor_MaxValue";
		private bool maxKeySalted;
		private int storedMax;
		public ArmorStats(int initialArmor) {
			this.BaseArmor = initialArmor;
			// Must precede ArmorValue, whose setter rejects values above MaxArmor.
			this.MaxArmor = initialArmor;

			this.ArmorValue = initialArmor;
		}
	}
}
