// Stand-in for ReuseScroller (a scroll list that reuses cell views): nothing scrolls or is drawn, so every item gets its own cell made from cellPrefab.
using System.Collections.Generic;
using UnityEngine;

namespace ReuseScroller
{
    /// <summary>A view of one list item; the controller hands it the item to show.</summary>
    public abstract class BaseCell<T> : MonoBehaviour
    {
        public abstract void UpdateContent(T itemData);
    }

    /// <summary>Shows a list of items, one cell each, under content (its own transform when unset).</summary>
    public class BaseController<T> : MonoBehaviour
    {
        public BaseCell<T> cellPrefab;
        public Transform content;

        private readonly List<BaseCell<T>> cells = new List<BaseCell<T>>();
        private List<T> itemData = new List<T>();

        /// <summary>The items shown; setting it rebuilds the cells.</summary>
        public List<T> ItemData
        {
            get { return itemData; }
            set
            {
                itemData = value ?? new List<T>();
                Refresh();
            }
        }

        protected virtual void Start()
        {
        }

        /// <summary>Called once for each new cell, before it is first filled.</summary>
        protected virtual void OnCellCreated(BaseCell<T> cell)
        {
        }

        /// <summary>Called once for each new cell, after OnCellCreated.</summary>
        protected virtual void InitCell(BaseCell<T> cell)
        {
        }

        public BaseCell<T> FirstCell()
        {
            return itemData.Count > 0 && cells.Count > 0 ? cells[0] : null;
        }

        private void Refresh()
        {
            if (cellPrefab == null)
                return;
            Transform parent = content != null ? content : transform;
            while (cells.Count < itemData.Count)
            {
                BaseCell<T> cell = Instantiate(cellPrefab, parent);
                cell.gameObject.SetActive(true);
                cells.Add(cell);
                OnCellCreated(cell);
                InitCell(cell);
            }
            for (int i = 0; i < cells.Count; i++)
            {
                bool used = i < itemData.Count;
                cells[i].gameObject.SetActive(used);
                if (used)
                    cells[i].UpdateContent(itemData[i]);
            }
        }
    }
}
