/*
 * Classifies GameDlcComponent results as success or failure for callers.
 */
using Game.Components;
using Game.Components.Scene;
using Game.Utils;
using Ixtarex.Dlc;
using Ixtarex.Engine;
using Ixtarex.Util;


namespace Game.Components.Scene
{
    //====================================================================================================================

    public static class DlcExtensions
    {
        /// <summary>
        /// Both Success and Success_NoFiles count, so a run that found no files is not treated as a
        /// failure.
        /// </summary>
        public static bool IsSuccess(this GameDlcComponent.EResult self)
        {
            return self == GameDlcComponent.EResult.Success || self == GameDlcComponent.EResult.Success_NoFiles;
        }

        public static bool IsFailure(this GameDlcComponent.EResult self)
        {
            return !self.IsSuccess();
        }
    }
}
