/*
 * Shows the player's level and XP as a gauge: a level number over an icon, plus a progress bar
 * with a current / max readout over a nine-slice background. refreshData writes a PlayerVO into
 * these parts. Bump adds an XP gain either locally or by resyncing from the profile bridge, then
 * plays a one-shot blast effect over the level. The effect is unloaded when its clip ends or when
 * the client raises its static LoadRequested event, which reaches the gauge through a weak relay
 * so the subscription does not keep it alive.
 */
using System;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Animations;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Bridges.PlayerProfile.VO;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using Game.Online;
using System.ComponentModel;

namespace UserInterface.Menus.HUD.Controls
{
	[UIAsset("Menus/UITemplates/top_bar/exp_bar.ui")]
	public class XpGaugeBtn : Control
	{
		private RootManager _root;
		private NineSliceSprite mc_dark_bg_bubble;
		private BitmapBase mc_ico_fg;
		private Ixtarex.Engine.UI.Flash.Display.Sprite bounds;

		[Category("Sprites")]
		public RectangleSprite mc_prog_bar { get; set; }

		[Category("Sprites")]
		public TextBase txt_level { get; set; }

		[Category("Sprites")]
		public TextBase txt_progress { get; set; }

		[Category("Sprites")]
		public RectangleSprite barBackground { get; set; }

		private WorldDisplay mc_ModelsHolder;
		private VFX _blinkVfx;

		private float _fgScale;

		private PlayerVO _player;
		private float _width;

		private LoadRequestedRelay _loadRelay;

		/// <summary>
		/// Holds the gauge weakly; once the gauge is collected, Target is null and incoming events
		/// do nothing.
		/// </summary>
		private sealed class LoadRequestedRelay
		{
			private readonly WeakRef<XpGaugeBtn> _owner;

			public LoadRequestedRelay(XpGaugeBtn owner)
			{
				_owner = new WeakRef<XpGaugeBtn>(owner);
			}

			public void Handle(object sender, EventArgs args)
			{
				_owner.Target?.OnLoadRequestedEvent(sender, args);
			}
		}

		public XpGaugeBtn()
		{
			// This constructor builds only the effect holder; the gauge parts used by refreshData
			// and Bump must be assigned separately.
			mc_ModelsHolder = new WorldDisplay();
			mc_ModelsHolder.Name = "mc_vfxHolder";
			// Input is disabled so the effect layer does not catch clicks meant for the gauge.
			mc_ModelsHolder.MouseChildren = false;
			mc_ModelsHolder.MouseEnabled = false;
			AddChild(mc_ModelsHolder);
		}

		public XpGaugeBtn(RootManager root,float width=520, float heigth= 75)
		{
			this._root = root;
			this._width = width;
			mc_dark_bg_bubble = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.bg_currency_keys, width, heigth, 0f, 20f, 0f, 25f);
			mc_dark_bg_bubble.Name = "mc_bg";
			AddChild(mc_dark_bg_bubble);

			AddChild(mc_prog_bar);

			mc_ico_fg = new BitmapBase(Assets.Hud.icn_lvl);
			mc_ico_fg.Center();
			AddChild(mc_ico_fg);

			_fgScale = mc_ico_fg.ScaleX;
			
			mc_ModelsHolder = new WorldDisplay();
			mc_ModelsHolder.Name = "mc_vfxHolder";
			mc_ModelsHolder.MouseChildren = false;
			mc_ModelsHolder.MouseEnabled = false;
			AddChild(mc_ModelsHolder);
			
			txt_level = new TextBase();
			txt_level.FontName = "rajdhani_semibold";
			txt_level.Width = 90;
			txt_level.AntiSpillType = AntiSpillType.None;
			txt_level.Align = TextFormatAlign.Center;
			txt_level.VAlign = TextFormatVAlign.Middle;
			txt_level.FontSize = 70;
			txt_level.Text = "1";
			AddChild(txt_level);

			txt_progress = new TextBase();
			txt_progress.FontName = "rajdhani_semibold";
			txt_progress.FontSize = 40;

			txt_progress.Width = mc_dark_bg_bubble.Width;

			txt_progress.Align = TextFormatAlign.Center;
			txt_progress.VAlign = TextFormatVAlign.Middle;				
			AddChild(txt_progress);


			AlignAsset();

            // The subscription is on a static event, so it goes through a relay that holds this
            // gauge weakly and is removed in the finalizer.
            _loadRelay = new LoadRequestedRelay(this);
            GameClientComponent.LoadRequested += _loadRelay.Handle;
		}

        /// <summary>
        /// Runs once the weak relay has let the gauge become unreachable; unhooking here lets the
        /// static event drop the relay too.
        /// </summary>
        ~XpGaugeBtn()
        {
            if (_loadRelay != null)
            {
                GameClientComponent.LoadRequested -= _loadRelay.Handle;
            }
        }

        private void OnLoadRequestedEvent(object sender, EventArgs args)
        {
            // The effect is unloaded only if its game object still exists undisposed, but the
            // reference is cleared either way so Bump never releases a stale instance.
            if (_blinkVfx?.GameObject != null && !_blinkVfx.GameObject.IsDisposed())
            {
                _blinkVfx.AnimatorComponent.EventHandlers -= OnEventVfx;
                this.UnloadVFX(ref _blinkVfx);
            }
            _blinkVfx = null;
        }

        public void refreshData(PlayerVO player)
		{
			_player = player;

			// D2 pads to two digits, so level 7 shows as 07.
			txt_level.Text = player.PlayerLevel.ToString("D2");

			txt_progress.Text = player.CurrentXP.LocNumber() + " / " + player.MaxXP.LocNumber();
						    
			// The fill is the level fraction times the background width less 4, and NaN gives 0.
			// For example, 0.5 on a 404-wide background gives a width of 200.
			mc_prog_bar.Width = float.IsNaN(player.PlayerLevelPercent) ? 0 : player.PlayerLevelPercent * (barBackground.Width - 4f);

			// Width is clamped to at least 8 and height fixed at 46, so a NaN or zero fill ends up
			// 8 wide.
			mc_prog_bar.Size = new Ixtarex.Engine.Vector2(Math.Max(8f, mc_prog_bar.Size.X), 46f);

			UpdateLayout();
		}

		private void AlignAsset()
		{
			mc_ico_fg.X = mc_ico_fg.Width * 0.5f;
			mc_ico_fg.Y = mc_ico_fg.Height * 0.5f;

			// The bubble starts 38 left of the icon's right edge, so the two overlap; the bar is
			// then inset 5 and 10 into the bubble.
			mc_dark_bg_bubble.X = mc_ico_fg.Width - 38;
			mc_dark_bg_bubble.Y = Height - mc_dark_bg_bubble.Height -10;

			mc_prog_bar.X = mc_dark_bg_bubble.X + 5;
			mc_prog_bar.Y = mc_dark_bg_bubble.Y + 10;

			txt_level.X = mc_ico_fg.X - txt_level.Width * 0.5f;
			txt_level.Y = mc_ico_fg.Y - txt_level.TextHeight * 0.5f;
			
			// Centres the progress text over the bubble, which lines up because its width was set
			// to the bubble's.
			txt_progress.X = mc_dark_bg_bubble.X + mc_dark_bg_bubble.Width * 0.5f - txt_progress.Width * 0.5f;
			txt_progress.Y = 35;
		}

		public void Bump(int Amount)
		{
			// A gain that lands while the UI is removed (the game closing) has no root to show it on.
			RootManager root = Stage.GetRoot();
			if (root == null)
			{
				return;
			}
			// _root is null when built by the parameterless constructor, so it is taken from the
			// stage on first use.
			if (_root == null)
			{
				_root = Stage.GetRoot();
			}

			var profileBridge = _root.GetBridge<PlayerProfileBridge>();
			if (profileBridge == null || profileBridge.GetPlayerInfos() == null)
			{
				return;
			}
			// Relies on _player from an earlier refreshData call; held as float so the percentage
			// below is a float division.
			float maxXP = _player.MaxXP;
			// The gain is applied locally only when the level is unchanged and the result does not
			// pass the bridge's XP. For example, 100 + 50 against 200 at level 5 gives 150, and
			// with MaxXP 400 a percent of 0.375. Otherwise the bridge's data replaces the local
			// copy.
			if (profileBridge.GetPlayerInfos().PlayerLevel == _player.PlayerLevel && ((_player.CurrentXP + Amount) <= profileBridge.GetPlayerInfos().CurrentXP))
			{
				_player.CurrentXP += Amount;
				_player.PlayerLevelPercent = _player.CurrentXP / maxXP;
				refreshData(_player);
			}
			else
			{
				refreshData(profileBridge.GetPlayerInfos());
			}
			// A running blast is unhooked, detached and released first, so a quick second gain
			// restarts the effect instead of leaving the old one.
			if (_blinkVfx != null)
			{
				_blinkVfx.AnimatorComponent.EventHandlers -= OnEventVfx;
				_blinkVfx.Parent?.RemoveChild(_blinkVfx);
				Stage.GetRoot().VfxManager.ReleaseInstance(_blinkVfx);
			}

			_blinkVfx = this.LoadVFX("3d/VFX/ui/UI_collect_reachblast_00.tx");
			_blinkVfx.AnimatorComponent.TimeScale = 1.0f;
			_blinkVfx.Time = 0.0f;
			_blinkVfx.X = txt_level.X + 10;
			_blinkVfx.Y = txt_level.Y + 5;
			_blinkVfx.AnimatorComponent.EventHandlers += OnEventVfx;
			// Plays once; OnEventVfx unloads it on its clipEnd event.
			_blinkVfx.Loop = false;
			mc_ModelsHolder.AddChild(_blinkVfx);
			mc_ModelsHolder.Visible = true;
		}

		private void OnEventVfx(object sender, Ixtarex.Engine.AnimatorEventArgs e)
		{
			if (e.Name == "clipEnd" && _blinkVfx != null)
			{
				_blinkVfx.AnimatorComponent.EventHandlers -= OnEventVfx;
				this.UnloadVFX(ref _blinkVfx);
				_blinkVfx = null;
			}
		}
	}
}
