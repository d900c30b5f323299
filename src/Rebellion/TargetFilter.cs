/*
 * Describes which units an automatic targeting pass may pick, using a team rule, kind flags to
 * require, kind flags to exclude and attack-style flags. Each IsTargetType overload applies the
 * four checks in order on the candidate and returns false at the first one that fails. The static
 * presets cover common enemy selections.
 */
namespace Rebellion
{
    /** Utility structures
     */


    // Condition filter for auto targeting
    // e.g. new TargetFilter(TargetTeam.Enemy, UnitKind2.Hero);
    public struct TargetFilter
    {
        private TargetTeam MainType;
        private UnitKind2 SubType;
        private UnitKind2 ExcludeSubType;
        private TargetFlag SideType;

        public TargetFilter(TargetTeam mMainType = TargetTeam.None
            , UnitKind2 mSubType = UnitKind2.None
            , TargetFlag mSideType = TargetFlag.None
            , UnitKind2 mExcludeSubType = UnitKind2.None)
        {
            MainType = mMainType;
            SubType = mSubType;
            SideType = mSideType;
            ExcludeSubType = mExcludeSubType;
        }
        /// <summary>
        /// Returns false when either unit is null; the team comes from iEntity.Team.
        /// </summary>
        public bool IsTargetType(Unit2 iEntity, Unit2 oEntity)
        {
            if (iEntity == null || oEntity == null) return false;
            if (!oEntity.IsTargetAllowed(iEntity.Team, this.MainType)) return false;
            if (!oEntity.IsAnyKindOf(this.SubType)) return false;
            if (oEntity.IsNotKindOf(this.ExcludeSubType)) return false;
            if (!oEntity.HasAnyAttackStyle(this.SideType)) return false;
            return true;
        }
        /// <summary>
        /// Takes the team directly and does not check oEntity for null.
        /// </summary>
        public bool IsTargetType(UnitKind team, Unit2 oEntity)
        {
            if (!oEntity.IsTargetAllowed(team, this.MainType)) return false;
            if (!oEntity.IsAnyKindOf(this.SubType)) return false;
            if (oEntity.IsNotKindOf(this.ExcludeSubType)) return false;
            if (!oEntity.HasAnyAttackStyle(this.SideType)) return false;
            return true;
        }
        /// <summary>
        /// A SubType of 0 matches any group. Otherwise any shared flag matches, so EnemyUnits (Hero
        /// | Creep | Pet) accepts a Creep.
        /// </summary>
        public bool MatchesGroup(UnitKind2 oEntitySubType)
        {
            if (SubType == 0) return true;
            return (SubType & oEntitySubType) != 0;
        }
        // 主types
        public static TargetFilter AllEnemies = new TargetFilter(TargetTeam.Enemy);
        public static TargetFilter EnemyCreeps = new TargetFilter(TargetTeam.Enemy, UnitKind2.Creep);
        public static TargetFilter EnemyHeroes = new TargetFilter(TargetTeam.Enemy, UnitKind2.Hero);
        public static TargetFilter EnemyUnits = new TargetFilter(TargetTeam.Enemy, UnitKind2.Hero | UnitKind2.Creep | UnitKind2.Pet);
    }
}
