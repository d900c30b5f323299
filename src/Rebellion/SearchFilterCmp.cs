/*
 * Builds a TargetFilter once in Awake from the four inspector fields, then answers each query by
 * testing a unit against it, with this controller's own unit data as the reference side.
 */
namespace Rebellion
{
    public sealed class SearchFilterCmp : UnitComponent
    {
        [FieldLabel]
        public TargetTeam TargetTeam;
        [FieldLabel]
        public UnitKind2 TargetType;
        //排除的单位类型
        [FieldLabel]
        public UnitKind2 ExcludeType;
        //单位标志
        [FieldLabel]
        public TargetFlag TargetFlag;

        /// <summary>
        /// Built only in Awake, so changing the public fields afterwards does not change the
        /// filter.
        /// </summary>
        private TargetFilter _Filter;

        protected override void Awake()
        {
            base.Awake();

            _Filter = new TargetFilter(TargetTeam, TargetType, TargetFlag, ExcludeType);
        }

        public bool Filter(Unit2 unit)
        {
            return _Filter.IsTargetType(controller.Data, unit);
        }
    }
}
