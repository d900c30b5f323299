/*
 * Holds one daily challenge entry as public fields that Unity can serialize because of the
 * attribute; nothing here checks or converts the string values.
 */
namespace Rebellion
{
    [System.Serializable]
    public class DailyChallengeElementStruct      // 避免和其他类同名
    {
        public                   int    Id;          //ID
        public                   string Name;        //挑战名
        public                   string Type;        //挑战类型
        public string Ability;     //挑战能力
        public string Func;        //挑战逻辑
        public string ActMoment;   //激活时机
        public string Des;         //挑战描述
        public string Texture;     //图标属性
        
    }
}
