/*
 * Exposes the star count held in ProgressStore as a UnityWeld bindable property. Every read goes
 * to the store. A set saves and raises PropertyChanged only when the new value differs from the
 * stored one. OnStarCountPropertyChanged lets other code force a notification after the store
 * changes some other way.
 */
using UnityEngine;
using UnityWeld.Binding;
using System.ComponentModel;

namespace Rebellion
{
    [Binding]
    public class StarController : MonoBehaviour, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [Binding]
        public int StarCount {
            get { return _GetStarCount(); }
            set {
                if (_SetStarCount(value)) {
                    this.NotifyPropertyChanged("StarCount");
                }
            }
        }

        public void OnStarCountPropertyChanged() {
            this.NotifyPropertyChanged("StarCount");
        }

        private int _GetStarCount() {
            return ModuleLocator.Get<ProgressStore>().GetPoints();
        }

        /// <summary>
        /// Setting the same value, for example 5 when the store already holds 5, returns false and
        /// skips both the save and the notification.
        /// </summary>
        private bool _SetStarCount(int value) {
            if (_GetStarCount() == value) {
                return false;
            }
            ModuleLocator.Get<ProgressStore>().SavePoints(value);
            return true;
        }
    }
}
