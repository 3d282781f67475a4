/*
 * A Control that provides empty virtual hooks for press, release, tap, idle and on-state
 * animations, plus one to stop all animations. Each hook does nothing here, so a subclass gets
 * animation only by overriding the hooks it needs.
 */
using UserInterface.Config;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using Ixtarex.Engine.UI.Flash.Events;
using Console = System.Console;
using UserInterface.Utilities;
using Assets = UserInterface.Assets;

namespace UserInterface.Widgets
{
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

        /// <summary>
        /// Counterpart to PlayOnAnim. It is empty as well, so an override of one hook does not
        /// implement the other.
        /// </summary>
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
