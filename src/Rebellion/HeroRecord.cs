/*
 * Plain record of a hero's reward type, id, level, name and rank.
 */
namespace Rebellion
{

    public class HeroRecord
    {

        public RewardType Hero;
        public int HeroId;
        public int Level;
        public string HeroName;
        public int Rank;
    }
}
