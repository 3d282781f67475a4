/*
 * Lays out a full-screen menu window with a title, a main content area and optional left and right
 * panels, and animates it in when it gains focus. Init reads the platform safe-area insets, runs
 * the layout and puts the animated parts in their start state. OnFocusIn then tweens them back
 * into place. The panel settings rerun the layout whenever they change. Destroy cancels any
 * running tween through the shared cancellation token.
 */
namespace UserInterface.Widgets.FullWidthMenu
{
	using System;
	using System.Linq;
	using System.Resources;
	using Easing = Ixtarex.Engine.UI.Animation.Easing;
	using Ixtarex.Aspects;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI.Animation;
	using Ixtarex.Engine.UI.Animation.Easing;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Geom;
	using Ixtarex.Engine.UI.Sprites;
	using PlatformInfo = Ixtarex.Engine.PlatformInfo;

	using UserInterface.Controls;

	/// <summary>
	/// Full-screen window menu with optional lateral panels.
	/// Asset: Menus/UITemplates/menu/generic_menu_window.ui
	/// </summary>
	[UIDesigner]
	[UIAsset("Menus/UITemplates/menu/generic_menu_window.ui")]
	public partial class GenericWindowMenuBase : MenuBase, IFastAccess
	{
		#region Exposed properties in UIDesigner

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl MainContainer { get; set; }

		
		[System.ComponentModel.Category("Sprites")]
		public ContainerControl CenteredContainer { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl Content { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl LeftPanelContent { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl RightPanelContent { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl TitleContainer { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl LeftPanel { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public ContainerControl RightPanel { get; set; }

		[System.ComponentModel.Category("Sprites")]
		public BitmapBase BG { get; set; }
		[System.ComponentModel.Category("Sprites")]

		public TextBase TitleText { get; set; }

		/// <summary>
		/// The four setting setters below each call UpdateSizeAndPositions. That call does nothing
		/// until the required containers are assigned, so settings applied earlier take effect at
		/// the layout run in Init.
		/// </summary>
		private bool _hasLeftPanel;
		[System.ComponentModel.Category("Settings")]
		public bool HasLeftPanel { get { return _hasLeftPanel; } set { _hasLeftPanel = value; UpdateSizeAndPositions(); } }

		private bool _hasRightPanel;
		[System.ComponentModel.Category("Settings")]
		public bool HasRightPanel { get { return _hasRightPanel; } set { _hasRightPanel = value; UpdateSizeAndPositions(); } }

		private float _leftPanelWidth = 100;
		[System.ComponentModel.Category("Settings")]
		public float LeftPanelWidth { get { return _leftPanelWidth; } set { _leftPanelWidth = value; UpdateSizeAndPositions(); } }

		private float _rightPanelWidth = 100;
		[System.ComponentModel.Category("Settings")]
		public float RightPanelWidth { get { return _rightPanelWidth; } set { _rightPanelWidth = value; UpdateSizeAndPositions(); } }

		#endregion

		private TweenCancellationToken _cancellationToken;
		/// <summary>
		/// Holds its default value until Init fills it, so any layout done before Init uses those
		/// values.
		/// </summary>
		private PlatformInfo.SafeAreaInsets _safeAreaInsets;

		protected override void Init()
		{
			base.Init();
			// The insets must be read before UpdateSizeAndPositions, which subtracts them from the
			// content width.
			_safeAreaInsets = PlatformInfo.GetSafeAreaInsets();
			UpdateSizeAndPositions();
			if (BG != null)
				BG.Alpha = 0;
		    // Start state for the entrance animation: the title is shifted left and the main
		    // container right by 10% of their widths, e.g. width 1920 gives -192 and 192. PlayAnim
		    // later moves both back to the menu's AnchorBounds.X.
		    if (TitleContainer != null)
				TitleContainer.X = -TitleContainer.AnchorBounds.Width * 0.1f;
			if(MainContainer!=null)
			MainContainer.X = MainContainer.AnchorBounds.Width * 0.1f;
			if (CenteredContainer != null)
				CenteredContainer.Alpha = 0;
		}

		protected override void OnFocusIn(object sender, EventArgs e)
		{
			base.OnFocusIn(sender, e);
			PlayAnim();
		}

		protected override void OnFocusOut(object sender, EventArgs e)
		{
			base.OnFocusOut(sender, e);
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender, e);
		}

		protected override void Destroy()
		{
			// Stops any entrance tween still running before the base teardown.
			_cancellationToken?.Invoke();
			base.Destroy();
		}

		private void UpdateSizeAndPositions()
		{
			// Layout needs all five of these containers. CenteredContainer and the panel contents
			// are optional and checked separately below.
			if (MainContainer == null || TitleContainer == null || LeftPanel == null || RightPanel == null || Content == null) return;

			AnchorBounds = LocalViewport;
			if(CenteredContainer!=null)
				CenteredContainer.AnchorBounds =
					new Rectangle(0, 0, AnchorBounds.Width, CenteredContainer.AnchorBounds.Height);

            MainContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, MainContainer.AnchorBounds.Height);

			TitleContainer.AnchorBounds =
				new Rectangle(0, 0, AnchorBounds.Width, TitleContainer.AnchorBounds.Height);

			// Example: a 1920-wide viewport with insets 40 and 40 gives Content a width of 1840 at
			// X 40.
			Content.AnchorBounds = new Rectangle(0, 0, MainContainer.AnchorBounds.Width - (_safeAreaInsets.Left + _safeAreaInsets.Right), MainContainer.AnchorBounds.Height);
			Content.X = _safeAreaInsets.Left;

			//lateral panels don't have safe area box - they take up the whole screen

			LeftPanel.Visible = HasLeftPanel;
			RightPanel.Visible = HasRightPanel;
			// Each shown panel takes its width out of Content. With panels of 300 and 200, the
			// 1840 above becomes 1540 and then 1340.
			if (HasLeftPanel)
			{
				LeftPanel.AnchorBounds = new Rectangle(0, 0, LeftPanelWidth, MainContainer.AnchorBounds.Height);
				if (LeftPanelContent != null)
					LeftPanelContent.AnchorBounds = new Rectangle(LeftPanel.AnchorBounds.X, LeftPanel.AnchorBounds.Y, LeftPanel.AnchorBounds.Width - _safeAreaInsets.Left, LeftPanel.AnchorBounds.Height);

				// Replaces the left inset set above: Content now starts right after the panel's
				// edge.
				Content.X = LeftPanel.X + LeftPanel.AnchorBounds.Width;
				Content.AnchorBounds = new Rectangle(0, 0, Content.AnchorBounds.Width - LeftPanel.AnchorBounds.Width, MainContainer.AnchorBounds.Height);

				// Only the first nine-slice sprite found under the panel is stretched to the
				// panel's size.
				var srite = LeftPanel.EnumerateAllChildren<NineSliceSprite>().FirstOrDefault();
				if (srite != null)
				{
					srite.AnchorBounds = LeftPanel.AnchorBounds;
					srite.Size = new Vector2(LeftPanel.AnchorBounds.Width, LeftPanel.AnchorBounds.Height);
				}
			    
            }
			if (HasRightPanel)
			{
				RightPanel.AnchorBounds = new Rectangle(0, 0, RightPanelWidth, MainContainer.AnchorBounds.Height);
				if (RightPanelContent != null)
					RightPanelContent.AnchorBounds = new Rectangle(RightPanel.AnchorBounds.X, RightPanel.AnchorBounds.Y, RightPanel.AnchorBounds.Width - _safeAreaInsets.Right, RightPanel.AnchorBounds.Height);

				Content.AnchorBounds = new Rectangle(0, 0, Content.AnchorBounds.Width - RightPanel.AnchorBounds.Width, MainContainer.AnchorBounds.Height);

				var srite = RightPanel.EnumerateAllChildren<NineSliceSprite>().FirstOrDefault();
				if (srite != null)
				{
					srite.AnchorBounds = RightPanel.AnchorBounds;
					srite.Size = new Vector2(RightPanel.AnchorBounds.Width, RightPanel.AnchorBounds.Height);
					// Shifts the right panel's sprite right by its own width.
					srite.X = srite.Size.X;
				}
			}
			// Runs once all children have their final anchor bounds.
			UpdateLocalBounds();
		}

		public void PlayAnim()
		{
			// The animation is skipped entirely if any of its four targets is missing.
			if (CenteredContainer == null ||MainContainer == null || TitleContainer == null || BG == null)return;
			// Cancels the previous sequence and makes a fresh token, so repeated focus restarts
			// the animation rather than stacking tweens on the same targets.
			_cancellationToken?.Invoke();
			_cancellationToken = new TweenCancellationToken();

			TweenSequence tween = new TweenSequence(cancellationToken: _cancellationToken);
			int duration = 1000;
	
			tween.Add(
				Tween.To(TitleContainer, duration, new TweenProperties(new { X = AnchorBounds.X })
					{
						Ease = Easing.Quartic.EaseOut
					}
				)
			);

			tween.Add(
				Tween.To(MainContainer, duration, new TweenProperties(new { X = AnchorBounds.X })
					{
						Ease = Easing.Quartic.EaseOut
					}
				)
			);

			tween.Add(
				Tween.To(BG, duration, new TweenProperties(new { Alpha = 1f })
					{
						Ease = Easing.Quartic.EaseOut
					}
				)
			);

			tween.Add(
				Tween.To(CenteredContainer, duration, new TweenProperties(new { Alpha = 1f })
					{
						Ease = Easing.Quartic.EaseOut
					}
				)
			);



			tween.Play();
		}
	}
}
