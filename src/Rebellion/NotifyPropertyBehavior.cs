/*
 * MonoBehaviour base that implements INotifyPropertyChanged. Subclasses call RaisePropertyChanged
 * with a property name, and nothing is raised when no handler is subscribed.
 */
using System.ComponentModel;
using UnityEngine;

namespace Rebellion {
    public abstract class NotifyPropertyBehavior: MonoBehaviour, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
