/*
 * A calendar tile for one special event, or a "coming soon" placeholder when it is given no event.
 * SetContent must run before Advance, because UpdateTime reads Data. On its first call SetContent
 * runs Init, which creates the hidden info box. SetContent then fills the logo and background from
 * the sponsor row matching the event, and shows either the running-event or the upcoming-event
 * container. Each Advance counts down to the start, hands the end-date countdown to the timer
 * control, and greys the play button once the event has ended. AnimatedWidth resizes the bounds
 * and the mask that clips the info box, and realigns the arrow.
 */
namespace UserInterface.Menus.SpecialEvents
{
	using System.Linq;
	using Game.Data.MiniGameEvents;
	using Game.Data.MiniGameEvents.Common;
	using Game.Data.MiniGameEvents.Extensions;
	using Game.Data.SemEvents;
	using Game.Utils;
	using Game.Utils.Extensions;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Geom;
	using Ixtarex.Engine.UI.Flash.Text;
	using Ixtarex.Engine.UI.Layout;
	using Ixtarex.Engine.UI.Sprites;
	using UserInterface.Controls;
	using UserInterface.Menus.EventMenu;
	using UserInterface.Utilities;
	using TimeSpan = System.TimeSpan;
	using Timer = UserInterface.Menus.EventMenu.Timer;

	[UIAsset("Menus/UITemplates/tle/calendar_tle_box.ui"),UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\SpecialEvents\\CalendarItem.cs", "", 54)]
	public class CalendarItem : ContainerControl
	{
		public static float ClosedWidth = 730;
		public static float OpenedWidth = 1700;

		public IEvent Data { get; private set; }

		/// <summary>
		/// True only after SetContent(null); any non-null event resets it to false.
		/// </summary>
		public bool IsComingSoon = false;

		private ImageSprite background;
		private ImageSprite img;
		private RectangleSprite ImageMask;
		private ContainerControl bg_arrow;
		private ContainerControl current_event_container;
		private ContainerControl upcoming_event_container;
		private ContainerControl coming_soon_container;
		private ImageSprite event_logo;

		/// <summary>
		/// Looked up by name on every access; the as cast yields null when the child found has
		/// another type.
		/// </summary>
		public NineSliceSprite play_btn => current_event_container.GetChildByName("play_btn") as NineSliceSprite;

		public Timer current_event_timer => current_event_container.GetChildByName("Timer") as Timer;

		public NineSliceSprite outline => current_event_container.GetChildByName("outline") as NineSliceSprite;

		public TextBase starts_in_label => upcoming_event_container.GetChildByName("starts_in_label") as TextBase;

		public TextBase starts_in_timer => upcoming_event_container.GetChildByName("starts_in_timer") as TextBase;

		public TextBase coming_soon_text => coming_soon_container.GetChildByName("coming_soon_text") as TextBase;

		private TextBase _playLabel => play_btn.GetChildByName("play") as TextBase;

		private ImageSprite _arrow => bg_arrow.GetChildByName("arrow") as ImageSprite;

		private bool _expanded;

		/// <summary>
		/// The arrow is mirrored by flipping the sign of ScaleX, with X moved by 10 to match.
		/// Collapsing hides the info box, but expanding does not show it; ShowInfo does that.
		/// </summary>
		public bool Expanded
		{
			get => _expanded;
			set
			{
				_expanded = value;
				if (_expanded)
				{
					_arrow.ScaleX = 0.5f;
					_arrow.X = 20;
				}
				else
				{
					_info.Visible = false;
					_arrow.ScaleX = -0.5f;
					_arrow.X = 30;
				}
			}
		}

		private float _animatedWidth;

		public float AnimatedWidth
		{
			get => _animatedWidth;
			set
			{
				_animatedWidth = value;
				AnchorBounds = new Rectangle(0, 0, value, AnchorBounds.Height);
				// A width of 0 gives a 1-pixel mask; any other value passes through unchanged.
				ImageMask.Width = value == 0 ? 1 : value;
				ImageMask.Height = AnchorBounds.Height;
				AlignArrowButton();
			}
		}

		private CalendarInfoBoxContainer _info;

		private NineSliceSprite _multiplyOverlay;

		private bool _initialized = false;

		public CalendarItem()
		{
			// Starts 730 wide, the same as the initial ClosedWidth, and 752 tall.
			AnchorBounds = new Rectangle(0, 0, 730, 752);
		}

		/// <summary>
		/// Needs Init to have run through SetContent, since _info is created there.
		/// </summary>
		public void ShowInfo()
		{
			_info.Visible = true;
			_info.StartAnimation();
		}

		private void SetComingSoon()
		{
			IsComingSoon = true;
			coming_soon_text.HtmlText = "event.MORE_EVENTS".LocString();
			coming_soon_container.Visible = true;
			current_event_container.Visible = false;
			upcoming_event_container.Visible = false;
			event_logo.Visible = false;
			img.Visible = false;
			bg_arrow.Visible = false;
			// The placeholder has no countdown, so Advance stops being requested.
			NeedsAdvance = false;
		}

		public void SetContent(IEvent data)
		{
			if (!_initialized)
			{
				Init();
			}
			if (data == null)
			{
				SetComingSoon();
				return;
			}
			else
			{
				IsComingSoon = false;
				bg_arrow.Visible = false;
			}

			Data = data;

			Params @params = data.GetParams();

			_info.SetContent(@params);
			
			// Clipping the info box by ImageMask ties its visible part to AnimatedWidth.
			_info.Mask = ImageMask;

			// When no sponsor matches, sponsorData is null, and both the logo path and the
			// background path become null.
			SponsorData sponsorData = SponsorData.DataTable.Where(d => d.Id == data.SponsorDataId).FirstOrDefault();

			event_logo.Path = sponsorData?.Logo;
			event_logo.Visible = true;
			img.Visible = true;
			img.ScaleMode = ScaleMode.ShowAll;
			img.Path = sponsorData?.CalendarBG;
			img.Height = AnchorBounds.Height;
			// The image is fitted to the item height, then ScaleX copies ScaleY so the aspect
			// ratio is kept.
			img.ScaleX = img.ScaleY;

			// Half size at double scale covers the image; for example, a 730x752 image gives a
			// 365x376 outline at scale 2.
			outline.Width = img.Width / 2;
			outline.Height = img.Height / 2;
			outline.ScaleX = outline.ScaleY = 2;

			_playLabel.Text = "menu.PLAY".LocString();
			starts_in_label.Text = "event.STARTS_IN".LocString(""); 

			bool upcoming = data.StartDate.IsFutur();

			coming_soon_container.Visible = false;
			current_event_container.Visible = !upcoming;
			upcoming_event_container.Visible = upcoming;

			// Clears any tint left by an earlier SetContent on the same item before it decides
			// again.
			img.ClearColorTransform();
			if (upcoming)
			{
				img.Tint(0, 30);
			}

			NeedsAdvance = true;

			AlignAssets();
		}

		public override void Advance(ref TimeSpan dt)
		{
			// Set before UpdateTime, which may clear it again once the start time has passed.
			NeedsAdvance = true;
			UpdateTime();
		}

		private void UpdateTime()
		{
			// The timer icon is drawn at size 40 before the start and at size 30 after it.
			string tintedColor = MenuUtils.GetHtmlScaledIcon(Assets.common.icn_timer, Data.StartDate.IsFutur() ? 40 : 30, 15);

			if(ServerTime.Now < Data.StartDate)
			{ 
				starts_in_timer.HtmlText = tintedColor + " " + MenuUtils.GetEventTime(Data.StartDate - ServerTime.Now, "");
			}
			else
			{
				current_event_container.Visible = true;
				upcoming_event_container.Visible = false;
			}

			if (ServerTime.Now < Data.EndDate)
			{
				// While the event runs the countdown is handed to the timer control, so per-frame
				// advancing stops once the start time has passed.
				NeedsAdvance = ServerTime.Now < Data.StartDate;
				current_event_timer?.Start(Data.EndDate);
			}
			else
			{
				// After the end, NeedsAdvance stays true, so the button is greyed again on each
				// Advance.
				play_btn.Desaturate();
				play_btn.Tint(0, 50);
			}
		}

		private void Init()
		{
			_initialized = true;
			img.MouseChildren = img.MouseEnabled = false;
			_playLabel.MouseEnabled = false;
			event_logo.MouseEnabled = false;
			if (current_event_timer != null) current_event_timer.MouseEnabled = false;
			if (_info == null)
			{
				_info = new CalendarInfoBoxContainer();
				// Inserting at the arrow's index places the info box just below the arrow in the
				// draw order.
				base.AddChildAt(_info, GetChildIndex(bg_arrow));
			}
			_info.Visible = false;
			AlignAssets();
		}

		private void AlignAssets()
		{
			AlignArrowButton();
			bg_arrow.Y = AnchorBounds.Y + AnchorBounds.Height * 0.5f - bg_arrow.AnchorBounds.Height * 0.5f;
			// The info box and the arrow share the x position of the right edge minus 90; for
			// example, a width of 730 gives 640.
			_info.X = AnchorBounds.X + AnchorBounds.Width - 90;
			_info.Y = 125;
		}

		private void AlignArrowButton()
		{
			bg_arrow.X = AnchorBounds.X + AnchorBounds.Width - 90;
		}

		private void InitializeEvents()
		{
		}
	}
}
