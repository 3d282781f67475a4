/*
 * Builds one research card: a masked car picture with make and model text, a translucent strip
 * behind the names, a task list that is swapped in by the open button and out by a back arrow, a
 * claim button, a completed overlay and checkmark, a row of task checkboxes, a speed-up panel with
 * countdown labels, and a locked panel with a level label and lock icon. The constructor creates
 * every child in a fixed order, and that order sets which children draw above which. OpenTaskList
 * and CloseTaskList swap visibility between the open button with the name strip and the task list
 * with the arrow. DrawBitmap paints an image file into the picture sprite and resizes the shared
 * skewed mask.
 */
using Game;
using Game.Progression;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using System;
using System.Collections;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.ResearchCenter
{
	/// <summary>
	/// Most positions below are derived from AnchorBounds.Height, which comes from the static
	/// height. The constants set the horizontal layout.
	/// </summary>
	internal class ResearchView : Control
	{
        Action<string> _onStartResearch = null;
        Action<string> _onSpeedUpResearch = null;
        Action<string> _onClaimReward = null;
        /// <summary>
        /// OnFind passes task-list find requests to this callback through a null-conditional call,
        /// so while it is null those requests do nothing.
        /// </summary>
        Action<ITask> _onFind = null;

        Sprite _image = null;
        Ixtarex.Engine.UI.Flash.Text.Textfield _carName = null;
        Ixtarex.Engine.UI.Flash.Text.Textfield _carMakeName = null;

        NineSliceSprite _shadow = null;

		ContainerControl _lockedPanel = null;
        Ixtarex.Engine.UI.Flash.Text.Textfield _unlocksAtLevel = null;
        BitmapBase _lockIcon = null;

        /// <summary>
        /// Shared by every instance and read only in the constructor, so it must be set before a
        /// view is built. With the default 0 the card's bounds have zero height and the
        /// bottom-anchored buttons end up above the top edge. Example: height 720 gives a 710-tall
        /// shadow and puts the name strip at Y 440.
        /// </summary>
        public static float height { get; set; } = 0f;

        ContainerControl _checklist = null;
        HorizontalLayout _checklistLayout = null;

        FancyButton _arrowButton = null;

        ResearchTasksView _tasksView = null;
        FancyButton _researchButton = null;
        RectangleSprite _bgName = null;

		ContainerControl _researchingPanel = null;
        Ixtarex.Engine.UI.Flash.Text.Textfield _timeleft = null;
        Ixtarex.Engine.UI.Flash.Text.Textfield _researchEndsIn = null;
        FancyButton _speedUpButton = null;
        TextWithIcon _payAmount = null;
        Ixtarex.Engine.UI.Flash.Text.Textfield _free = null;

        FancyButton _claimButton = null;
        BitmapBase _checkmark = null;
        
        Notification _new = null;

        Game.Components.PlayerProfile.PlayerProgressionComponent _progression = null;

        SkewedMask _imgMask = null;

        BitmapBase _completedAsset = null;

		/// <summary>
		/// Width of the card bounds, shadow, name strip and locked panel. The wider uncompleted
		/// width is used only to centre the buttons and to size the researching panel.
		/// </summary>
		const float _completedWidth = 442f;
        public static float uncompletedWidth { get { return _uncompletedWidth; } }
		const float _uncompletedWidth = 761f;

		/// <summary>
		/// The task list height is the card height minus this and the padding. Example: 720 - 64 -
		/// 200 = 456.
		/// </summary>
		const float _topBarHeight = 64;
		const float _margins = 15f;
		const float _tasksViewPadding = 200f;
		const float _checklistSpacing = 0;

        public static float completedWidth { get { return _completedWidth; } }

        public ResearchView()
		{
			// Set first because the shadow, name strip, task list and bottom-anchored buttons all
			// read AnchorBounds.Height as they are created.
			AnchorBounds = new Rectangle(0, 0, _completedWidth, height);
			MouseEnabled = false;

            _shadow = new NineSliceSprite("Menus/assets/png/" + Assets.specializations.bg_research_shadow, _completedWidth, height - 10f, 0f, 175f, 0f, 175f);
            _shadow.MouseEnabled = false;
			AddChild(_shadow);

			_image = new Sprite();
            _image.MouseEnabled = false;
			AddChild(_image);

            // A 280-tall strip at 30% alpha sits flush with the card's bottom edge, behind the
            // name text. OpenTaskList hides it while the list is shown.
            _bgName = new RectangleSprite(new Rectangle(0, 0, _completedWidth, 280), Color32.Black, Color32.Black, 1, -1, -1);
            _bgName.Alpha = 0.3f;
            _bgName.Y = AnchorBounds.Height - _bgName.Height;
            AddChild(_bgName);

			// Stays hidden until OpenTaskList. Starting research from the list reaches
			// OnStartResearch, which hides the arrow.
			_tasksView = new ResearchTasksView(602, AnchorBounds.Height - _topBarHeight - _tasksViewPadding);
            _tasksView.X = 0;
            _tasksView.Y = 264;
			_tasksView.Visible = false;
			_tasksView.onFind += OnFind;
            _tasksView.onStartResearch += OnStartResearch;
			AddChild(_tasksView);

            // The arrow is rotated 90 degrees and then mirrored by negating ScaleX. Clicking it
            // calls CloseTaskList.
            _arrowButton = MenuUtils.CreateBitmapButton(36, 72, Assets.common.icon_arrow, "", "");
            _arrowButton.RotationZ = 90;
			_arrowButton.Visible = false;

            _arrowButton.ScaleX = -_arrowButton.ScaleX;
            _arrowButton.X = 450f;
            _arrowButton.Y = 150f;

            _arrowButton.onClick += CloseTaskList;
            AddChild(_arrowButton);

			_carMakeName = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            _carMakeName.X = _margins;
            _carMakeName.Width = 412;
			_carMakeName.FontName = "Raleway_SemiBoldItalic";
			_carMakeName.Align = TextFormatAlign.LEFT;
			_carMakeName.VAlign = TextFormatVAlign.BOTTOM;
			_carMakeName.AntiSpillType = AntiSpillType.None;
			_carMakeName.TextColor = 0xFFFFFF;
			_carMakeName.FontSize = 35;
			_carMakeName.Text = "CAR MAKE NAME";
            AddChild(_carMakeName);

            _carName = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            _carName.X = _margins;
            _carName.Width = 412;
			_carName.FontName = "Raleway_SemiBoldItalic";
			_carName.Align = TextFormatAlign.LEFT;
			_carName.VAlign = TextFormatVAlign.BOTTOM;
			_carName.AntiSpillType = AntiSpillType.None;
			_carName.TextColor = 0xFFFFFF;
			_carName.FontSize = 40;
			_carName.Text = "CAR NAME";
            AddChild(_carName);

            _completedAsset = new BitmapBase();
            _completedAsset.Img = Assets.specializations.img_filter_completed;
            _completedAsset.ScaleX = _completedAsset.ScaleY = 1.025f;
            _completedAsset.X = -13f;
            AddChild(_completedAsset);
            _completedAsset.MouseEnabled = _completedAsset.MouseChildren = false;
            _completedAsset.Visible = false;

            _researchButton = MenuUtils.CreateNineSliceButton(375, 85, "Menus/assets/png/" + Assets.common.btn_generique_green, LocStringExtensions.LocString("menu.OPEN_RESEARCH_BUTTON"), 40, 0x3a4a32, TextFormatAlign.CENTER);
            // Centred across the uncompleted width and then shifted left. Example: (761 - 375) / 2
            // - 55 = 138.
            _researchButton.X = (_uncompletedWidth - _researchButton.AnchorBounds.Width) / 2 - 55;
            _researchButton.Y = AnchorBounds.Height - _researchButton.AnchorBounds.Height - _margins - 10f;
            _researchButton.onClick += OpenTaskList;
            AddChild(_researchButton);

            // Added to the research button rather than to the card, so its coordinates are
            // relative to the button. It sits on the button's top-right corner, overhanging by one
            // margin, and hides along with the button.
            _new = new Notification(60, -1);
            _new.X = _researchButton.AnchorBounds.Width - _new.AnchorBounds.Width + _margins;
            _new.Y = -_margins;
            _researchButton.AddChild(_new);

            _claimButton = MenuUtils.CreateNineSliceButton(500, 110, "Menus/assets/png/" + Assets.common.btn_generique_green, LocStringExtensions.LocString("menu.CLAIM_RESEARCH_BUTTON"), 50, 0x3a4a32, TextFormatAlign.CENTER);
			_claimButton.X = (_uncompletedWidth - _claimButton.AnchorBounds.Width) / 2 - 65;
			_claimButton.Y = AnchorBounds.Height - _claimButton.AnchorBounds.Height - 30f;
			_claimButton.onClick += OnClaimButton;
			AddChild(_claimButton);

            _checklist = new ContainerControl();
			// The HorizontalLayout arranges this container's children only when UpdateLayout is
			// called, which UpdateChecklist does after refilling it.
			_checklist.AnchorBounds = new Rectangle(0, 0, 731, _topBarHeight);
			_checklist.X = _margins;
			_checklist.Y = -8f;
			AddChild(_checklist);

            _checklistLayout = new HorizontalLayout();
			_checklistLayout.HSpacing = _checklistSpacing;
			_checklistLayout.HAnchor = HorizontalAnchor.LEFT;
			_checklistLayout.VAnchor = VerticalAnchor.CENTER;
			_checklistLayout.Container = _checklist;

            _checkmark = new BitmapBase(Assets.specializations.icn_completed, false, 50f, 50f);
            // The height is fixed at 140, then ScaleX is copied from ScaleY so the icon keeps its
            // aspect ratio.
            _checkmark.Height = 140f;
            _checkmark.ScaleX = _checkmark.ScaleY;
            _checkmark.X = (_completedWidth - _checkmark.Width) / 2f - 30;
            _checkmark.Y = AnchorBounds.Height - _checkmark.Height - _margins - 142;
            AddChild(_checkmark);

            // Both panels are created after the other children, so they draw above them. The
            // locked panel must exist before the mask assignments below reference it.
            CreateResearchingPanel();
			CreateLockedPanel();

            // One mask, added as a child, is shared by the picture, task list, locked panel, name
            // strip and completed overlay, so they all clip to the same skewed shape.
            _imgMask = new SkewedMask(283f, 720f);
            AddChild(_imgMask);
            _imgMask.MouseChildren = _imgMask.MouseEnabled = false;
			_image.Mask = _imgMask;
			_tasksView.Mask = _imgMask;
			_lockedPanel.Mask = _imgMask;
			_bgName.Mask = _imgMask;
            _completedAsset.Mask = _imgMask;
		}

        private void AlignText()
		{

		}

		private void OnSeeRewards()
		{
			RootManager manager = DisplayObjectUtilities.GetRoot(Stage);
		}

		public void CloseTaskList()
		{
			_researchButton.Visible = true;
			_tasksView.Visible = false;
			_bgName.Visible = true;
			_arrowButton.Visible = false;

			AlignText();
		}

		/// <summary>
		/// The model name is placed so its bottom sits 10 px below the task list's top, and the
		/// make name is stacked directly above it. Example: a TextHeight of 48 gives carName.Y =
		/// 264 - 48 + 10 = 226. Opening the list also clears the new-badge on the research button.
		/// </summary>
		public void OpenTaskList()
		{
			_researchButton.Visible = false;
			_tasksView.Visible = true;
			_bgName.Visible = false;
			_arrowButton.Visible = true;
            _carName.X = 135f;
            _carMakeName.X = 140f;
            _carName.Y = _tasksView.Y - _carName.TextHeight + 10f;
            _carMakeName.Y = _carName.Y - _carMakeName.TextHeight;
            _new.SetValue(false);
		}

		/// <summary>
		/// After each base pass NeedsAdvance is cleared, so the engine has to set it again before
		/// the next advance.
		/// </summary>
		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			NeedsAdvance = false;
		}

		void OnFind(ITask task)
		{
			_onFind?.Invoke(task);
		}

        void OnStartResearch()
        {
            // Once research starts, the arrow is hidden, so the list can no longer be closed with
            // it.
            _arrowButton.Visible = false;
        }

		void OnSpeedUpButton()
		{
		}

		void OnClaimButton()
		{

		}

		private void DrawBitmap(string path)
		{
			// If the file does not load, a placeholder image from the debug assets is used
			// instead.
			BitmapData bitmapData = BitmapData.FromFile(path);
			if (bitmapData == null)
				bitmapData = BitmapData.FromFile("Menus/assets/png/" + Assets.debug.no_image);
			
			_image.Graphics.Clear();
			_image.Graphics.BeginBitmapFill(bitmapData, Matrix.Identity, false);
			// The fill covers the full card bounds, drawn at the identity matrix from the bitmap's
			// top-left corner.
			_image.Graphics.DrawRect(new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height));
			_image.Graphics.EndFill();

            // Example: 442 - 159 = 283, the same width the mask was created with.
            _imgMask.ShapeWidth = AnchorBounds.Width - 159;
            _image.Mask = _imgMask;
		}

		void UpdateChecklist(IEnumerable tasks)
		{
			// Clearing first keeps repeated calls from stacking old boxes. A null sequence leaves
			// the row empty.
			_checklist.RemoveAllChildren();
			if (tasks == null)
				return;
			// Each element is cast to ITask by the foreach, so a sequence holding other types
			// throws InvalidCastException.
			foreach (ITask task in tasks)
			{
				_checklist.AddChild(CreateCheckbox(34f, task));
			}
			_checklistLayout.UpdateLayout();
		}

		ContainerControl CreateCheckbox(float size, ITask task)
		{
			ContainerControl ctrl = new ContainerControl();
            BitmapBase emptyCheckbox = new BitmapBase(Assets.common.bg_checkmark, false, 50, 50);
			ctrl.AddChild(emptyCheckbox);
			// Bounds come from the empty box alone, so the layout spaces entries by box size even
			// when a checkmark overhangs it.
			ctrl.AnchorBounds = new Rectangle(0, 0, emptyCheckbox.Width, emptyCheckbox.Height);

			if (task.IsCompleted)
			{
                BitmapBase checkmark = new BitmapBase(Assets.common.checkmark, false, 50, 50);
                checkmark.ScaleX = checkmark.ScaleY = 0.6f;
				// The mark is scaled to 0.6 and offset up and left, so it pokes out above the box.
				checkmark.X = -5;
				checkmark.Y = -22;
				ctrl.AddChild(checkmark);
			}

			return ctrl;
		}

		private void CreateResearchingPanel()
		{
            _researchingPanel = new ContainerControl();
            _researchingPanel.AnchorBounds = new Rectangle(0, 0, _uncompletedWidth, AnchorBounds.Height);
            AddChild(_researchingPanel);

            _speedUpButton = MenuUtils.CreateSkipButton(360f, 80f, out _payAmount, out _free, 10, 60, 30);
			// Centred across the uncompleted width. Example: (761 - 360) / 2 = 200.5.
			_speedUpButton.X = (_uncompletedWidth - _speedUpButton.AnchorBounds.Width) / 2;
            _speedUpButton.Y = AnchorBounds.Height - _speedUpButton.AnchorBounds.Height - 30f;
            _speedUpButton.onClick += OnSpeedUpButton;
			_researchingPanel.AddChild(_speedUpButton);

			_timeleft = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            _timeleft.X = _margins;
            _timeleft.Height = 50f;
            // The countdown sits 20 px above the speed-up button, and the "ends in" title sits
            // directly above the countdown.
            _timeleft.Y = _speedUpButton.Y - _timeleft.Height - 20f;
			_timeleft.Width = 731;
			_timeleft.FontName = "rajdhani_semibold";
			_timeleft.Align = TextFormatAlign.CENTER;
			_timeleft.VAlign = TextFormatVAlign.BOTTOM;
			_timeleft.AntiSpillType = AntiSpillType.None;
			_timeleft.TextColor = 0xFFFFFF;
			_timeleft.FontSize = 45;
			_researchingPanel.AddChild(_timeleft);

			_researchEndsIn = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            _researchEndsIn.X = _margins;
            _researchEndsIn.Height = 35f;
            _researchEndsIn.Y = _timeleft.Y - _researchEndsIn.Height;
			_researchEndsIn.Width = 731;
			_researchEndsIn.FontName = "rajdhani_semibold";
			_researchEndsIn.Align = TextFormatAlign.CENTER;
			_researchEndsIn.VAlign = TextFormatVAlign.BOTTOM;
			_researchEndsIn.AntiSpillType = AntiSpillType.None;
			_researchEndsIn.TextColor = 0xC9D1D5;
			_researchEndsIn.FontSize = 35;
			_researchEndsIn.Text = LocStringExtensions.LocString("menu.RESEARCH_ENDS_IN_TITLE");
			_researchingPanel.AddChild(_researchEndsIn);
            // The whole panel is shifted left by 15 * 4 + 5 = 65 px.
            _researchingPanel.X = -_margins * 4f - 5f;
		}

		private void CreateLockedPanel()
		{
			_lockedPanel = new ContainerControl();
			_lockedPanel.AnchorBounds = new Rectangle(0, 0, _completedWidth, AnchorBounds.Height);
			AddChild(_lockedPanel);

            BitmapBase panelBg = new BitmapBase(Assets.common.panel_bg, false, 50, 50);

            // The background is stretched to the card's size, tinted black and set to half alpha
            // to darken the card beneath it.
            panelBg.Width = _completedWidth;
			panelBg.Height = AnchorBounds.Height;

            UserInterface.Utilities.Colorize.Tint(panelBg, 0x000000, 100);
			panelBg.Alpha = 0.5f;

			_lockedPanel.AddChild(panelBg);
			panelBg.Mask = _imgMask;

            _unlocksAtLevel = new Ixtarex.Engine.UI.Flash.Text.Textfield();
            _unlocksAtLevel.Height = 60;
            _unlocksAtLevel.Width = 412;
            _unlocksAtLevel.X = _margins;
			_unlocksAtLevel.FontName = "rajdhani_semibold";
			_unlocksAtLevel.Align = TextFormatAlign.LEFT;
			_unlocksAtLevel.VAlign = TextFormatVAlign.CENTER;
			_unlocksAtLevel.AntiSpillType = AntiSpillType.None;
			_unlocksAtLevel.TextColor = 0x4D5053;
			_unlocksAtLevel.FontSize = 35;
			_unlocksAtLevel.Text = "level 99";
			_lockedPanel.AddChild(_unlocksAtLevel);

            _lockIcon = new BitmapBase(Assets.common.icon_lock, false, 50f, 50f);
            _lockIcon.Height = 30;
            // The height is fixed at 30 and the scale copied across to keep the icon's aspect
            // ratio.
            _lockIcon.ScaleX = _lockIcon.ScaleY;

			UserInterface.Utilities.Colorize.Tint(_lockIcon, 0x4D5053, 1f);
			_lockedPanel.AddChild(_lockIcon);


			// Measured from the placeholder "level 99", so the centring reflects that string's
			// width until the layout is computed again.
			float totalWidth = _lockIcon.Width + 10 + _unlocksAtLevel.TextWidth;
			_unlocksAtLevel.Y = AnchorBounds.Height - 180f - _unlocksAtLevel.TextHeight;
			_lockIcon.Y = _unlocksAtLevel.Y + _unlocksAtLevel.TextHeight * 0.5f - _lockIcon.Height * 0.5f;
            // Icon plus gap plus text is centred on a point 35% across the width, then nudged
            // right 20 px. The text follows 10 px after the icon.
            _lockIcon.X = AnchorBounds.Width * 0.35f - totalWidth * 0.5f + 20f;
			_unlocksAtLevel.X = _lockIcon.X + _lockIcon.Width + 10;
		}
	}
}
