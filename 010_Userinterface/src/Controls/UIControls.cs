/*
 * Base UI classes that wrap engine controls with this program's defaults. ContainerBase ties setup
 * to the display lifecycle: when added, it looks up the root manager from the stage and then
 * registers listeners; when removed, it unregisters them and then clears that reference.
 * Subclasses fill in these hooks. ImageLoaderBase and NineSliceBase resolve file names under a
 * shared PNG assets folder, and the image loader falls back to a placeholder image. PopUp and
 * PopUpMenu put a blocker sprite beneath their content, size it to the stage and can fade it in.
 */
namespace UserInterface.Controls
{
	public class ContainerBase : Ixtarex.Engine.UI.Controls.UIContainer
	{
		public UserInterface.Managers.RootManager Root { get; protected set; }

		public string ViewId { get; set; } = "";
		
		/// <summary>
		/// Created in the constructor and added as a child, so subclasses can place content into it
		/// before the container reaches the stage.
		/// </summary>
		protected Ixtarex.Engine.UI.Flash.Display.Sprite mc_content;

		public ContainerBase() 
		{
			mc_content = new Ixtarex.Engine.UI.Flash.Display.Sprite();
			mc_content.Name = "mc_content";
			base.AddChild(mc_content);
		}
		
		/// <summary>
		/// Init runs before RegisterEventListeners, so subclass listeners can rely on Root being
		/// set. OnRemoved reverses the order, unregistering before Destroy clears Root.
		/// </summary>
		protected override void OnAdded()
		{
			base.OnAdded();
			Init();
			RegisterEventListeners();
		}

		protected override void OnRemoved()
		{
			base.OnRemoved();
			UnregisterEventListeners();
			Destroy();
		}

		protected virtual void Init()
		{
			// Root comes from Stage, which is why this runs from OnAdded rather than from the
			// constructor.
			Root = UserInterface.Utilities.DisplayObjectUtilities.GetRoot(this.Stage);
		}

		protected virtual void Destroy()
		{
			Root = null;
		}

		protected virtual void RegisterEventListeners()
		{
			
		}

		protected virtual void UnregisterEventListeners()
		{
			
		}
		
		public override void Show()
		{
			base.Show();
		}

		public override void Hide()
		{
			base.Hide();
		}

	}
	
	public class ControlBase : Ixtarex.Engine.UI.Controls.Control
	{
		public ControlBase()
		{
		}
	}
	
	public class ImageLoaderBase : Ixtarex.Engine.UI.Controls.ImageLoader
	{
		/// <summary>
		/// The parameterless form uses an empty rectangle with NO_SCALE, while the overloads that
		/// take only a size or bounds default to EXACT_FIT.
		/// </summary>
		public ImageLoaderBase() : this(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(), Ixtarex.Engine.UI.Controls.ImageLoader.ScaleModes.NO_SCALE)
		{

		}

		public ImageLoaderBase(float width, float height) : this(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height))
		{

		}
		public ImageLoaderBase(float width, float height, Ixtarex.Engine.UI.Controls.ImageLoader.ScaleModes scaleMode) : this(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height), scaleMode)
		{

		}

		public ImageLoaderBase(float x, float y, float width, float height) : this(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(x, y, width, height))
		{

		}

		public ImageLoaderBase(float x, float y, float width, float height, Ixtarex.Engine.UI.Controls.ImageLoader.ScaleModes scaleMode) : this(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(x, y, width, height),scaleMode)
		{

		}

		public ImageLoaderBase(Ixtarex.Engine.UI.Flash.Geom.Rectangle bounds) : this(bounds, Ixtarex.Engine.UI.Controls.ImageLoader.ScaleModes.EXACT_FIT)
		{

		}

		public ImageLoaderBase(Ixtarex.Engine.UI.Flash.Geom.Rectangle bounds, Ixtarex.Engine.UI.Controls.ImageLoader.ScaleModes scaleMode) : base(bounds)
		{
			this.ScaleMode = scaleMode;
			// File names passed to Load are relative to this folder unless FullImagePath replaces
			// it.
			this.BasePath = "Menus/assets/png/";
		}

		/// <summary>
		/// Setting clears BasePath and PrefixPath so the value stands as a complete path. Reading
		/// concatenates, so BasePath "Menus/assets/png/", an empty PrefixPath and "icon.png" give
		/// "Menus/assets/png/icon.png".
		/// </summary>
		public string FullImagePath
		{
			set
			{
				this.BasePath = "";
				this.PrefixPath = "";
				this.ImagePath = value;
			}
			get
			{
				return this.BasePath + this.PrefixPath + this._imagePath;
			}
		}

		public override async System.Threading.Tasks.Task<Ixtarex.Engine.UI.Controls.ImageLoadingResult> Load(string imgPath)
		{
			// Stored before awaiting, so FullImagePath uses it and a later call to Load can
			// overwrite it while this one waits.
			this._imagePath = imgPath;

			Ixtarex.Engine.UI.Flash.Display.BitmapData bitmapData = await Ixtarex.Engine.UI.Flash.Display.BitmapData.FromFileAsync(this.FullImagePath);

			if (bitmapData is null)
			{
				// The placeholder is always read from the assets folder, whatever BasePath
				// currently holds.
				bitmapData = await Ixtarex.Engine.UI.Flash.Display.BitmapData.FromFileAsync($"Menus/assets/png/{UserInterface.Assets.debug.no_image}");
			}

			// A newer path was requested while this load was pending; its load applies instead.
			if (this._imagePath != imgPath)
				return new Ixtarex.Engine.UI.Controls.ImageLoadingResult(false);

			// When the placeholder also fails, the bitmap is left unchanged and the loading icon
			// stays.
			if (bitmapData is null)
				return new Ixtarex.Engine.UI.Controls.ImageLoadingResult(false);

			// The bitmap takes the image's pixel size before Resize is called; the loading icon is
			// removed only on this success path.
			this.bitmap.Width = bitmapData.Width;
			this.bitmap.Height = bitmapData.Height;
			this.bitmap.BitmapData = bitmapData;
			Resize();
			RemoveLoadingIcon();
			return new Ixtarex.Engine.UI.Controls.ImageLoadingResult(true);
		}
	}
	
	public class ListBase : Ixtarex.Engine.UI.Controls.ListView
	{
		public string SfxItemSelect { get; set; }
		public string SfxItemTouchEnd { get; set; }
		
		
		public ListBase() : this(typeof(Ixtarex.Engine.UI.Flash.Display.Sprite))
		{

		}

		public ListBase(System.Type itemType) : base(itemType)
		{

		}
		
		protected override void Init()
		{
			base.Init();
			// The item handlers are attached on each stage add and detached on each removal, so
			// they are live only while the list is on stage.
			this.AddedToStage += AddedToStageHandler;
			this.RemovedFromStage += RemovedFromStageHandler;
		}
		
		private void AddedToStageHandler(object sender, System.EventArgs e)
		{
			this.ItemSelect += ItemSelectHandler;
			this.ItemTouchEnd += ItemTouchEndHandler;
		}

		private void RemovedFromStageHandler(object sender, System.EventArgs e)
		{
			this.ItemSelect -= ItemSelectHandler;
			this.ItemTouchEnd -= ItemTouchEndHandler;
		}

		private void ItemSelectHandler(object sender, Ixtarex.Engine.UI.Controls.ListViewItemEventArgs e)
		{

		}

		private void ItemTouchEndHandler(object sender, Ixtarex.Engine.UI.Controls.ListViewItemEventArgs e)
		{

		}

		public void ClearAllItems()
		{
			// Empties the item holder directly instead of going through per-item removal.
			this.holder.RemoveAllChildren();
		}
		public override int GetItemIndex(Ixtarex.Engine.UI.Flash.Display.DisplayObject item)
		{
			return base.GetItemIndex(item);
		}
	}
	
	public class NineSliceBase : Ixtarex.Engine.UI.Controls.Drawing.NineSlice
	{
		/// <summary>
		/// Passes zero width and height, leaving sizing to the base class.
		/// </summary>
		public NineSliceBase(string filename) : base("Menus/assets/png/" + filename, 0,0)
		{
		}
		public NineSliceBase(string filename, float width, float height, float centerSize = 2) : base("Menus/assets/png/" + filename, width, height, centerSize)
		{
			
		}
		/// <summary>
		/// Converts edge positions to a rectangle: left 10, top 8, right 30 and bottom 24 give x
		/// 10, y 8, width 20, height 16.
		/// </summary>
		public NineSliceBase(string filename, float width, float height, float leftPos, float topPos, float rightPos, float bottomPos) : base("Menus/assets/png/" + filename, width, height, new Ixtarex.Engine.UI.Flash.Geom.Rectangle(leftPos, topPos, rightPos - leftPos, bottomPos - topPos))
		{
			
		}
		
		public NineSliceBase(string filename, float width, float height, Ixtarex.Engine.UI.Flash.Geom.Rectangle rect) : base("Menus/assets/png/" + filename, width, height, rect)
		{
			
		}
	}
	
	public class PopUp : ContainerBase
	{
		public bool ShowBlocker
		{
			set
			{
				this.mc_blocker.Visible = value;
			}
			get
			{
				return this.mc_blocker.Visible;
			}
		}
		public bool AnimateBlocker { get; set; } = true;
		/// <summary>
		/// The constructor reads this while it still holds 0.6, because initializers assigned
		/// afterwards have not run yet. A later value only changes the fade target in Show.
		/// </summary>
		public float BlockerAlpha { get; set; } = 0.6f;
		
		protected Ixtarex.Engine.UI.Flash.Display.Sprite mc_blocker;
		
		public PopUp()
		{
			// Drawn at 100 by 100 and stretched to the stage in Show; index 0 keeps it under
			// mc_content.
			this.mc_blocker = UserInterface.Utilities.Draw.DrawRectangle(0, 0, 100, 100, Config.Global.InputBlockerColor, null);
			this.mc_blocker.Name = "mc_blocker";
			this.mc_blocker.Alpha = this.BlockerAlpha;
			this.AddChildAt(this.mc_blocker, 0);
		}
		
		public override void Show()
		{
			base.Show();
			UserInterface.Utilities.PositionUtilities.SetFullScreen(this.mc_blocker, this.Stage, 0, 0, 0, 0);
			
			if(this.AnimateBlocker)
			{
				// Starts almost transparent, then tweens to BlockerAlpha over a duration of 300.
				this.mc_blocker.Alpha = 0.00001f;
				Ixtarex.Engine.UI.Animation.Tween.To(this.mc_blocker, 300, new Ixtarex.Engine.UI.Animation.TweenProperties(new { Alpha = this.BlockerAlpha }), null);
			}
		}
	}
	
	public class PopUpMenu : MenuBase
	{
		public bool UseDefaultAnimation { get; set; } = true;
		public float BlockerAlpha { get; set; } = 0.9f;
		public float ContentY { get; set; } = 0;
		
		protected Ixtarex.Engine.UI.Flash.Display.Sprite mc_content;
		protected Ixtarex.Engine.UI.Flash.Display.Sprite mc_blocker;
		
		public PopUpMenu()
		{
			this.IsKeepingBelowVisible = true;
		}
		
		protected override void Init()
		{
			base.Init();

			// The blocker starts at the viewport size and sits at index 0, behind mc_content,
			// which is added after it.
			Ixtarex.Engine.UI.Flash.Geom.Rectangle viewport = this.LocalViewport;

			this.mc_blocker = UserInterface.Utilities.Draw.DrawRectangle(viewport, 0x000000, null);
			this.mc_blocker.Name = "mc_blocker";
			this.mc_blocker.Alpha = 0.5f;
			this.AddChildAt(this.mc_blocker, 0);
			
			this.mc_content = new Ixtarex.Engine.UI.Flash.Display.Sprite();
			this.mc_content.Name = "mc_content";
			this.AddChild(this.mc_content);
		}
		
		protected override void OnFocusIn(object sender, System.EventArgs e)
		{
			base.OnFocusIn(sender, e);
			UserInterface.Utilities.PositionUtilities.SetFullScreen(this.mc_blocker, this.Stage, 0, 0, 0, 0);
			// Centers content on the blocker. With a blocker width of 1280 and content width of
			// 400, X = 640 − 200 = 440. ContentY is only stored, because FocusInAnimation moves
			// the content toward it.
			this.mc_content.X = this.mc_blocker.Width / 2 + this.mc_content.Width * -0.5f;
			this.ContentY = this.mc_blocker.Height / 2 + this.mc_content.Height * -0.5f;
			this.FocusInAnimation();
		}

		protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
		{
			base.OnPush(sender, e);
		}

		protected virtual void FocusInAnimation()
		{	
			if (this.UseDefaultAnimation)
			{
				this.mc_blocker.Alpha = 0.00001f;
				// Content starts 300 below its resting Y and slides up over a duration of 300
				// while the blocker fades to 0.5.
				this.mc_content.Y = this.ContentY + 300;
				Ixtarex.Engine.UI.Animation.Tween.To(this.mc_blocker, 300, new Ixtarex.Engine.UI.Animation.TweenProperties(new { Alpha = 0.5f }), null);
				Ixtarex.Engine.UI.Animation.Tween.To(this.mc_content, 300, new { Y = this.ContentY }, null);
			}
		}
	}
}
