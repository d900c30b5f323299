// Stand-in for LoopScrollRect (a scroll view that recycles its cells): nothing scrolls or is drawn, so every index gets its own cell made from cellPrefab.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class LoopScrollRect : MonoBehaviour
    {
        /// <summary>The cell view copied for each index.</summary>
        public GameObject cellPrefab;
        public RectTransform content;
        public int totalCount;

        private readonly List<RectTransform> cells = new List<RectTransform>();
        private int firstIndex;

        /// <summary>Raised for each cell after it has been told its index.</summary>
        public event Action<RectTransform> OnInstantiateCell;

        /// <summary>
        /// Fills cells for the indices offset..totalCount-1: each cell gets the message
        /// ScrollCellIndex(index), and cells left over are hidden.
        /// </summary>
        public void RefillCells(int offset = 0)
        {
            if (cellPrefab == null)
                return;
            Transform parent = content != null ? content : transform;
            int needed = Math.Max(0, totalCount - offset);
            while (cells.Count < needed)
            {
                GameObject go = Instantiate(cellPrefab, parent);
                cells.Add(go.transform as RectTransform);
            }
            for (int i = 0; i < cells.Count; i++)
            {
                bool used = i < needed;
                cells[i].gameObject.SetActive(used);
                if (!used)
                    continue;
                cells[i].gameObject.SendMessage("ScrollCellIndex", offset + i, SendMessageOptions.DontRequireReceiver);
                if (OnInstantiateCell != null)
                    OnInstantiateCell(cells[i]);
            }
            firstIndex = offset;
        }

        /// <summary>The cell showing the given index, or null when none does.</summary>
        public RectTransform GetCellByIndex(int index)
        {
            int i = index - firstIndex;
            return i >= 0 && i < cells.Count && i < totalCount - firstIndex ? cells[i] : null;
        }
    }
}
