/*
 * Tracks temporary armor the same way ArmorStats tracks armor. Current and maximum amounts live in
 * StatStore with a salt-and-total check on every read, and setting either one saves it and raises
 * a change. Unlike there, setting the base amount also notifies.
 */
namespace Rebellion {
	public sealed class ArmorTempStats : NotifyingStat {
	    public int TempArmorValue {
	    	get {
				int salt = StatStore.GetSalt(this.valueKey);
				int total = StatStore.GetTotal(this.valueKey);

				if (this.storedValue + salt != total) {
					ModuleLocator.Get<PlayerData>().ReportError(this.valueKey, StatStore.ToDisplayValue(this.valueKey, this.storedValue).ToString());
					this.storedValue = total - salt;
				}

				return StatStore.ToDisplayValue(this.valueKey, this.storedValue);
			}

			set {
				// Values over the maximum are ignored: nothing is saved and no change is raised.
				if (value > this.MaxTempArmor ) {
					return;
				}

				if (!this.valueKeySalted) {
					// Salted only on the first write; until then, reads use the unsuffixed key
					// name.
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
	    private string valueKey = "ArmorTemp_Value";
	    public int BaseTempArmor {
			get {
				return this.baseTempArmor;
			}

			set {
				this.baseTempArmor = value;
				this.RaiseChanged();
			}
	    }
		private int baseTempArmor;
	    public int MaxTempArmor {
	    	get {
				int salt = StatStore.GetSalt(this.maxKey);
				int total = StatStore.GetTotal(this.maxKey);

				if (this.storedMax + salt != total) {
					// Reports the value from before the correction, then takes StatStore's total
					// minus salt as the true stored number.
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
	    private string maxKey = "ArmorTemp_MaxValue";
		private bool maxKeySalted;
		private int storedMax;
		public ArmorTempStats(int initialArmor) {
			// Each of these three assignments raises its own change notification; the maximum goes
			// before the current amount so the cap check sees it.
			this.BaseTempArmor = initialArmor;
			this.MaxTempArmor = initialArmor;

			this.TempArmorValue = initialArmor;
		}
	}
}
