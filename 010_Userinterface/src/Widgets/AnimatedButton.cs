using UserInterface.Config;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.Asset.Model;
using System;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.StateMgr;
using Console = System.Console;
using Ixtarex.Engine.UI.Flash.Events.Core;
using UserInterface.Utilities;
using Assets = UserInterface.Assets;
using UserInterface.Extentions;

namespace UserInterface.Widgets
{
    /// <summary>
    /// Button base whose animation hooks all do nothing, so subclasses override only the states
    /// they animate.
    /// </summary>
    public class AnimatedButton : Control
    {
        protected virtual void PlayPressAnim()
        {

        }

        protected virtual void PlayReleaseAnim()
        {

        }

        protected virtual void PlayTapAnim()
        {

        }

        protected virtual void PlayOnAnim()
        {

        }

        protected virtual void StopOnAnim()
        {

        }

        protected virtual void KillAllAnim()
        {

        }

        protected virtual void PlayIdleAnim()
        {

        }
    }
}
