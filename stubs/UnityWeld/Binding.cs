// Stand-in for UnityWeld.Binding (data binding of view models to Unity UI): the binding marks and the bound list; no UI is drawn, so nothing is bound.
using System;
using System.Collections.ObjectModel;
using UnityEngine;

namespace UnityWeld.Binding
{
    /// <summary>Marks a view model class, or a property or method that views bind to.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event)]
    public class BindingAttribute : Attribute
    {
    }

    /// <summary>A list that tells its binders when items are added or removed (CollectionChanged).</summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
    }

    /// <summary>A view instantiated for one item of a bound collection; holds that item's view model.</summary>
    public class Template : MonoBehaviour
    {
        private object viewModel;

        /// <summary>Called by the collection binder that creates the view.</summary>
        public void InitChildBindings(object viewModel)
        {
            this.viewModel = viewModel;
        }

        public object GetViewModel()
        {
            return viewModel;
        }
    }
}

namespace UnityWeld
{
    internal static class NamespaceMarker { }
}
