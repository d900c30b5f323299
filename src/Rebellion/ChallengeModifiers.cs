/*
 * Holds the daily-challenge elements in play and the mode flags those elements toggle. The list is
 * filled either from a saved id list by SetChallengesByIds or by a random roll that honours repel
 * rules, and GetChallengeIds reads it back as ids. ActivateChallenges calls Start on each element
 * and DeactivateChallenges calls Release. Both fill methods clear the list without calling
 * Release, so elements still active at that point are dropped without being released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class ChallengeModifiers
    {
        public void SetChallengesByIds(int[] indexs_){
            UsingElements.Clear();
            for(int i = 0; i < indexs_.Length; ++i){
                
                DailyChallengeElement element = DailyChallengeElementFactory.Create(indexs_[i]);
                
                UsingElements.Add(element);
            }
        }

        public void RollChallenges(System.Random rd){
            UsingElements.Clear();
            // The upper bound of Next is exclusive, so two or three elements are wanted; fewer are
            // taken if the pool empties first.
            int eleNum = rd.Next(2,4);
            //所有可用元素
            List<DailyChallengeElementStruct> availableStruct = new List<DailyChallengeElementStruct>(ConfigManager.Instance.GetAllDailyChallengeElements());
            while(UsingElements.Count < eleNum && availableStruct.Count > 0){
                
                int valueIndex = rd.Next(0, availableStruct.Count);
                DailyChallengeElementStruct value = availableStruct[valueIndex];
                DailyChallengeElement element = DailyChallengeElementFactory.Create(value);
                UsingElements.Add(element);
                
                //排斥的id
                List<int> repels = ConfigManager.Instance.GetDailyChallengeElementRepels(value.Id);
                //从可用列表删除该元素
                availableStruct.RemoveAt(valueIndex);
                
                // Removes every pool entry whose id the picked element repels, so the two never
                // appear together; e.g. if id 5 repels 7, all id-7 entries leave the pool after 5
                // is picked.
                for(int j = 0; j < repels.Count; ++j){
                    availableStruct.RemoveAll((DailyChallengeElementStruct item) => {
                        return item.Id == repels[j];
                    });
                }
            } 
        }

        public List<int> GetChallengeIds(){
            List<int> indexs_ = new List<int>();
            for(int i = 0; i < UsingElements.Count; ++i){
                indexs_.Add(UsingElements[i].Id);
            }
            return indexs_;
        }

        public void ActivateChallenges(){
            for(int i = 0; i < UsingElements.Count; ++i){
                UsingElements[i].Start();
            }
        }
        public void DeactivateChallenges(){
            for(int i = 0; i < UsingElements.Count; ++i){
                UsingElements[i].Release();
            }
        }

        /// <summary>
        /// WolfMode through DarkTarot are set and cleared by the callbacks in
        /// DailyChallengeElementFuncStock.
        /// </summary>
        public bool WolfMode;
        public bool EliteMode;
        public bool MoreMonsters;
        public bool BigMap;
        public bool DarkTarot;
        public bool ExtraFlag;
        private List<DailyChallengeElement> UsingElements = new List<DailyChallengeElement>();
    }
}
