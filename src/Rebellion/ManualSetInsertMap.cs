/*
 * A window that lists every MapCellType as a toggle and passes the checked types to MapSystem as
 * the insert test map. Awake runs Init, which clones _proto once per enum value under _panel and
 * labels each clone "displayName-value". SetInsertMap reads the numeric value back from each
 * checked label.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// Builds one toggle per MapCellType, labelled "displayName-value". SetInsertMap reads the value
    /// back from that label.
    /// </summary>
    public class ManualSetInsertMap : WindowBase
    {
        [SerializeField]
        private GameObject _panel;

        [SerializeField]
        private Toggle _proto;

        private void Awake()
        {
            Init();   
        }

        public void Init()
        {
            foreach (MapCellType t in System.Enum.GetValues(typeof( MapCellType)))
            {
                // Each clone is added after the panel's existing children, so calling Init again
                // would add a second set of toggles.
                var go = GameObject.Instantiate(_proto.gameObject);
                go.SetActive(true);
                go.transform.SetParent(_panel.transform, false);
                Toggle toggle = go.GetComponent<Toggle>();
                var text = go.GetComponentInChildren<Text>();
                text.text =  Room.GetKindDisplayName(t) + "-" + (int)t;
            }
        }

        public void SetInsertMap()
        {
            List<MapCellType> types = new List<MapCellType>();
            // Starting at 1 skips the panel's first child, so only the children after it are read.
            for (int i = 1; i < _panel.transform.childCount; i++)
            {
                var t = _panel.transform.GetChild(i);

                if (t.GetComponent<Toggle>().isOn)
                {
                    Text text = t.GetComponentInChildren<Text>();
                    // The last '-' is used so that a display name containing dashes still parses.
                    // For example, "Name-A-12" yields 12.
                    var index = text.text.LastIndexOf('-');
                    int  id;
                    if (index != -1 && int.TryParse(text.text.Substring(index+1), out id))
                    {
                        types.Add((MapCellType) id);
                    }
                }
            }
            // If nothing is checked, MapSystem is not called, but the window still closes.
            if (types.Count > 0)
            {
                MapSystem.Instance2.SetInsertTestMap(types.ToArray());
            }

            CloseWindow();

        }
    }
}
