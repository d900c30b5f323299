// Stand-in for UnityWeld.Binding (data binding of view models to Unity UI): the binding marks, the bound list, and the plain binders that prefabs hold (a view per item of a list, a view model value copied onto a view and kept up to date, an int shown as text); nothing is drawn.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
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
            foreach (OneWayPropertyBinding binding in GetComponentsInChildren<OneWayPropertyBinding>(true))
                binding.Apply(viewModel);
        }

        public object GetViewModel()
        {
            return viewModel;
        }

        /// <summary>The nearest component on the object or above it whose type has the given name (a binding's view model).</summary>
        internal static Component ViewModelAbove(GameObject view, string typeName)
        {
            foreach (Component owner in view.GetComponentsInParent<Component>(true))
                if (owner.GetType().Name == typeName) return owner;
            return null;
        }
    }

    /// <summary>Makes a view from the template under templatesRoot for each item of the list that viewModelPropertyName
    /// ("Type.Property") names on a view model above it, under its own object, and one more for each item added later.</summary>
    public class CollectionBinding : MonoBehaviour
    {
        public string viewModelPropertyName;
        public GameObject templatesRoot;

        private void Start()
        {
            string[] parts = viewModelPropertyName.Split('.');
            Component owner = Template.ViewModelAbove(gameObject, parts[0]);
            if (owner == null) return;
            var list = (IList)owner.GetType().GetProperty(parts[1]).GetValue(owner);
            foreach (object item in list) Add(item);
            ((INotifyCollectionChanged)list).CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null)
                    foreach (object item in e.NewItems) Add(item);
            };
        }

        private void Add(object item)
        {
            Template template = templatesRoot.GetComponentInChildren<Template>(true);
            GameObject view = Instantiate(template.gameObject, transform);
            view.SetActive(true);
            view.GetComponent<Template>().InitChildBindings(item);
        }
    }

    /// <summary>Converts a bound value on its way to the view (named by a binding's viewAdapterTypeName).</summary>
    public interface IAdapter
    {
        object Convert(object valueIn);
    }

    /// <summary>Copies a view model's property ("Type.Property", the type's name only) onto a property of a component of
    /// its object ("Component.Property"), through the adapter that viewAdapterTypeName names if any, when its template is
    /// bound, or, outside a template, from the view model above it at Start and again on each PropertyChanged of that property.</summary>
    public class OneWayPropertyBinding : MonoBehaviour
    {
        public string viewModelPropertyName;
        public string uiPropertyName;
        public string viewAdapterTypeName;

        private void Start()
        {
            string[] from = viewModelPropertyName.Split('.');
            Component owner = Template.ViewModelAbove(gameObject, from[0]);
            if (owner == null) return;
            Apply(owner);
            if (owner is System.ComponentModel.INotifyPropertyChanged notify)
                notify.PropertyChanged += (sender, e) => { if (e.PropertyName == from[1]) Apply(owner); };
        }

        internal void Apply(object viewModel)
        {
            string[] from = viewModelPropertyName.Split('.'), to = uiPropertyName.Split('.');
            if (viewModel == null || viewModel.GetType().Name != from[0]) return;
            object value = viewModel.GetType().GetProperty(from[1]).GetValue(viewModel);
            if (!string.IsNullOrEmpty(viewAdapterTypeName))
                value = ((IAdapter)Activator.CreateInstance(Type.GetType(viewAdapterTypeName, true))).Convert(value);
            foreach (Component view in GetComponents<Component>())
                if (view.GetType().Name == to[0])
                    view.GetType().GetProperty(to[1]).SetValue(view, value);
        }
    }
}

namespace UnityWeld.Binding.Adapters
{
    /// <summary>Shows an int as its text.</summary>
    public class IntToStringAdapter : IAdapter
    {
        public object Convert(object valueIn) => ((int)valueIn).ToString();
    }
}

namespace UnityWeld
{
    internal static class NamespaceMarker { }
}
