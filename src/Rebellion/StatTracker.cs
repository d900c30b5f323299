/*
 * Keeps one shared running total, reached through a lazily created Instance, and a set of
 * read-only message strings. Callers raise the total with Add, read it through Total and zero it
 * with Reset; the total stays on the shared instance until Reset is called.
 */
namespace Rebellion
{
    public class StatTracker
    {
        public static StatTracker Instance
        {
            get
            {
                // The first read creates the tracker and later reads return that same object; an
                // instance made with new has its own separate total.
                if (_instance == null)
                    _instance = new StatTracker();

                return _instance;
            }
        }
        private static StatTracker _instance;
        
        public int Total => _count;
        private int _count = 0;

        public void Add(int amount)
        {
            // No bound is applied, so negative amounts lower the total.
            _count += amount;
        }
     
        public void Reset()
        {
            _count = 0;
        }
        
        public readonly string UseHeroMessage = "UseHero";
        public readonly string HeroDieMessage = "HeroDie";
        public readonly string SpawnMonstersOrderMessage = "SpawnMonstersOrder";
        public readonly string ClearMonstersMessage = "ClearMonsters";
        public readonly string ConsumeInShopMessage = "ConsumeInShop";
        public readonly string ConsumeInGambleMessage = "ConsumeInGamble";
        public readonly string UpgradeHeroMessage = "UpgradeHero";
        public readonly string PetUpgradeHealthMessage = "PetUpgradeHealth";
        public readonly string PetUpGradeAttackMessage = "PetUpGradeAttack";
        public readonly string MeetBossMessage = "MeetBoss";
        public readonly string DefeatBossMessage = "DefeatBoss";
        public readonly string DefeatByBossMessage = "DefeatByBoss";
        public readonly string DropAbilityMessage = "DropAbility";
        /// <summary>
        /// Same string as DropAbilityMessage, so a comparison with either value matches both.
        /// </summary>
        public readonly string DropAbilityAltMessage = "DropAbility";
        public readonly string DropOrnamentMessage = "DropOrnament";
        public readonly string PickupOrnamentMessage = "PickupOrnament";
        public readonly string DropTarotMessage = "DropTarot";
        public readonly string PickupTarotMessage = "PickupTarot";
    }
}
