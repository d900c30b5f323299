/*
 * Keeps a list of dialogs and looks them up by type and, optionally, by object name. Callers add
 * and remove dialogs through Register and Unregister, and Find then searches the list in the order
 * the dialogs were registered.
 */
using System.Collections.Generic;

namespace Rebellion
{
    public class DialogManager : Singleton<DialogManager>
    {
        /// <summary>
        /// Stored in registration order, so Find returns the earliest registered match. Nothing
        /// stops the same dialog from being added twice.
        /// </summary>
        List<GameDialogBase> dialogBases = new List<GameDialogBase>();

        public void Register(GameDialogBase dialog)
        {
            dialogBases.Add(dialog);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so a dialog registered twice stays
        /// listed once.
        /// </summary>
        public void Unregister(GameDialogBase dialog)
        {
            dialogBases.Remove(dialog);
        }

        /// <summary>
        /// Matches subclasses of T too, because it uses an "is" test. With a null or empty name,
        /// the first dialog of type T wins. Otherwise the name must match exactly and
        /// case-sensitively. Returns null when nothing matches.
        /// </summary>
        public T Find<T>(string name = null) where T : GameDialogBase
        {
            if (string.IsNullOrEmpty(name))
            {
                foreach (var kv in dialogBases)
                {
                    if (kv is T)
                        return kv as T;
                }
            }
            else
            {
                foreach (var kv in dialogBases)
                {
                    if (kv is T && string.Equals(name, kv.name, System.StringComparison.Ordinal))
                        return kv as T;
                }
            }

            return null;
        }
    }
}
