/*
 * Spawns short-lived animated text children and plays a pop-up sound with each one. A finished
 * child removes itself through OnAnimationOver. The queue-full variant is throttled by a 2500 ms
 * timer: a call made while a previous one is still inside that window is dropped, not queued.
 */
using Ixtarex.Aspects;
using Ixtarex.Cinematic.Player;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.VSS;
using System;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using Timer = Ixtarex.Engine.UI.Flash.Display.Timer;

namespace UserInterface.Components.Info
{
    public class FloatingText : Sprite
    {
        /// <summary>
        /// One-shot guard timer for SendQueueFullText. Its Tick clears _inProgress and stops the
        /// timer, so it fires once per Restart.
        /// </summary>
        private Timer _timer;
        private bool _inProgress;

        public FloatingText()
        {
            MouseEnabled = MouseChildren = false;
            _timer = new Timer(2500);
            _timer.Tick += _timer_Tick;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            _inProgress = false;
            _timer.Stop();
        }

        /// <summary>
        /// Not throttled, so every call adds a new child and rapid calls stack overlapping texts.
        /// </summary>
        public void SendFloatingText(string text)
        {
            AnimatedFloatingText floatingText = new AnimatedFloatingText();
            AddChild((DisplayObject)floatingText);
            floatingText.Text = text;
            floatingText.AnimationOver += OnAnimationOver;
            floatingText.StartAnim();

            AudioGlobalActorComponent audio = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audio != null)
            {
                audio.StartAction("Play_AE_pop_up_insufficient_ressources");
            }
        }


        /// <summary>
        /// The text is placed 35 below the given position; for example, yPos 100 gives YPosition
        /// 135. While _inProgress is set, the call returns before creating or playing anything.
        /// </summary>
        public void SendQueueFullText(string text, float yPos)
        {
            if (_inProgress)
                return;

            AnimatedFloatingText floatingText = new AnimatedFloatingText();
            AddChild((DisplayObject)floatingText);
            floatingText.Text = text;
            floatingText.TF_Label.TextColor = 15356241;
            floatingText.TF_Label.Filters = TextColors.DarkRedShadow;
            floatingText.TF_Label.FontSize = 104;
            floatingText.YPosition = yPos + 35;
            floatingText.AnimationOver += OnAnimationOver;
            floatingText.StartAnim();

            AudioGlobalActorComponent audio = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audio != null)
            {
                audio.StartAction("Play_AE_pop_up_insufficient_ressources");
            }

            // Restart opens a fresh 2500 ms window, and _inProgress stays true until that window's
            // Tick.
            _timer.Restart();
            _inProgress = true;
        }

        /// <summary>
        /// Without this removal, each finished animation would stay attached as a child.
        /// </summary>
        private void OnAnimationOver(AnimatedFloatingText target)
        {
            RemoveChild((DisplayObject)target);
        }
    }
}
