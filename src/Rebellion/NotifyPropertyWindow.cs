/*
 * WindowBase subclass implementing INotifyPropertyChanged. Subclasses call RaisePropertyChanged2
 * with a name, and nothing happens while the event has no subscribers.
 */
using System.ComponentModel;
using UnityEngine;

namespace Rebellion {
    public class NotifyPropertyWindow: WindowBase, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged2(string propertyName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
