/*
 * Builds a research-task panel with a tinted gradient backdrop, a container for task rows and a
 * green start button that also shows a timer. The vertical layout manages the rows inside the task
 * container. CreateTask builds one row per task with its message, a current/total amount coloured
 * by completion, and either a checkmark or a find button. The find button raises onFind with that
 * row's task. The start button raises onStartResearch.
 */
using Game;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Widgets;
using Game.Progression;
using Game.Utils;
using UserInterface.Utilities;


namespace UserInterface.Menus.ResearchCenter
{
	internal class ResearchTasksView : Control
	{
		public delegate void OnFind(ITask task);
		public delegate void OnStartResearch();

		/// <summary>
		/// Raised by a row's find button with the task captured for that row; the null-conditional
		/// invoke means nothing happens while no handler is attached.
		/// </summary>
		public OnFind onFind;
		public OnStartResearch onStartResearch;

		/// <summary>
		/// The width of this container is reused for every row and separator, so it must be sized
		/// before CreateTask or CreateSeparator runs.
		/// </summary>
		private ContainerControl _tasksContainer;
		private VerticalLayout _layout;

		FancyButton _startResearchButton;
		/// <summary>
		/// Assigned inside CreateStartButton, so it stays null until the constructor has called
		/// that method.
		/// </summary>
		TextWithIcon _timeToComplete;


		private const float _margins = 10f;
		private const float _itemHeight = 120f;
		#region Constructor: ResearchTasksView()
		public ResearchTasksView(float width, float height)
		{
			AnchorBounds = new Rectangle(0f, 0f, width, height);

			// The gradient is 159 wider and 150 taller than the panel and moved up by 150, so it
			// reaches above the panel's top edge; for a 600 by 800 panel it is 759 by 950,
			// starting at y = -150.
			NineSliceSprite topGradient = new NineSliceSprite("Menus/assets/png/" + Assets.specializations.details_gradient, width + 159f, height + 150, 50f, 0f, 0f, 0f);
			topGradient.Y = -150;
			AddChild(topGradient);
			Colorize.Tint(topGradient, 0x0A223C, 90);

			_tasksContainer = new ContainerControl();
			// Inset by the margin on every side, with a further 140 removed at the bottom to leave
			// room for the start button; 600 by 800 gives 580 by 640.
			_tasksContainer.AnchorBounds = new Rectangle(0f, 0f, width - (2f * _margins), height - (2f * _margins) - 140);
			_tasksContainer.X = _margins;
			_tasksContainer.Y = _margins;
			AddChild(_tasksContainer);

			_layout = new VerticalLayout();
			_layout.VAnchor = VerticalAnchor.Bottom;
			// Negative spacing pulls each stacked row 5 units closer to its neighbour.
			_layout.VSpacing = -5f;
			_layout.Container = _tasksContainer;


			_startResearchButton = CreateStartButton(375, 85);
			// Centred horizontally, then shifted 15 to the right; with width 600 and a 375-wide
			// button, X = 112.5 + 15 = 127.5.
			_startResearchButton.X = (width - _startResearchButton.AnchorBounds.Width) / 2f + 15f;
			_startResearchButton.Y = height - _startResearchButton.AnchorBounds.Height - 25f;
			_startResearchButton.onClick += OnStartResearchButton;
			// The button is created disabled, so it ignores clicks until interactable is set to
			// true.
			_startResearchButton.interactable = false;

			AddChild(_startResearchButton);
		}
		
		private void OnStartResearchButton()
        {
			onStartResearch?.Invoke();
        }

		private ContainerControl CreateTask(ITask task)
        {
			ContainerControl itemContainer = new ContainerControl();
			itemContainer.AnchorBounds = new Rectangle(0f, 0f, _tasksContainer.AnchorBounds.Width, _itemHeight);
			
			ContainerControl separator = CreateSeparator();
			itemContainer.AddChild(separator);

			Textfield taskLabel = new Textfield();
			taskLabel.Height = 50;
			// The label is 100 narrower than the row to leave room for the checkmark or find
			// button on the right.
			taskLabel.Width = itemContainer.AnchorBounds.Width - 100;
			taskLabel.FontName = "rajdhani_semibold";
			taskLabel.Align = TextFormatAlign.Left;
			taskLabel.VAlign = TextFormatVAlign.TOP;
			taskLabel.AntiSpillType = AntiSpillType.None;
			taskLabel.TextColor = 0xFFFFFF;
			taskLabel.FontSize = 40;
			taskLabel.Text = task.Message;
			taskLabel.Y = 25f;
			itemContainer.AddChild(taskLabel);

			TextASlashB amounts = new TextASlashB(itemContainer.AnchorBounds.Width - 100, 50, 20, "rajdhani_semibold", 40, TextFormatAlign.Left, TextFormatVAlign.TOP);
			// Placed from the label's rendered text height, so a wrapped message pushes the
			// amounts down.
			amounts.Y = taskLabel.Y + taskLabel.TextHeight - 5;
			amounts.SetColors(0xB8F1FF, 0xB8F1FF, 0xB8F1FF);

			StyleSheet styleSheet = new StyleSheet();
			TextFormat completed_format = default(TextFormat);
			completed_format.Color = 0xBBFF00;
			styleSheet.SetStyle("completed", completed_format);

			TextFormat not_completed_format = default(TextFormat);
			not_completed_format.Color = 0xFC5775;
			styleSheet.SetStyle("not_completed", not_completed_format);

			amounts.StyleSheet = styleSheet;
            string style = "";
			if (task.IsCompleted)
            {
				style = "completed";
            }
            else
            {
				style = "not_completed";
            }

			// Only the current amount sits inside the span, so only that number takes the green or
			// red style; the opening and closing parentheses are split across the two values.
			amounts.SetValues("(<span class='" + style + "' >" + task.CurrentAmount + "</span>", task.TotalAmount + ")");

			itemContainer.AddChild(amounts);
			if (task.IsCompleted)
			{
				BitmapBase check = new BitmapBase(Assets.common.checkmark);
				check.Height = 80f;
				// Height is set first, then ScaleY is copied to ScaleX so the image keeps its
				// aspect ratio.
				check.ScaleX = check.ScaleY;
				check.X = itemContainer.AnchorBounds.Width - check.Width;
				check.Y = (itemContainer.AnchorBounds.Height - check.Height) / 2f;
				itemContainer.AddChild(check);
            }
            else
            {
				FancyButton findButton = MenuUtils.CreateNineSliceButton(_itemHeight, 100f, "Menus/assets/png/" + Assets.common.btn_generique_blue);
				findButton.X = itemContainer.AnchorBounds.Width - findButton.AnchorBounds.Width - _margins;
				findButton.Y = (itemContainer.AnchorBounds.Height - findButton.AnchorBounds.Height) / 2f;

				// The lambda captures this row's task, so each find button reports its own task.
				findButton.onClick += () =>
				{
					onFind?.Invoke(task);
				};


				BitmapBase iconFind = new BitmapBase();
				iconFind.Img = Assets.common.icon_find;
				iconFind.Height = 60f;
				iconFind.ScaleX = iconFind.ScaleY;
				// Centres the icon on the point (60, 50) inside the button's extra content.
				iconFind.X = 60 - iconFind.Width * 0.5f;
				iconFind.Y = 50 - iconFind.Height * 0.5f;
				Colorize.Tint(iconFind, 0xFFFFFF, 100);
				// Mouse input is turned off on the icon so that clicks reach the button beneath
				// it.
				iconFind.MouseChildren = iconFind.MouseEnabled = false;

				findButton.additionalContent.AddChild(iconFind);
				itemContainer.AddChild(findButton);
			}

			
			return itemContainer;
        }

		private ContainerControl CreateSeparator()
		{
			ContainerControl container = new ContainerControl();

			container.AnchorBounds = new Rectangle(0f, 0f, _tasksContainer.AnchorBounds.Width, _margins);
			// The 4-unit line is drawn at y = margin, which is the bottom edge of its margin-high
			// container.
			NineSliceSprite separator = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, _tasksContainer.AnchorBounds.Width, 4f);
			Colorize.Tint(separator, 0x3E4E56, 100);
			separator.Y = _margins;
			container.AddChild(separator);
			return container;
		}

		private FancyButton CreateStartButton(float width, float height)
        {
			NineSliceSprite background = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_green, width, height, 0, 26, 0, 26);
			// All three states use the same image: "over" is darkened by 20, and "inactive" is
			// darkened by 40 and desaturated.
			NineSliceSprite over = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_green, width, height, 0, 26, 0, 26);
			NineSliceSprite inactive = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_green, width, height, 0, 26, 0, 26);
			Colorize.Tint(inactive, 0x0, 40);
			Colorize.Desaturate(inactive);
			Colorize.Tint(over, 0x0, 20);


			FancyButton button = new FancyButton(background.Width, background.Height, background, over, inactive);
			Textfield label = new Textfield();
			label.Width = width;
			label.Height = height;
			label.FontName = "rajdhani_semibold";
			label.TextColor = 0x2D3141;
			label.Align = TextFormatAlign.Left;
			label.VAlign = TextFormatVAlign.CENTER;
			label.FontSize = 40;
			label.AntiSpillType = AntiSpillType.None;
			label.Text = "menu.START_RESEARCH_BUTTON".LocString();
			label.X = 25;
			button.AddChild(label);

			// The timer spans the full button width with right alignment, so the time sits on the
			// right while the label sits at the left.
			_timeToComplete = new TextWithIcon(width, height, "rajdhani_semibold", 40, Assets.common.icn_timer, 40f, _margins, TextFormatAlign.Right, TextFormatVAlign.CENTER, true);
			_timeToComplete.SetTextColor(0x2D3141);
			_timeToComplete.SetIconColor(0x2D3141);
			_timeToComplete.X = -30f;
			_timeToComplete.Y = 17f;

			button.AddChild(_timeToComplete);

			_timeToComplete.Icon.Y = _margins;


			return button;
        }

		#endregion
	}
}
