/*
 * Bridge ground decoration that shows pillar and barrier modules chosen by pattern. Construction
 * loads the bridge module table through the base class and two pattern tables by fixed name. Each
 * setter picks a pattern entry by its enum value and passes that entry's module indexes to the
 * base Toggle. Toggle shows the referenced modules that the pattern lists and hides the others in
 * that reference set.
 */
using Game.Components.Map;
using Game.Data.Generic.Cells;
using Game.Data.Misc;
using Game.Visuals.GroundDecorations.Generic;
using Ixtarex.Engine;

namespace Game.Visuals.GroundDecorations
{
    // Contains ground decorations bridge models, their prefabs & functionality
    public class Bridge : GroundDecoration
    {
        public const string MODULE_DATA_NAME = "GD_Tpl_Bridge";
        public const string BARRIER_PATTERN_NAME = "GD_Pattern_BridgeBarriers";
        public const string PILLAR_PATTERN_NAME = "GD_Pattern_BridgePillars";

        /// <summary>
        /// Values 0 to 4 index entries of the pillar pattern table.
        /// </summary>
        public enum EPillarPattern
        {
            Nothing = 0,
            Single,
            StartTop,
            StartBottom,
            Middle,
        }

        /// <summary>
        /// The flags are combined into one index into the barrier table, so North | East = 1 | 4
        /// selects entry 5; the four flags span indexes 0 to 15.
        /// </summary>
        [System.Flags]
        public enum EBarrierPattern
        {
            North = 1 << 0,
            South = 1 << 1,
            East = 1 << 2,
            West = 1 << 3,
        }

        private GroundDecorationPatternTable _barrierPatterns;
        private GroundDecorationPatternTable _pillarPatterns;
        
        public Bridge (GroundComponent owner, Vector3 pos) : base (owner, pos, MODULE_DATA_NAME)
        {
            _InitPatternTables();
        }
        
        /// <summary>
        /// Lets derived types supply another module table name while loading the same two pattern
        /// tables.
        /// </summary>
        protected Bridge (GroundComponent owner, Vector3 pos, string dataName = MODULE_DATA_NAME) : base (owner, pos, dataName)
        {
            _InitPatternTables();
        }

        public override void Dispose()
        {
            _barrierPatterns = null;
            _pillarPatterns = null;
            base.Dispose();
        }
        
        private void _InitPatternTables()
        {
            _barrierPatterns = Game.Data.Misc.GroundDecorations.GetPatternsTable(BARRIER_PATTERN_NAME);
            _pillarPatterns = Game.Data.Misc.GroundDecorations.GetPatternsTable(PILLAR_PATTERN_NAME);

        }
        
        
        public void SetPillarPatterns(EPillarPattern southSide, EPillarPattern eastSide)
        {
            // The south side uses the A lists and the east side the B lists, so each side only
            // switches modules in its own reference set.
            GroundDecorationPattern southSidePattern = _pillarPatterns.SafeGet((int)southSide);
            GroundDecorationPattern eastSidePattern = _pillarPatterns.SafeGet((int)eastSide);
            
            Toggle(_pillarPatterns.RefsA, southSidePattern.ModulesA);
            Toggle(_pillarPatterns.RefsB, eastSidePattern.ModulesB);
        }

        public void SetBarrierPattern(EBarrierPattern pattern)
        {
            int index = (int)pattern;
            GroundDecorationPattern patternData = _barrierPatterns.SafeGet(index);
            Toggle(_barrierPatterns.RefsA, patternData.ModulesA);
        }
    }
}
