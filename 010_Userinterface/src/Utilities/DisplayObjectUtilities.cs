/*
 * Finds the RootManager placed directly under a stage and tests ancestry in the display tree; the
 * DisplayObject overload of GetRoot just forwards its Stage.
 */
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;
using Stage = Ixtarex.Engine.UI.Flash.Display.Stage;

namespace UserInterface.Utilities
{
    public static class DisplayObjectUtilities
    {
        public static UserInterface.Managers.RootManager GetRoot(this DisplayObject displayObject)
        {
            if (displayObject == null)
                return null;

            return GetRoot(displayObject.Stage);
        }

        public static UserInterface.Managers.RootManager GetRoot(this Stage stage)
        {
            if (stage == null)
                return null;

            // Only direct stage children are checked; the first RootManager wins, and null comes
            // back when none exists.
            var root = stage.Children.FirstOrDefault(x => x is UserInterface.Managers.RootManager)
                as UserInterface.Managers.RootManager;

            return root;
        }

        /// <summary>
        /// The stage counts as an ancestor of every non-stage object. Otherwise Parent links are
        /// walked up to, but excluding, the stage: for item, panel, stage with target panel, the
        /// first step matches.
        /// </summary>
        public static bool IsDisplayObjectChildOf(DisplayObject displayObject, DisplayObject targetParent)
        {
            if (displayObject == null || targetParent == null || displayObject == displayObject.Stage)
                return false;

            if (targetParent == displayObject.Stage)
                return true;

            for (var parent = displayObject.Parent; parent != displayObject.Stage; parent = parent.Parent)
            {
                if (parent == targetParent)
                    return true;
            }
            return false;
        }

    }
}
