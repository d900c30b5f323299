/*
 * Holds the Selection members that register with it, without duplicates, and on notification calls
 * UnSelect on every member other than the notifying one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public class SelectionGroup : MonoBehaviour
    {
        private List<Selection> selections = new List<Selection>();

        /// <summary>
        /// Throws ArgumentException for a null or unregistered subject, so NoitifySelected acts
        /// only for current members.
        /// </summary>
        private void ValidateSelection(Selection subject)
        {
            if (subject == null || !selections.Contains(subject))
            {
                throw new ArgumentException(string.Format("Selection {0} is not part of ToggleGroup {1}", subject, this));
            }
        }

        public void UnregisterSelection(Selection selection)
        {
            selections.Remove(selection);
        }

        public void RegisterSelection(Selection selection)
        {
            // The Contains check keeps a member from being listed twice if it registers again
            // while already a member.
            if (!selections.Contains(selection))
                selections.Add(selection);
        }

        public void NoitifySelected(Selection selection)
        {
            ValidateSelection(selection);
            // Unselected all others
            for (int i = 0; i < selections.Count; ++i)
            {
                if (selections[i] != selection)
                {
                    selections[i].UnSelect();
                }
            }
        }
    }
}
