/*
 * Shows one production slot of a building menu: an "available" placeholder while empty, or the
 * produced item's icon, name, countdown and a skip button with its cost while filled. The owner
 * calls SetContent to fill the slot and ResetContent to clear it. Unless init is true, either call
 * plays a one-shot particle effect when the slot switches between empty and filled. While filled,
 * a repeating timer recomputes the countdown from server time and re-reads the skip cost from the
 * production unit on every tick. Removing the slot from the stage stops the timer, unloads the
 * effect and unhooks the popup listener.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.VFX;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Sprites;

using Ixtarex.Util;

using Game.Utils;
using Game.Utils.TokenTables;
using Game.Data;
using Game.Tutorial;
using Game.Components.Gameplay.Utils;
using Game.Components.Gameplay.Buildings.Productions.Generic;

using UserInterface.Popups;
using UserInterface.Bridges;
using UserInterface.Widgets;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;

namespace UserInterface.Menus.Buildings
{
    [FastAccess]
    class MainSlot : Control
    {
        private ContainerControl 	_content = null;
        private BitmapBase 			_icoGlow = null;
        private BitmapBase 			_icon = null;
        private Textfield 			_name = null;
        private Textfield 			_time = null;
        private TextWithIcon	 	_payAmount;
        private Textfield 			_free = null;
        /// <summary>
        /// Starts true, so the first non-init SetContent counts as an empty-to-filled switch and
        /// plays the effect.
        /// </summary>
        private bool 				_isEmpty = true;
        private BitmapBase 			_empty = null;

        private FancyButton 		_skipButton;
        private VFX 				_particleTrail;
        private WorldDisplay 		mc_ModelsHolder;

        /// <summary>
        /// Read by UpdateSkipCost on every tick without a null check, so SetContent assigns it
        /// before the timer can tick.
        /// </summary>
        private ProductionComponent _productionUnit;
        private Timer _timer;
        /// <summary>
        /// Both bounds are server-time instants; their difference is the total production duration
        /// shown by UpdateTime.
        /// </summary>
        private DateTime _endTime;
        private DateTime _startTime;

        /// <summary>
        /// Widens the background on each side and is reused as the time field's height and the
        /// name's starting X.
        /// </summary>
        private const float _hMargins = 80.0f;
        /// <summary>
        /// Width reserved at the right edge for the countdown; SetContent centres the icon in the
        /// width left over.
        /// </summary>
        private const float _timeWidth = 180.0f;

        public MainSlot(float width, float height, MenuInteractions interactions, GameObject selected)
        {
            Name = "MainSlot";

            AnchorBounds = new Rectangle(0, 0, width, height);

            // The background is width + 160 wide and shifted left by 80, so it overhangs the slot
            // by 80 on each side; for width 500 it spans -80 to 580.
            NineSliceSprite _bg = new NineSliceSprite("Menus/assets/png/" + Assets.wheelmenu.bg_bottom_section_side, width + (_hMargins * 2.0f), height, 1, 100, 1, 100)
            {
                X = -_hMargins,
            };
            _bg.MouseChildren = _bg.MouseEnabled = false;
            AddChild(_bg);

            // Everything shown only while filled goes in here, so one Visible flag hides it all;
            // the skip button and the empty marker sit directly on the slot and are toggled on
            // their own.
            _content = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, width, height),
                MouseEnabled = false,
                MouseChildren = false
            };
            AddChild(_content);

            _icoGlow = new BitmapBase()
            {
                Img = Assets.common.radial_gradient,
            };
            _icoGlow.Tint(625120, 1);
            _icoGlow.BlendMode = BlendMode.Add;
            _icoGlow.MouseEnabled = false;
            _content.AddChild(_icoGlow);
            // Stays hidden until SetContent has sized and centred it on the icon.
            _icoGlow.Visible = false;

            _icon = new BitmapBase();
            _icon.MouseEnabled = false;
            _content.AddChild(_icon);

            _time = new Textfield
            {
                Width = 175,
                Height = _hMargins,
                X = width - _timeWidth,
                FontSize = 35,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFF,
                Multiline = false,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.RIGHT,
                VAlign = TextFormatVAlign.CENTER,
            };
            _time.MouseEnabled = false;
            _content.AddChild(_time);

            BitmapBase _timerIco = new BitmapBase(Assets.common.icn_timer, false, 50, 50)
            {
                Width = 35,
            };
            // Copying ScaleX keeps the icon's aspect ratio after its width is forced to 35.
            _timerIco.ScaleY = _timerIco.ScaleX;
            // Places the icon just left of the time text, overlapping it by 10, and centres it
            // within the time field's height of 80.
            _timerIco.X = _time.X - _timerIco.Width + 10;
            _timerIco.Y = (_time.Height - _timerIco.Height) * 0.5f;
            _timerIco.MouseEnabled = false;
            _content.AddChild(_timerIco);

            // Besides the button, this returns the paid-amount and free labels through out
            // parameters; UpdateSkipCost switches between them.
            _skipButton = MenuUtils.CreateSkipButton(220.0f, 95.0f, out _payAmount, out _free, fontSize: 40);
            // Anchors the button to the slot's bottom-right corner, 10 above the bottom edge.
            _skipButton.X = width - _skipButton.AnchorBounds.Width;
            _skipButton.Y = height - _skipButton.AnchorBounds.Height - 10;
            _skipButton.AnimAmplitude = 1.5f;
            _skipButton.onClick += Skip;
            AddChild(_skipButton);

            // The name sits above the slot; SetContent moves its X relative to the icon.
            _name = new Textfield
            {
                X = _hMargins,
                Y = -60,
                Width = width,
                Height = 70,
                FontSize = 35,
                TextColor = 0xB9D8FF,
                FontName = "Raleway_SemiBoldItalic",
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.CENTER,
                Multiline = false,
            };
            _name.MouseEnabled = false;
            _content.AddChild(_name);
            _name.Filters = new Filter[] { new GlowFilter(new Color32(100, 130, 217, 255), 6f, 6f, 2f, false){ BlurX = 20.0f, BlurY = 20.0f, Strength = 2.0f} };

            _empty = new BitmapBase(Assets.wheelmenu.icon_available, false, 50, 50);
            _empty.X = (width - _empty.Width) * 0.5f;
            _empty.Y = (height - _empty.Height) * 0.5f;
            _empty.MouseEnabled = false;
            AddChild(_empty);

            // With no interactions object, registration is skipped and the slot still works.
            interactions?.RegisterControl(MenusTypes._Buildings_Overlay_BG__MainSlot, _bg, selected);
            interactions?.RegisterControl(MenusTypes._Buildings_Overlay_ItemIco__MainSlot, _icon, selected);
            interactions?.RegisterControl(MenusTypes._Buildings_Overlay_SkipButton__MainSlot, _skipButton, selected);

            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// Stops the timer, releases the effect and its holder, and drops the popup listener so
        /// nothing runs after the slot leaves the stage.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
            if (_particleTrail != null)
            {
                this.UnloadVFX(ref _particleTrail);
            }
            _particleTrail = null;
            if (mc_ModelsHolder != null)
            {
                mc_ModelsHolder.Dispose();
            }

            Stage.GetRoot().PopupManager.CurrentPopupClose -= OnPopupClose;
        }

        /// <summary>
        /// Hides the button at once so it cannot be pressed twice, and subscribes before SkipTimer
        /// so a popup raised by that call is caught.
        /// </summary>
        private void Skip()
        {
            _skipButton.Visible = false;
            Stage.GetRoot().PopupManager.CurrentPopupClose += OnPopupClose;
            _productionUnit?.SkipTimer(0);
        }

        private void OnPopupClose(PopupEventArgs e)
        {
            // Only closes carrying InssuficientClosingArgs are handled; any other close leaves the
            // listener attached.
            if (e.data is InssuficientClosingArgs closingInsuf)
            {
                // The handler can run after the slot has left the stage, when Stage is null.
                if(Stage != null)
                    Stage.GetRoot().PopupManager.CurrentPopupClose -= OnPopupClose;
                // The button comes back when the popup was dismissed or the player lacked enough;
                // otherwise it stays hidden.
                if(closingInsuf.wasClosed || (!closingInsuf.hadEnough))
                    _skipButton.Visible = true;
            }
        }

        /// <summary>
        /// The first call creates a holder and loads the effect; later calls rewind the existing
        /// effect to the "start" clip at time 0 instead of loading it again.
        /// </summary>
        private void PlayVfx()
        {
            if(_particleTrail == null)
            {
                mc_ModelsHolder = new WorldDisplay();
                mc_ModelsHolder.Name = "mc_vfxHolder";
                mc_ModelsHolder.MouseChildren = false;
                mc_ModelsHolder.MouseEnabled = false;
                // Index 1 puts the holder just above the background, which was added first, and
                // below the later children.
                AddChildAt(mc_ModelsHolder, 1);

                mc_ModelsHolder.X = 50;
                mc_ModelsHolder.Y = 90;

                _particleTrail = this.LoadVFX(Assets.Particles.UI_menu_wheel_item_production_00, Ixtarex.Engine.UI.VFX.VFXManager.ReleaseMode.Unused);
                // The effect is attached only when it loaded with an animator; the else branch
                // checks for the animator as well.
                if (_particleTrail != null && _particleTrail.AnimatorComponent != null) {
                    _particleTrail.Loop = false;
                    _particleTrail.AnimatorComponent.CurrentClipName = "start";
                    _particleTrail.AnimatorComponent.TimeScale = 1.0f;
                    mc_ModelsHolder.AddChild(_particleTrail);
                }
            }
            else if (_particleTrail.AnimatorComponent != null)
            {
                _particleTrail.Loop = false;
                _particleTrail.AnimatorComponent.CurrentClipName = "start";
                _particleTrail.AnimatorComponent.TimeScale = 1.0f;
                _particleTrail.Time = 0.0f;
            }
        }
        
        /// <summary>
        /// Plays the effect only on a filled-to-empty switch outside init; with init set, _isEmpty
        /// is left as it was.
        /// </summary>
        public void ResetContent(bool init)
        {
            if(!init && !_isEmpty)
            {
                PlayVfx();
            }

            if(!init)
            {
                _isEmpty = true;
            }
            _content.Visible = false;
            _skipButton.Visible = false;
            _empty.Visible = true;
            _icoGlow.Visible = false;

            // The timer is stopped and dropped, so the next SetContent creates a fresh one.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// productionUnit and token are dereferenced directly and must not be null.
        /// </summary>
        public void SetContent(Token token, TimeSpan remainingTime, TimeSpan totalTime, ProductionComponent productionUnit, bool init)
        {
            if (!init && _isEmpty)
            {
                PlayVfx();
            }

            _isEmpty = false;
            _content.Visible = true;
            _empty.Visible = false;
            _skipButton.Visible = true;
            
            _skipButton.interactable = productionUnit.CanSkipWork;

            // Icon height is the smaller of the slot height and the width left of the countdown;
            // for a 400x150 slot, min(150, 400 - 180) gives 150.
            float icoHeight = Math.Min(AnchorBounds.Height, AnchorBounds.Width - _timeWidth);

            _icon.Img = token.ProductionWheelIcon;
            _name.Text = token.Name.ToLocalUpper();

            // REQ tokens get an icon 35 taller, shifted 90 left of centre, with the name 175 to
            // the right of the icon; other tokens are shifted 30 left, with the name 15 to the
            // right.
            if(token.Type == Token.EType.REQ)
            {
                _icon.Height = icoHeight + 35;
                // Matching ScaleX to ScaleY scales the icon uniformly from the height just set.
                _icon.ScaleX = _icon.ScaleY;
                _icon.X = ((AnchorBounds.Width - _timeWidth) - _icon.Width) * 0.5f - 90;
                _icon.Y = (AnchorBounds.Height - _icon.Height) * 0.5f;

                _name.X = _icon.X + 175;
            }
            else
            {
                _icon.Height = icoHeight;
                _icon.ScaleX = _icon.ScaleY;
                _icon.X = ((AnchorBounds.Width - _timeWidth) - _icon.Width) * 0.5f - 30;
                _icon.Y = (AnchorBounds.Height - _icon.Height) * 0.5f;

                _name.X = _icon.X + 15;
            }

            // The glow is 15 taller than the icon area and centred on the icon's midpoint.
            _icoGlow.Height = icoHeight + 15;
            _icoGlow.ScaleX = _icoGlow.ScaleY;
            _icoGlow.X = _icon.X + _icon.Width * 0.5f - _icoGlow.Width * 0.5f;
            _icoGlow.Y = _icon.Y + _icon.Height * 0.5f - _icoGlow.Height * 0.5f;
            _icoGlow.Visible = true;

            // A zero or negative remaining time ends the countdown now; the start is then derived
            // backwards, so 30 s remaining of 120 s total puts the start 90 s in the past.
            if (remainingTime > TimeSpan.Zero)
                _endTime = ServerTime.Now.AddMilliseconds(remainingTime.TotalMilliseconds);
            else
                _endTime = ServerTime.Now;
            _startTime = _endTime.AddMilliseconds(-totalTime.TotalMilliseconds);

            _productionUnit = productionUnit;

            // The timer is reused across refills and only created when none is running.
            if (_timer == null)
            {
                _timer = new Timer(16);
                _timer.Start();
                _timer.Tick += OnTimerRefresh;
            }

            // Updating once here fills the labels before the first timer tick.
            UpdateTime();
            UpdateSkipCost();
        }

        private void OnTimerRefresh(object sender, EventArgs e)
        {
            UpdateTime();
            UpdateSkipCost();
        }

        private void UpdateTime()
        {
            DateTime now = ServerTime.Now;

            TimeSpan remainingTime = TimeSpan.Zero;
            TimeSpan totalTime = (_endTime - _startTime);
            TimeSpan elapsedTime = totalTime;

            // Past the end time, remaining stays zero, so the countdown stops at zero and never
            // goes negative.
            if (now < _endTime)
            {
                remainingTime = _endTime - now;
                elapsedTime = now - _startTime;
            }

            _time.Text = TextUtilities.LocalizedFormatTime(remainingTime);
        }

        /// <summary>
        /// Only the first cost entry counts: a positive amount shows the paid label, zero or less
        /// shows "free", and a missing table or entry hides both.
        /// </summary>
        private void UpdateSkipCost()
        {
            ITokenTable timerSkipCost = _productionUnit.GetTimerSkipCost(0);
            ITokenTableEntry entry = timerSkipCost?.FirstOrDefault();

            // update Free / pay 
            _payAmount.Visible = false;
            _free.Visible = false;

            if (entry != null)
            {
                if (entry.Amount > 0)
                {
                    _payAmount.Visible = true;
                    _payAmount.SetText(entry.Amount.ToString(), 2000);
                }
                else
                {
                    _free.Visible = true;
                }
            }
        }
    }
}
