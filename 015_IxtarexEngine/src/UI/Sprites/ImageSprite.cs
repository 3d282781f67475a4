/*
 * Displays a bitmap loaded from a file path, optionally asynchronously, and scales it into
 * ImageBounds according to ScaleMode. Setting Path runs LoadImage, which may let a BeforeFileLoad
 * subscriber redirect the path, then loads directly or through LoadAsync. Both paths end in
 * OnBitmapDataLoaded, which installs the data, removes the transparent placeholder sprite, resizes
 * and raises LoadingComplete.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Sprites
{
	/// <summary>
	/// Outcome of a load; BeforeFileLoad handlers also receive one telling whether the requested
	/// file exists.
	/// </summary>
	public class LoadingResult
	{
		public bool Success { get; set; }

		public string Path { get; set; }

		public LoadingResult(bool success)
		{
			Success = success;
		}
	}
	[UIControl("Image", false)]
	public class ImageSprite : BaseSprite
	{
		public delegate void LoadingCompleteDelegate(object sender, LoadingResult result);

		private string path = "";

		private Bitmap bitmap;

		private Rectangle imageBounds;
		private Sprite imageBoundsSprite = new Sprite
		{
			Name = "ImageBoundsSprite"
		};

		private ScaleMode scaleMode;

		[FileName("ImagePath", "*.png;*.tga")]
		[Category("Configuration")]
		public string Path
		{
			get
			{
				return path;
			}
			set
			{
				path = value;
				LoadImage(value);
			}
		}

		[Category("Configuration")]
		public bool AsyncLoad { get; set; }

		public Task LoadTask { get; private set; }

		
		[Category("Configuration")]
		public Rectangle ImageBounds
		{
			get
			{
				return imageBounds;
			}
			set
			{
				imageBounds = AnchorBounds = value;
				Resize();
			}
		}

		[Category("Configuration")]
		public ScaleMode ScaleMode
		{
			get
			{
				return scaleMode;
			}
			set
			{
				scaleMode = value;
				Resize();
			}
		}

		[TemplateIgnore(true)]
		public Bitmap Bitmap
		{
			get
			{
				return bitmap;
			}
		}

		[TemplateIgnore(true)]
		public BitmapData BitmapData
		{
			get
			{
				return bitmap.BitmapData;
			}
		}

		public event LoadingCompleteDelegate LoadingComplete;

		public event BeforeFileLoadDelegate BeforeFileLoad;

		public ImageSprite()
		{
			AddedToStage += OnAddedToStage;
			// The invisible placeholder is added before the bitmap, so the bitmap sits above it
			// until data loads.
			UpdateImageBoundsSprite();
			AddChild(imageBoundsSprite);
			imageBoundsSprite.Alpha = 0f;

			bitmap = new Bitmap(null, false)
			{
				Name = "Bitmap"
			};
			AddChild(bitmap);
		}

		public ImageSprite(string path, bool asyncLoad = false) : this()
		{
			AsyncLoad = asyncLoad;
			Path = path;
		}

		private void LoadImage(string value)
		{
			// After a valid redirect the field holds the redirected target, so Path then returns
			// that target rather than the requested value.
			path = value;
			string redirectedPath = value;
			if (BeforeFileLoad != null)
			{
				LoadingResult loadingResult = new LoadingResult(TalrolinStream.Exists(path))
				{
					Path = path
				};
				redirectedPath = BeforeFileLoad(this, loadingResult);
				// A redirect is taken only when it is non-empty and TalrolinStream reports that
				// the file exists.
				if (!string.IsNullOrEmpty(redirectedPath) && TalrolinStream.Exists(redirectedPath))
				{
					path = redirectedPath;
				}
			}
			if (AsyncLoad)
			{
				LoadTask = LoadAsync();
				return;
			}
			Load();
			// Synchronous loads expose an already completed task, so callers can await LoadTask
			// either way.
			LoadTask = Task.CompletedTask;
		}

		private LoadingResult Load()
		{
			BitmapData bitmapData = BitmapData.FromFile(path);
			return OnBitmapDataLoaded(bitmapData);
		}

		private async Task<LoadingResult> LoadAsync()
		{
			AddChildAt(imageBoundsSprite, 0);
			imageBoundsSprite.Alpha = 0f;
			string loadPath = path;
			BitmapData bitmapData = await BitmapData.FromFileAsync(loadPath);
			// Discards a stale result: if Path changed from a.png to b.png during the await, the
			// a.png data is dropped with a failed result and no LoadingComplete event.
			if (loadPath != path)
			{
				return new LoadingResult(false) { Path = loadPath };
			}
			return OnBitmapDataLoaded(bitmapData);
		}

		private LoadingResult OnBitmapDataLoaded(BitmapData bitmapData)
		{
			LoadingResult loadingResult = new LoadingResult(false);
			loadingResult.Path = path;
			// Null data still raises LoadingComplete with Success false and leaves the placeholder
			// in place.
			if (bitmapData == null)
			{
				loadingResult.Success = false;
				LoadingComplete?.Invoke(this, loadingResult);
				return loadingResult;
			}
			RemoveChild(imageBoundsSprite);
			bitmap.BitmapData = bitmapData;
			bitmap.Width = bitmapData.Width;
			bitmap.Height = bitmapData.Height;
			Resize();
			loadingResult.Success = true;
			LoadingComplete?.Invoke(this, loadingResult);
			return loadingResult;
		}

		private void OnAddedToStage(object sender, EventArgs e)
		{
			AddedToStage -= OnAddedToStage;
			if (scaleMode == ScaleMode.NoScaleGlobal)
			{
				Resize();
			}
		}

		private void UpdateImageBoundsSprite()
		{
			imageBoundsSprite.Graphics.Clear();
			imageBoundsSprite.Graphics.BeginFill(Color32.Blue);
			if (ImageBounds.IsValid)
			{
				imageBoundsSprite.Graphics.DrawRect(ImageBounds);
			}
			else
			{
				// Without valid bounds the placeholder is a 128 by 128 square at the origin.
				imageBoundsSprite.Graphics.DrawRect(0f, 0f, 128f, 128f);
			}
			imageBoundsSprite.Graphics.EndFill();
		}

		protected virtual void Resize()
		{
			// Scaling is skipped without valid bounds, in Stretch mode, or before any bitmap data
			// exists; the placeholder is not redrawn then either.
			if (imageBounds.IsValid && scaleMode != ScaleMode.Stretch && bitmap.BitmapData != null)
			{
				UpdateImageBoundsSprite();
				bitmap.ScaleTo(imageBounds, scaleMode);
				TryUpdateLayout();
			}
		}
	}
}
