/*
 * A debug window that spawns a chosen creep next to the current hero. Awake fills a dropdown from
 * every configured creep. OnFind narrows that list by text, and SpawnCreep spawns the creep whose
 * id sits at the dropdown's selected index. mIdList and mOptionData are built together, so index i
 * of one matches index i of the other.
 */
using System.Collections.Generic;
using Rebellion;
using UnityEngine.UI;
using UnityEngine;

namespace Rebellion
{
    public class ManualSpawnCreep : WindowBase
    {
        [SerializeField]
        private DropdownG _creep;
        [SerializeField]
        private InputField _input;

        private List<int> mIdList;
        private List<Dropdown.OptionData> mOptionData;

        void Awake()
        {
            var allCreeps = ConfigManager.Instance.GetCreeps();
            if (allCreeps != null && allCreeps.Count > 0)
            {
                BuildListData(allCreeps);
                SetListData();
            }
        }

        /// <summary>
        /// Clears both lists if they already exist and appends one entry per creep. Each label is
        /// the translated name, a space and the id, so a search can match on either.
        /// </summary>
        void BuildListData(List<CreepData> allCreeps)
        {
            if (mIdList == null)
            {
                mIdList = new List<int>();
            }
            else
            {
                mIdList.Clear();
            }

            if (mOptionData == null)
            {
                mOptionData = new List<Dropdown.OptionData>();
            }
            else
            {
                mOptionData.Clear();
            }

            foreach (var creep in allCreeps)
            {
                mIdList.Add(creep.Id);
                mOptionData.Add(new Dropdown.OptionData(LocalizationManager.Translate(creep.Name) + " " + creep.Id));
            }
        }

        void SetListData()
        {
            // The dropdown is hidden while its options are replaced, then shown again through
            // Invoke after half a second.
            _creep.Hide();
            _creep.ClearOptions();
            _creep.AddOptions(mOptionData);
            _creep.RefreshShownValue();
            Invoke("RefreshList", 0.5f);
        }

        void RefreshList()
        {
            _creep.Show();
        }

        public void SpawnCreep()
        {
            // The selected dropdown index is used directly as an index into mIdList, which holds
            // the ids from the last BuildListData.
            int CreepId = mIdList[_creep.value];
            var curHero = GameController.Instance.HeroEntity;
            UnitSpawnMgr.Instance.SpawnCreep(
                CreepId, 
                curHero.GetController().transform.position, 
                0, 
                UnitKind.Creep, 
                false
            );
        }

        public void OnFind()
        {
            // An empty or blank query restores the full creep list.
            if (string.IsNullOrEmpty(_input.text) || string.IsNullOrWhiteSpace(_input.text))
            {
                var creeps = ConfigManager.Instance.GetCreeps();
                if (creeps != null && creeps.Count > 0)
                {
                    BuildListData(creeps);
                    SetListData();
                }

                return;
            }

            var data = new List<CreepData>();
            //short search
            for (int i = 0; i < mOptionData.Count; i++)
            {
                if (mOptionData[i].text.Contains(_input.text))
                {
                    CreepData c = ConfigManager.Instance.GetCreepData(mIdList[i]);
                    data.Add(c);
                }
            }
            if (data.Count > 0)
            {
                BuildListData(data);
                SetListData();
                return;
            }

            //full search
            data.AddRange(ConfigManager.Instance.GetCreeps());
            if (data != null && data.Count > 0)
            {
                BuildListData(data);
                data.Clear();
                for (int i = 0; i < mOptionData.Count; i++)
                {
                    if (mOptionData[i].text.Contains(_input.text))
                    {
                        CreepData c = ConfigManager.Instance.GetCreepData(mIdList[i]);
                        data.Add(c);
                    }
                }

                if (data.Count > 0)
                {
                    BuildListData(data);
                    SetListData();
                }
                else
                {
                    // When nothing matches at all, the full list rebuilt above is the one shown.
                    SetListData();
                }
            }
        }
    }
}
