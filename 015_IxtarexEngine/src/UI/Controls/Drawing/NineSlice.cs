using System;
using System.Collections.Generic;

using Ixtarex.Aspects;
using Ixtarex.Util;

using Ixtarex.Engine.Input;

using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Events;


namespace Ixtarex.Engine.UI.Controls.Drawing
{
	/// <summary>
	/// Draws a scalable image with 9 Slice method
	/// You can specify the dimensions of the final image witch can be resized at runtime
	/// </summary>
	[Obsolete("Use  Ixtarex.Engine.UI.Sprites.NineSlice instead")]
	public class NineSlice : Control, IFastAccess
	{
		/// <summary>
		/// Chooses which source GetCenterRect uses: a fixed CenterRect, a centred square of
		/// CenterSize, or the four border thicknesses. With None, centerRect is returned as it
		/// stands.
		/// </summary>
		private RectangleSizeMode rectangleSizeMode;

		/// <summary>
		/// Size of the loaded bitmap in pixels. It keeps its last value when a later SetImage gets
		/// null or an empty path.
		/// </summary>
		private float bitmapWidth;
		private float bitmapHeight;
		private BitmapData bmd;
		/// <summary>
		/// Target size of the control. Draw replaces a value of zero or below with the bitmap size.
		/// </summary>
		private float resizedWidth;
		private float resizedHeight;
		private string imagePath;

		private Flash.Geom.Rectangle centerRect;
		private float centerSize;

		private float borderTop;
		private float borderRight;
		private float borderBottom;
		private float borderLeft;

		private bool debugDraw = false;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		[Obsolete("This property is obsolete. Use Width instead.")]
		public float ResizedWidth
		{
			get { return resizedWidth; }
			// Each setter redraws straight away, so setting width and height one after the other
			// draws twice; Resize sets both with one draw.
			set
			{
				resizedWidth = value;
				Draw();
			}
		}

		[Obsolete("This property is obsolete. Use Height instead.")]
		public float ResizedHeight
		{
			get { return resizedHeight; }
			set
			{
				resizedHeight = value;
				Draw();
			}
		}

		public override float Width
		{
			get { return base.Width; }
			// The setter stores the target size and redraws, but the getter returns base.Width, so
			// the two can differ.
			set
			{
				resizedWidth = value;
				Draw();
			}
		}

		public override float Height
		{
			get { return base.Height; }
			set
			{
				resizedHeight = value;
				Draw();
			}
		}

		/// <summary>
		/// Get or Set image path. Must be in assets folder.
		/// </summary>
		[FileName("ImagePath", "*.png;*.tga")]
		[System.ComponentModel.Category("Configuration")]
		public string ImagePath
		{
			get { return imagePath; }
			set
			{
				// SetImage also writes imagePath, so the field is set twice with the same value.
				imagePath = value;
				SetImage(imagePath);
				Draw();
			}
		}

		/// <summary>
		/// Center rect. THE Slice. Cut Slices sides and top and bottom
		/// </summary>
		public Flash.Geom.Rectangle CenterRect
		{
			get { return centerRect; }
			// The image is reloaded from imagePath before the mode switch. With no path set, the
			// current bitmap is kept.
			set
			{
				centerRect = value;
				if (!string.IsNullOrEmpty(imagePath))
					SetImage(imagePath);
				rectangleSizeMode = RectangleSizeMode.CenterRect;
				Draw();
			}
		}

		/// <summary>
		/// A simple square defined by a width equivalent to the heigth. The center
		/// the image be used as Slice
		/// </summary>
		public float CenterSize
		{
			get { return centerSize; }
			set
			{
				centerSize = value;
				rectangleSizeMode = RectangleSizeMode.CenterSize;
				Draw();
			}
		}

		/// <summary>
		/// Sets or Get the Border top of the CenterRect
		/// </summary>
		[System.ComponentModel.Category("Configuration")]
		public float BorderTop
		{
			get { return borderTop; }
			set
			{
				borderTop = value;
				rectangleSizeMode = RectangleSizeMode.BordersThickness;
				Draw();
			}
		}

		/// <summary>
		/// Sets or Get the Border right of the CenterRect
		/// </summary>
		[System.ComponentModel.Category("Configuration")]
		public float BorderRight
		{
			get { return borderRight; }
			set
			{
				borderRight = value;
				rectangleSizeMode = RectangleSizeMode.BordersThickness;
				Draw();
			}
		}

		/// <summary>
		/// Sets or Get the Border bottom of the CenterRect
		/// </summary>
		[System.ComponentModel.Category("Configuration")]
		public float BorderBottom
		{
			get { return borderBottom; }
			set
			{
				borderBottom = value;
				rectangleSizeMode = RectangleSizeMode.BordersThickness;
				Draw();
			}
		}

		/// <summary>
		/// Sets or Get the Border left of the CenterRect
		/// </summary>
		[System.ComponentModel.Category("Configuration")]
		public float BorderLeft
		{
			get { return borderLeft; }
			set
			{
				borderLeft = value;
				rectangleSizeMode = RectangleSizeMode.BordersThickness;
				Draw();
			}
		}

		/// <summary>
		/// Default Constructor
		/// </summary>
		public NineSlice()
		{
		}

		/// <summary>
		/// Scalable Image based on a image file and a center size.
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public NineSlice(string filename, float width, float height)
			: this(filename, width, height, 2.0f)
		{
		}

		/// <summary>
		/// Scalable Image based on a image file and a center size.
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="centerSize">Center size of the image</param>
		public NineSlice(string filename, float width, float height, float centerSize)
		{
			rectangleSizeMode = RectangleSizeMode.CenterSize;

			resizedWidth = width;
			resizedHeight = height;

			this.centerSize = centerSize;
			SetImage(filename);

			// Centres the square in the bitmap. For a 10x10 bitmap and centerSize 2 this gives X =
			// Y = (10 - 2) * 0.5 = 4, so the rect spans 4 to 6 on each axis.
			centerRect = new Flash.Geom.Rectangle((bitmapWidth - this.centerSize) * 0.5f,
													(bitmapHeight - this.centerSize) * 0.5f,
													this.centerSize,
													this.centerSize);
			
			Draw();
		}

		/// <summary>
		/// Scalable Image based on a image file and a CenterRect.
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="rect">Rect.</param>
		public NineSlice(string filename, float width, float height, Flash.Geom.Rectangle rect)
		{
			rectangleSizeMode = RectangleSizeMode.CenterRect;

			resizedWidth = width;
			resizedHeight = height;

			centerRect = rect;
			SetImage(filename);

			Draw();
		}

		/// <summary>
		/// Scalable Image based on a image file and a border size.
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="borderTop">Border top.</param>
		/// <param name="borderRight">Border right.</param>
		/// <param name="borderBottom">Border bottom.</param>
		/// <param name="borderLeft">Border left.</param>
		public NineSlice(string filename, float borderTop, float borderRight, float borderBottom, float borderLeft)
		{
			rectangleSizeMode = RectangleSizeMode.BordersThickness;
			// The bitmap must load first because its size becomes the default target size. If
			// loading fails, both stay at 0 and Draw falls back to the bitmap size again.
			SetImage(filename);

			resizedWidth = bitmapWidth;
			resizedHeight = bitmapHeight;

			this.borderTop = borderTop;
			this.borderRight = borderRight;
			this.borderBottom = borderBottom;
			this.borderLeft = borderLeft;

			Draw();
		}

		/// <summary>
		/// Scalable Image based on a class and a center size.
		/// The class must be of type Flash.Display.DisplayObject
		/// </summary>
		/// <param name="className">Class name.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public NineSlice(Type className, float width, float height)
			: this(className, width, height, 2.0f)
		{
		}

		/// <summary>
		/// Scalable Image based on a class and a center size.
		/// The class must be of type Flash.Display.DisplayObject
		/// </summary>
		/// <param name="className">Class name.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="centerSize">Center size of the image</param>
		public NineSlice(Type className, float width, float height, float centerSize)
		{
			rectangleSizeMode = RectangleSizeMode.CenterSize;

			resizedWidth = width;
			resizedHeight = height;

			this.centerSize = centerSize;
			SetImage(className);

			centerRect = new Flash.Geom.Rectangle((bitmapWidth - this.centerSize) * 0.5f,
													(bitmapHeight - this.centerSize) * 0.5f,
													this.centerSize,
													this.centerSize);
			Draw();
		}

		/// <summary>
		/// Scalable Image based on a class and a CenterRect.
		/// The class must be of type Flash.Display.DisplayObject
		/// </summary>
		/// <param name="className">Class name.</param>
		/// <param name="width">Resized Width.</param>
		/// <param name="height">Resized Height.</param>
		/// <param name="rect">CenterRect</param>
		public NineSlice(Type className, float width, float height, Flash.Geom.Rectangle rect)
		{
			rectangleSizeMode = RectangleSizeMode.CenterRect;

			resizedWidth = width;
			resizedHeight = height;

			centerRect = rect;
			SetImage(className);

			Draw();
		}

		/// <summary>
		/// Scalable Image based on a class and a border size.
		/// The class must be of type Flash.Display.DisplayObject
		/// </summary>
		/// <param name="className">Class name.</param>
		/// <param name="borderTop">Border top.</param>
		/// <param name="borderRight">Border right.</param>
		/// <param name="borderBottom">Border bottom.</param>
		/// <param name="borderLeft">Border left.</param>
		public NineSlice(Type className, float borderTop, float borderRight, float borderBottom, float borderLeft)
		{
			rectangleSizeMode = RectangleSizeMode.BordersThickness;
			SetImage(className);

			resizedWidth = bitmapWidth;
			resizedHeight = bitmapHeight;

			this.borderTop = borderTop;
			this.borderRight = borderRight;
			this.borderBottom = borderBottom;
			this.borderLeft = borderLeft;

			Draw();
		}

		/// <summary>
		/// Scalable Image based on a bitmapdata and a center size.
		/// </summary>
		/// <param name="data">Bitmap data.</param>
		/// <param name="centerSize">Center size of the image.</param>
		public NineSlice(BitmapData data, float centerSize)
		{
			rectangleSizeMode = RectangleSizeMode.CenterSize;

			this.centerSize = centerSize;
			SetImage(data);

			resizedWidth = bitmapWidth;
			resizedHeight = bitmapHeight;

			// SetImage must run before this because the rect is centred on the bitmap size. With
			// null data the size is 0 and X and Y come out as -centerSize / 2.
			centerRect = new Flash.Geom.Rectangle((bitmapWidth - this.centerSize) * 0.5f,
													(bitmapHeight - this.centerSize) * 0.5f,
													this.centerSize,
													this.centerSize);
			Draw();
		}

		/// <summary>
		/// Scalable Image based on a bitmapdata and a CenterRect.
		/// </summary>
		/// <param name="data">Bitmap data.</param>
		/// <param name="rect">Rect.</param>
		public NineSlice(BitmapData data, Flash.Geom.Rectangle rect)
		{
			rectangleSizeMode = RectangleSizeMode.CenterRect;

			centerRect = rect;
			SetImage(data);

			resizedWidth = bitmapWidth;
			resizedHeight = bitmapHeight;

			Draw();
		}

		/// <summary>
		/// Resize the image at runtime
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public void Resize(float width, float height)
		{
			resizedWidth = width;
			resizedHeight = height;

			Draw();
		}

		private Flash.Geom.Rectangle GetCenterRect()
		{
			switch (rectangleSizeMode)
			{
				case RectangleSizeMode.CenterSize:
					// The rect is rebuilt on every draw from the current bitmap size, so a size
					// mode keeps up with a new image. In CenterRect mode the stored rect is used
					// unchanged.
					centerRect.Width = centerRect.Height = centerSize;
					centerRect.X = (bitmapWidth - centerSize) * 0.5f;
					centerRect.Y = (bitmapHeight - centerSize) * 0.5f;
					break;
				case RectangleSizeMode.BordersThickness:
					centerRect.X = BorderLeft;
					centerRect.Y = BorderTop;
					// For a 30x20 bitmap with borders left 5, right 5, top 4, bottom 4, this gives
					// a rect of (5, 4, 20, 12).
					centerRect.Width = bitmapWidth - (BorderLeft + BorderRight);
					centerRect.Height = bitmapHeight - (BorderTop + BorderBottom);
					break;
			}

			return centerRect;
		}

		private void SetImage(string filename)
		{
			imagePath = filename;
			// An empty path clears the bitmap and the drawing. A null path is not caught here and
			// goes on to BitmapData.FromFile.
			if(imagePath == "")
			{
				bmd = null;
				Draw();
				return;
			}

			bmd = BitmapData.FromFile(filename);
			if (bmd != null)
			{
				bitmapWidth = bmd.Width;
				bitmapHeight = bmd.Height;
			}
		}

		private void SetImage(Type className)
		{
			imagePath = "";
			var instance = (DisplayObject)SuperActivator.CreateInstance(className);
			// The instance is drawn into a new transparent bitmap of its own size, with the size
			// truncated to int. The class must create a DisplayObject, or the cast throws.
			bmd = new BitmapData((int)instance.Width, (int)instance.Height, true);
            bmd.Draw(instance);

			bitmapWidth = bmd.Width;
			bitmapHeight = bmd.Height;
		}

		private void SetImage(BitmapData data)
		{
			if(data != null)
			{
				bmd = data;
				bitmapWidth = bmd.Width;
				bitmapHeight = bmd.Height;
			}
		}

		private void Draw()
		{
			// The old drawing is cleared first, so with no bitmap the control shows nothing.
			Graphics.Clear();

			if (bmd == null)
				return;

			Flash.Geom.Rectangle CenterRect = GetCenterRect();

			// A target size of zero or less is written back as the bitmap size, so after this draw
			// the control keeps the bitmap's natural size.
			float width = resizedWidth > 0 ? resizedWidth : (resizedWidth = bitmapWidth);
			float height = resizedHeight > 0 ? resizedHeight : (resizedHeight = bitmapHeight);

			// These are the offsets that move the right and bottom slices from their place in the
			// bitmap to the resized edges. For a width of 100 from a 30 px bitmap, the right
			// slices shift by 70.
			float bmdWdt = width - bitmapWidth;
			float bmgHgt = height - bitmapHeight;

			//Sides floats
			float sideLeftX = width * 0.5f < CenterRect.Left ? CenterRect.Left - (CenterRect.Left - width * 0.5f) : CenterRect.Left;

			float sideTopY = height * 0.5f < CenterRect.Top ? CenterRect.Top - (CenterRect.Top - height * 0.5f) : CenterRect.Top;

			// CenterRect variables
			float newCenterRectWdt = bitmapWidth - CenterRect.Width;
			if (newCenterRectWdt > width)
				newCenterRectWdt = width;

			float newCenterRectHgt = bitmapHeight - CenterRect.Height;
			if (newCenterRectHgt > height)
				newCenterRectHgt = height;

			//Resize factors
			float resizeFactorW = System.Math.Max(0, width - newCenterRectWdt);
			float resizeFactorH = System.Math.Max(0, height - newCenterRectHgt);

			// The scale maps the centre rect onto that space, so 90 / 20 = 4.5. A zero result
			// falls back to 1 so the fill matrix is not flattened to nothing.
			float resizeFactorScaleCenterRectW = (resizeFactorW / CenterRect.Width == 0) ? 1 : resizeFactorW / CenterRect.Width;
			float resizeFactorScaleCenterRectH = (resizeFactorH / CenterRect.Height == 0) ? 1 : resizeFactorH / CenterRect.Height;

			// This offset keeps the texture anchored after scaling, so bitmap column sideLeftX
			// still lands at sideLeftX: sideLeftX - sideLeftX * scale. With a side of 5 and a
			// scale of 4.5 this is -17.5.
			float resizeFactorMatrixX = sideLeftX * resizeFactorScaleCenterRectW * -1 + sideLeftX;
			float resizeFactorMatrixY = sideTopY * resizeFactorScaleCenterRectH * -1 + sideTopY;

			// The right column starts where the stretched centre ends and takes whatever width is
			// left.
			float towerCenterX = sideLeftX + resizeFactorW;
			float towerRightWith = width - towerCenterX;

			float towerCenterY = sideTopY + resizeFactorH;
			float towerBottomHeight = height - towerCenterY;

			if (debugDraw) Graphics.LineStyle(new Color32(Color32.Cyan, 64), .5f);

			// Tower 00 topLeft
			Graphics.BeginBitmapFill(bmd, new Flash.Geom.Matrix());
			Graphics.DrawRect(new Flash.Geom.Rectangle(0, 0, sideLeftX, sideTopY));

			// Tower 10 topCenter
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.ScaleTranslationMatrix(new Vector3(resizeFactorScaleCenterRectW, 1, 1), new Vector3(resizeFactorMatrixX, 0, 0)));
			Graphics.DrawRect(sideLeftX, 0, resizeFactorW, sideTopY);

			// Tower 20 topRight
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.TranslationMatrix(new Vector3(bmdWdt, 0, 0)));
			Graphics.DrawRect(towerCenterX, 0, towerRightWith, sideTopY);

			// Tower 01 sideLeft
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.ScaleTranslationMatrix(new Vector3(1, resizeFactorScaleCenterRectH, 1), new Vector3(0, resizeFactorMatrixY, 0)));
			Graphics.DrawRect(0, sideTopY, sideLeftX, resizeFactorH);

			// Tower 11 center
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.ScaleTranslationMatrix(new Vector3(resizeFactorScaleCenterRectW, resizeFactorScaleCenterRectH, 1), new Vector3(resizeFactorMatrixX, resizeFactorMatrixY, 0)));
			Graphics.DrawRect(sideLeftX, sideTopY, resizeFactorW, resizeFactorH);

			// Tower 21 sideRight
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.ScaleTranslationMatrix(new Vector3(1, resizeFactorScaleCenterRectH, 1), new Vector3(bmdWdt, resizeFactorMatrixY, 0)));
			Graphics.DrawRect(towerCenterX, sideTopY, towerRightWith, resizeFactorH);

			// Tower 02 bottomLeft
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.TranslationMatrix(new Vector3(0, bmgHgt, 0)));
			Graphics.DrawRect(0, towerCenterY, sideLeftX, towerBottomHeight);

			// Tower 12 bottomCenter
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.ScaleTranslationMatrix(new Vector3(resizeFactorScaleCenterRectW, 1, 1), new Vector3(resizeFactorMatrixX, bmgHgt, 0)));
			Graphics.DrawRect(sideLeftX, towerCenterY, resizeFactorW, towerBottomHeight);

			// Tower 22 bottomRight
			Graphics.BeginBitmapFill(bmd, Flash.Geom.Matrix.TranslationMatrix(new Vector3(bmdWdt, bmgHgt, 0)));
			Graphics.DrawRect(towerCenterX, towerCenterY, towerRightWith, towerBottomHeight);

			Graphics.EndFill();

			if (debugDraw)
			{
				Graphics.BeginFill(new Color32(Color32.Red, 64));
                Graphics.LineStyle(Color32.Red, .5f);
				Graphics.DrawRect(CenterRect);
				Graphics.EndFill();
			}
		}

		#region IFastAccess Implementation
		/// <summary>
		/// Level 0 refers to this class's own members. Higher levels are passed to the base class
		/// with the level reduced by one. Tokens 1 to 14 write fields without redrawing; tokens 15
		/// to 25 go through the property setters and redraw.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, (level - 1), value);
				return;
			}
			switch (token)
			{
				case 1:
					rectangleSizeMode = (RectangleSizeMode)value;
					break;
				case 2:
					bitmapWidth = (float)value;
					break;
				case 3:
					bitmapHeight = (float)value;
					break;
				case 4:
					bmd = (BitmapData)value;
					break;
				case 5:
					resizedWidth = (float)value;
					break;
				case 6:
					resizedHeight = (float)value;
					break;
				case 7:
					imagePath = (string)value;
					break;
				case 8:
					centerRect = (Flash.Geom.Rectangle)value;
					break;
				case 9:
					centerSize = (float)value;
					break;
				case 10:
					borderTop = (float)value;
					break;
				case 11:
					borderRight = (float)value;
					break;
				case 12:
					borderBottom = (float)value;
					break;
				case 13:
					borderLeft = (float)value;
					break;
				case 14:
					debugDraw = (bool)value;
					break;
				case 15:
					ResizedWidth = (float)value;
					break;
				case 16:
					ResizedHeight = (float)value;
					break;
				case 17:
					Width = (float)value;
					break;
				case 18:
					Height = (float)value;
					break;
				case 19:
					ImagePath = (string)value;
					break;
				case 20:
					CenterRect = (Flash.Geom.Rectangle)value;
					break;
				case 21:
					CenterSize = (float)value;
					break;
				case 22:
					BorderTop = (float)value;
					break;
				case 23:
					BorderRight = (float)value;
					break;
				case 24:
					BorderBottom = (float)value;
					break;
				case 25:
					BorderLeft = (float)value;
					break;
				default:
					// An unknown token at this level throws rather than being passed to the base
					// class.
					throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, (level - 1));
			}
			switch (token)
			{
				case 1:
					return rectangleSizeMode;
				case 2:
					return bitmapWidth;
				case 3:
					return bitmapHeight;
				case 4:
					return bmd;
				case 5:
					return resizedWidth;
				case 6:
					return resizedHeight;
				case 7:
					return imagePath;
				case 8:
					return centerRect;
				case 9:
					return centerSize;
				case 10:
					return borderTop;
				case 11:
					return borderRight;
				case 12:
					return borderBottom;
				case 13:
					return borderLeft;
				case 14:
					return debugDraw;
				case 15:
					return ResizedWidth;
				case 16:
					return ResizedHeight;
				case 17:
					return Width;
				case 18:
					return Height;
				case 19:
					return ImagePath;
				case 20:
					return CenterRect;
				case 21:
					return CenterSize;
				case 22:
					return BorderTop;
				case 23:
					return BorderRight;
				case 24:
					return BorderBottom;
				case 25:
					return BorderLeft;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Synchronized, so the lazy map build and lookup run one caller at a time.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetNineSliceFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (NineSlice.__FastAccessMap == null)
			{
				NineSlice.__FastAccessMap = new Dictionary<FastTokenKey, int>(25) {
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "rectangleSizeMode"), 1
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "bitmapWidth"), 2
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "bitmapHeight"), 3
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "bmd"), 4
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "resizedWidth"), 5
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "resizedHeight"), 6
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "imagePath"), 7
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "centerRect"), 8
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "centerSize"), 9
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "borderTop"), 10
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "borderRight"), 11
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "borderBottom"), 12
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "borderLeft"), 13
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "debugDraw"), 14
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "ResizedWidth"), 15
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "ResizedHeight"), 16
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "Width"), 17
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "Height"), 18
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "ImagePath"), 19
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "CenterRect"), 20
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "CenterSize"), 21
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "BorderTop"), 22
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "BorderRight"), 23
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "BorderBottom"), 24
			},
			{
				new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Drawing.NineSlice", "BorderLeft"), 25
			}
		};
			}

			// Keys not found here are resolved by Control at the next level. Local codes have the
			// level packed into bits 24 and up above the token, so level 1, token 3 gives
			// 0x01000003.
			if (!NineSlice.__FastAccessMap.TryGetValue(fastTokenKey, out int code))
			{
				code = Control.GetFastTokenAtLevel(fastTokenKey, (level + 1));
			}
			else
			{
				code |= (level << 24);
			}

			return code;
		}
		#endregion

		/// <summary>
		/// How the image will be resized. 
		/// </summary>
		private enum RectangleSizeMode
		{
			None = 0,
			CenterRect = 1,
			CenterSize = 2,
			BordersThickness = 3
		}
	}
}
