/*
 * Builds DailyChallengeElement objects from config entries, turning an entry's text fields into
 * the element's flag enums and factory delegate. Create by id looks the entry up through
 * ConfigManager and hands it to the struct overload. That overload parses Type and ActMoment as
 * '|'-separated name lists and resolves Func by reflection. Empty fields leave the defaults: no
 * target types, no moments and no factory.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace Rebellion
{
    public static class DailyChallengeElementFactory
    {
		public static DailyChallengeElement Create(int id)
		{
			return Create(ConfigManager.Instance.GetDailyChallengeElement(id));
		}
		
        /// <summary>
        /// Id, Name and Ability pass straight to the constructor; only Type, Func and ActMoment are
        /// converted.
        /// </summary>
        public static DailyChallengeElement Create(DailyChallengeElementStruct strcture)
        {
            DailyChallengeElement.TargetTypes type = DailyChallengeElement.TargetTypes.None;
            DailyChallengeElement.ActionFactory2 func = null;
            DailyChallengeElement.ChallengeMoments actMoment = DailyChallengeElement.ChallengeMoments.None;

            if (!string.IsNullOrEmpty(strcture.Type))
            {
            	type = GetTypeFormStr(strcture.Type);
            }

            // Func names a public method of DailyChallengeElementFuncStock, found by exact name.
            // CreateDelegate binds it to ActionFactory2 only if it is static, takes no parameters
            // and returns an ActionCallback; otherwise it throws. A name that matches no public
            // method leaves methodInfo null, and CreateDelegate then throws an
            // ArgumentNullException.
            if (!string.IsNullOrEmpty(strcture.Func))
            {
                //根据方法名，获取反射到的方法
                var methodInfo = typeof(DailyChallengeElementFuncStock).GetMethod(strcture.Func);

                //根据反射方法构造的委托
                var temp = Delegate.CreateDelegate(typeof(DailyChallengeElement.ActionFactory2), methodInfo); ;

                if (temp != null)
                {
                    func = temp as DailyChallengeElement.ActionFactory2;
                }
            }

            if (!string.IsNullOrEmpty(strcture.ActMoment))
            {
                 actMoment = GetActMomentFormStr(strcture.ActMoment);
            }

            return new DailyChallengeElement(strcture.Id, strcture.Name, type, strcture.Ability, actMoment, func);
        }

        static DailyChallengeElement.TargetTypes GetTypeFormStr(string typeStr)
        {

            DailyChallengeElement.TargetTypes types = DailyChallengeElement.TargetTypes.None;

            // Tokens are matched exactly and case-sensitively, with no trimming, and unknown ones
            // are skipped. For example, "Hero|Boss" gives 2|8 = 10, while "Hero | Boss" splits
            // into "Hero " and " Boss", which match nothing and give None.
            string[] array = typeStr.Split('|');

            foreach (string val in array)
            {
                switch (val)
                {
                    case "Monster":
                        types |= DailyChallengeElement.TargetTypes.Monster;
                        break;
                    case "Hero":
                        types |= DailyChallengeElement.TargetTypes.Hero;
                        break;
                    case "Pet":
                        types |= DailyChallengeElement.TargetTypes.Pet;
                        break;
                    case "Boss":
                        types |= DailyChallengeElement.TargetTypes.Boss;
                        break;
                    default:
                        break;
                }
            }

            return types;
        }

        static DailyChallengeElement.ChallengeMoments GetActMomentFormStr(string typeStr)
        {
            DailyChallengeElement.ChallengeMoments moments = DailyChallengeElement.ChallengeMoments.None;

            // Same matching rules as GetTypeFormStr; "OnEnterMap|OnBossDie" gives 2|16 = 18, and a
            // repeated name sets its bit only once.
            string[] array = typeStr.Split('|');

            foreach (string val in array)
            {
                switch (val)
                {
                    case "OnEnterMap":
                        moments |= DailyChallengeElement.ChallengeMoments.OnEnterMap;
                        break;
                    case "OnEnterChapter":
                        moments |= DailyChallengeElement.ChallengeMoments.OnEnterChapter;
                        break;
                    case "OnCreateChapter":
                        moments |= DailyChallengeElement.ChallengeMoments.OnCreateChapter;
                        break;
                    case "OnBossDie":
                        moments |= DailyChallengeElement.ChallengeMoments.OnBossDie;
                        break;
                    case "OnStartDailyChallenge":
                        moments |= DailyChallengeElement.ChallengeMoments.OnStartDailyChallenge;
                        break;
                    case "OnFinishDailyChallenge":
                        moments |= DailyChallengeElement.ChallengeMoments.OnFinishDailyChallenge;
                        break;
                    case "OnFinishChapter":
                        moments |= DailyChallengeElement.ChallengeMoments.OnFinishChapter;
                        break;
                    case "OnFinishMap":
                        moments |= DailyChallengeElement.ChallengeMoments.OnFinishMap;
                        break;
                    case "OnCreateDailyChallenge":
                        moments |= DailyChallengeElement.ChallengeMoments.OnCreateDailyChallenge;
                        break;
                    default:
                        break;
                }
            }

            return moments;
        }
    }
}
