using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public partial class RenderTarget : IDisposable, INativeReference
	{
		/// <summary>
		/// Bit values for the attachment kind passed to the native texture and pixel calls. Depth
		/// is 0 and DepthStencil is Stencil|Color numerically, so these values are compared as
		/// whole values and must not be tested as flags.
		/// </summary>
		public enum AttachmentType
		{
			Depth		= 0 << 0,
			Stencil		= 1 << 0,
			Color		= 1 << 1,
			DepthStencil= (1 << 0) | (1 << 1),
			/// <summary>
			/// None sits outside the bit range so it can never collide with a combination of the
			/// other bits.
			/// </summary>
			None		= 255
		};

		/// <summary>
		/// Result of the underlying RenderTarget initialization.
		/// </summary>
		public enum InitResult
		{
			Ok,	// render target successfully created		
			SeparateDepthStencil,	// render target created but depth and stencil are two separate attachments	
			Failed	// render target initialization failed, probably the choose pixel format or hw configuration is not supported		
		}

		/// <summary>
		/// Should the y be flipped as it is read.
		/// Automatically determines whether to flip correctly
		/// </summary>
		public enum FlipOp
		{
			/// <summary>
			/// Automatic Flip Operation
			/// </summary>
			Auto                = 0
			
			/// <summary>
			/// Manual Flip
			/// </summary>
			/// <remarks>
			/// The texture will be forcibly flipped
			/// </remarks>
			,Flip               = 1
			
			/// <summary>
			/// Manual Flip
			/// </summary>
			/// <remarks>
			/// The texture not be flipped
			/// </remarks>
			,NoFlip = 2
		};

		/// <summary>
		/// Read-only view over the native color attachments. Each access asks the native side
		/// again, so nothing is cached and Count always reflects the current target.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct ColorTextureCollection : IReadOnlyList<Texture>
		{
			RenderTarget target;

			public ColorTextureCollection(RenderTarget target)
			{
				this.target = target;
			}

			public Texture this[int index]
			{
				get
				{
					// The screen target has no color textures, so indexing returns null instead of
					// calling the native side.
					if (target.IsScreenTarget)
						return null;
					// The false flag passed to Texture.FromHandle is the same one the ColorTexture
					// and DepthTexture properties pass.
					return Texture.FromHandle(target.GetTexture_private((int)AttachmentType.Color, index), false);
				}
			}

			public int Count
			{
				get
				{
					return target.GetColorAttachmentCount_private();
				}
			}

			public IEnumerator<Texture> GetEnumerator()
			{
				// For the screen target the enumeration is empty even though Count still asks the
				// native side, so Count and the enumerated items can disagree.
				if (target.IsScreenTarget)
					yield break;
				// Count is read once, so attachments added during enumeration are not visited.
				int count = Count;
				for(int i = 0; i < count; i++)
				{
					yield return Texture.FromHandle(target.GetTexture_private((int)AttachmentType.Color, i), false);
				}
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}


		/// <summary>
		/// Key for the pool. Two requests share free targets only when size, every color format in
		/// order, depth format and options all match.
		/// </summary>
		struct RenderTargetInfo : IEquatable<RenderTargetInfo>
		{
			public int Width;
			public int Height;
			public PixelFormat[] Formats;
			public DepthFormat DepthFormat;
			public RenderTargetOptions Options;

			/// <summary>
			/// Hash over the same fields Equals compares, including each format in order, so equal
			/// keys always hash alike. For example, formats [A,B] and [B,A] give different keys.
			/// </summary>
			public override int GetHashCode()
			{
				int result = 17;
				result = result * 23 + Width.GetHashCode();
				result = result * 23 + Height.GetHashCode();
				// Folding in the length first keeps [A] and [A,A] apart even before the elements
				// are mixed in.
				result = result * 23 + Formats.Length.GetHashCode();
				for(int i = 0; i < Formats.Length; i++)
				{
					result = result * 23 + Formats[i].GetHashCode();
				}
				result = result * 23 + DepthFormat.GetHashCode();
				result = result * 23 + Options.GetHashCode();
				return result;
			}

			public override bool Equals(object obj)
			{
				return obj is RenderTargetInfo && Equals((RenderTargetInfo)obj);
			}

			public bool Equals(RenderTargetInfo other)
			{
				// The length check short-circuits before SequenceEqual. A null Formats array
				// throws here, so keys must always carry an array.
				return Width == other.Width && Height == other.Height && DepthFormat == other.DepthFormat &&  Options == other.Options
					&& Formats.Length == other.Formats.Length && Formats.SequenceEqual(other.Formats);
			}
		};
		/// <summary>
		/// Free-list entry: FrameCount counts cleanup passes the target has spent unused.
		/// </summary>
		struct FreeRenderTargetInfo
		{
			public RenderTarget Target;
			public int FrameCount;
			/// <summary>
			/// Returns a copy because the struct sits in a List by value; editing the indexed
			/// element in place would change only a temporary.
			/// </summary>
			public FreeRenderTargetInfo WithFrameCount(int count)
			{
				return new FreeRenderTargetInfo{ Target = Target, FrameCount = count };
			}
		};

		/// <summary>
		/// The pool is plain Dictionary and HashSet with no locking, so pooled get and release must
		/// stay on one thread.
		/// </summary>
		static Dictionary<RenderTargetInfo, List<FreeRenderTargetInfo>> freeTargets = new Dictionary<RenderTargetInfo, List<FreeRenderTargetInfo>>();
		static HashSet<RenderTarget> usedTargets = new HashSet<RenderTarget>();

		ResourceHandle resourceHandle;

		Texture colorTexture;
		Texture depthTexture;
		BlitTextureOptions forceOptions = BlitTextureOptions.None;

		bool isScreenTarget = false;

		AttachmentType depthType;
		bool hasDepthTexture = false;

		RenderTargetInfo pooledInfo;

		/// <summary>
		/// If a Render Target isn't used in two consecutive frames then it won't be reused.
		/// </summary>
		/// <remarks>
		/// This stops old frames holding onto memory that isn't needed.
		/// </remarks>
		const int cleanFrameCount = 1;

		/// <summary>
		/// The cached texture wrappers are disposed before the handle is released so they never
		/// outlive this target's registration.
		/// </summary>
		void OnDispose(bool disposing)
		{
			if (colorTexture != null)
			{
				colorTexture.Dispose();
				colorTexture = null;
			}
			if (depthTexture != null)
			{
				depthTexture.Dispose();
				depthTexture = null;
			}
			// The resource handle is released only on an explicit Dispose, not from the finalizer
			// path. The screen target has none.
			if (disposing && !isScreenTarget)
				resourceHandle.Release();
			RenderTarget removed;
			// Unregisters from the native-pointer map. Reading Self throws once the pointer is
			// cleared, so this must run before CloseHandle, which Dispose2 preserves.
			nativeTargets.TryRemove(((INativeReference)this).Self, out removed);
		}
	}

	#region Public
	public partial class RenderTarget
	{
		/// <summary>
		/// Single-format shorthand; wraps the format and name in one-element arrays.
		/// </summary>
		public RenderTarget(int width, int height, PixelFormat pixelFormat, DepthFormat depthFormat = DepthFormat.None, RenderTargetOptions options = RenderTargetOptions.None, string colorTextureName = null)
			: this(width, height, new PixelFormat[] { pixelFormat }, depthFormat, options, new string[] { colorTextureName })
		{
		}
		public RenderTarget(int width, int height, PixelFormat[] pixelFormats, DepthFormat depthFormat = DepthFormat.None, RenderTargetOptions options = RenderTargetOptions.None, string[] colorTextureNames = null)
			: this(width, height, pixelFormats, null, null, depthFormat, options, colorTextureNames)
		{
		}

		/// <summary>
		/// One color attachment per format, each with its load and store operation (the renderer's
		/// default where the arrays are null) and texture name. Throws GraphicsException when the
		/// renderer cannot make the target.
		/// </summary>
		public RenderTarget(int width, int height, PixelFormat[] pixelFormats, RenderTargetLoadOp[] loadOps, RenderTargetStoreOp[] storeOps, DepthFormat depthFormat, RenderTargetOptions options, string[] colorTextureNames)
		{
			MyConstructNative();
			var formats = pixelFormats.Select(Texture.ToGlitchFormat).ToArray();
			var names = new IntPtr[pixelFormats.Length];
			for (int i = 0; colorTextureNames != null && i < names.Length && i < colorTextureNames.Length; i++)
				names[i] = colorTextureNames[i] == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUTF8(colorTextureNames[i]);
			bool depthAsTexture = (options & RenderTargetOptions.DepthTexture) != 0;
			InitResult result;
			unsafe
			{
				fixed (glitch.video.E_PIXEL_FORMAT* formatsPointer = formats)
				fixed (RenderTargetLoadOp* loadOpsPointer = loadOps)
				fixed (RenderTargetStoreOp* storeOpsPointer = storeOps)
				fixed (IntPtr* namesPointer = names)
				{
					result = Init_private(width, height, (IntPtr)formatsPointer, (IntPtr)loadOpsPointer, (IntPtr)storeOpsPointer, formats.Length, (int)depthFormat,
						(IntPtr)namesPointer, depthAsTexture, (options & RenderTargetOptions.Mipmaps) != 0,
						(options & RenderTargetOptions.CanRead) != 0, (options & RenderTargetOptions.CubeMap) != 0);
				}
			}
			foreach (var name in names)
				Marshal.FreeCoTaskMem(name);
			if (result == InitResult.Failed)
				throw new GraphicsException("The render target " + width + "x" + height + " could not be created.");

			if (depthFormat == DepthFormat.None)
				depthType = AttachmentType.None;
			else if (result == InitResult.SeparateDepthStencil || (depthFormat != DepthFormat.Depth24Stencil8 && depthFormat != DepthFormat.Depth32fStencil8))
				depthType = AttachmentType.Depth;
			else
				depthType = AttachmentType.DepthStencil;
			hasDepthTexture = depthAsTexture && depthFormat != DepthFormat.None;
			resourceHandle = ResourceHandle.Create("RenderTarget");
		}

		/// <summary>
		/// Creates a target that draws into one cube face and mip level of another target's
		/// texture.
		/// </summary>
		public RenderTarget(RenderTarget target, TextureCubeFace face = TextureCubeFace.PositiveX, int mipmapLevel = 0, bool shareDepthStencil = true)
		{
			MyConstructNative();
			Init_private(((INativeReference)target).Self, face.ToInt(), mipmapLevel, shareDepthStencil);
			resourceHandle = ResourceHandle.Create("RenderTarget");
		}
		/// <summary>
		/// The face array is pinned so its address stays fixed while the native Init reads it. It
		/// is freed only after the native call returns.
		/// </summary>
		public RenderTarget(RenderTarget target, TextureCubeFace[] faces, int mipmapLevel)
		{
			int[] faceInts = new int[faces.Length];
			
			int i = 0;
			foreach(var face in faces)
			{
				// Faces are stored in input order; for example, [NegativeY, PositiveX] sends two
				// ints in that order with a count of 2.
				faceInts[i++] = face.ToInt();
			}

			GCHandle handle = GCHandle.Alloc(faceInts, GCHandleType.Pinned);
			IntPtr ptr = handle.AddrOfPinnedObject();

			MyConstructNative();
			Init_private(((INativeReference)target).Self, ptr, faceInts.Length, mipmapLevel);
			resourceHandle = ResourceHandle.Create("RenderTarget");

			handle.Free();
		}
		/// <summary>
		/// Creates an antialiased target bound to the given target.
		/// </summary>
		public RenderTarget(RenderTarget target, AntialiasingSetting setting)
		{
			MyConstructNative();
			Init_private(((INativeReference)target).Self, setting.ToInt());
			resourceHandle = ResourceHandle.Create("RenderTarget");
		}

		/// <summary>
		/// Maps a native pointer back to its managed wrapper. Returns null when the pointer is
		/// unknown or its wrapper has been disposed.
		/// </summary>
		internal static RenderTarget GetFromNative(IntPtr handle)
		{
			RenderTarget result = null;
			nativeTargets.TryGetValue(handle, out result);
			return result;
		}
			
		/// <summary>
		/// Sets the depth attachment of this render target to be the same as the provided target.
		/// </summary>
		/// <remarks>
		/// This can be useful for preserving depth information between render targets.
		/// </remarks>
		/// <param name="other">The render target to share depth with.</param>
		public void ShareDepthFrom(RenderTarget other)
		{
			// A null argument detaches shared depth: the native side gets a zero pointer and the
			// depth texture is reported as absent.
			if (other == null)
			{
				ShareDepthFromTarget_private(IntPtr.Zero);
				hasDepthTexture = false;
				depthType = AttachmentType.None;
				return;
			}
			ShareDepthFromTarget_private(((INativeReference)other).Self);
			// The managed depth flags are copied too, so DepthTexture looks up the same attachment
			// type the other target uses. A DepthTexture wrapper already cached is not refreshed.
			hasDepthTexture = other.hasDepthTexture;
			depthType = other.depthType;
		}

		/// <summary>
		/// To distinguish between render targets that represent the screen buffer and other ones.
		/// </summary>
		public static RenderTarget ScreenRenderTarget
		{
			get; internal set;
		}

		/// <summary>
		/// Screen targets skip the resource handle, and every path that edits the viewport or
		/// returns textures returns early for them.
		/// </summary>
		internal RenderTarget(int displayId = 0)
		{
			isScreenTarget = true;
			MyConstructNative(displayId);
		}

		public Texture ColorTexture
		{
			get
			{
				// The wrapper is created once and cached; OnDispose disposes it.
				if(colorTexture == null)
				{
					colorTexture = IsScreenTarget ? null : Texture.FromHandle(GetTexture_private((int)AttachmentType.Color, 0), false);
				}
				return colorTexture;
			}
		}
		public IReadOnlyList<Texture> ColorTextures
		{
			get
			{
				// A new lightweight view is returned on each call; it holds only a reference to
				// this target.
				return new ColorTextureCollection(this);
			}
		}

		public Texture DepthTexture
		{
			get
			{
				if (depthTexture == null)
				{
					// Without a depth texture, or on the screen target, the result is null.
					// Because null is not cached, the native side is asked again on the next
					// access.
					depthTexture = IsScreenTarget || !hasDepthTexture ? null : Texture.FromHandle(GetTexture_private((int)depthType, 0), false);
				}
				return depthTexture;
			}
		}

		public AxisBox2 Viewport
		{
			get { return GetViewport_private(); }
			set
			{
				// Assignment is ignored for the screen target, whose viewport stays under native
				// control.
				if (IsScreenTarget)
					return;
				SetViewport_private(value);
			}
		}
		public void SetFullViewport()
		{
			if(IsScreenTarget)
				return;
			// Covers (0,0) to (Width,Height). For example, a 1280x720 target gets the box from
			// (0,0) to (1280,720).
			SetViewport_private(AxisBox2.FromPoints(Vector2.Zero, new Vector2(Width, Height)));
		}
		public AxisBox2 Scissor
		{
			get { return GetScissor_private(); }
			set { SetScissor_private(value); }
		}

		/// <summary>
		/// Saves the texture to a file.
		/// </summary>
		/// <param name="fileName">The file path where the image should be saved</param>
		/// <param name="pixelFormat">The format to read the texture in before saving</param>
		public void SaveToFile(string fileName, PixelFormat pixelFormat = PixelFormat.RGB)
		{
			// Blocks until the render context has finished the save. Calling this from the render
			// thread itself can deadlock, depending on how the Send option dispatches.
			SaveToFileAsync(fileName, pixelFormat).Wait();
		}

		public Task SaveToFileAsync(string fileName, PixelFormat pixelFormat = PixelFormat.RGB)
		{
			// The save runs on the render context so that native GPU reads happen on its thread.
			return GameApplication.Instance.RenderContext.Run(() => {
				SaveToFile_private(fileName, (byte)Texture.ToGlitchFormat(pixelFormat));
			}, SynchronizationContextRunOption.Send);
		}

		/// <summary>
		/// Forced where possible to run within the render thread
		/// </summary>
		internal bool ForceParallel
		{
			get
			{
				// forceOptions is ORed into every blit and also chooses the thread mode for Clear.
				return (forceOptions & BlitTextureOptions.Parallel) != 0;
			}
			set
			{
				if (value)
					forceOptions |= BlitTextureOptions.Parallel;
				else
					forceOptions &= ~BlitTextureOptions.Parallel;
			}
		}

		public void BlitTexture(Texture texture0, Material material, BlitTextureOptions options = BlitTextureOptions.None)
		{
			// forceOptions is applied here and again in the overload that finishes the call; ORing
			// twice gives the same result.
			BlitTexture(texture0, null, null, material, options | forceOptions);
		}

		public void BlitTexture(Texture texture0, Texture texture1, Material material, BlitTextureOptions options = BlitTextureOptions.None)
		{
			BlitTexture(texture0, texture1, null, material, options | forceOptions);
		}

		public void BlitTexture(Texture texture0, Texture texture1, Texture texture2, Material material, BlitTextureOptions options = BlitTextureOptions.None)
		{
			// The extra textures must be bound before the blit so the material samples them during
			// this draw.
			BindTextures(material, texture1, texture2);
			BlitTexture_private(texture0.Handle, material.Handle, options | forceOptions);
		}

		public void BlitTexture(Texture texture0, RectInt sourceRect, RectInt destRect, Material material, BlitTextureOptions options = BlitTextureOptions.None)
		{
			BlitTexture(texture0, null, null, sourceRect, destRect, material, options | forceOptions);
		}

		public void BlitTexture(Texture texture0, Texture texture1, RectInt sourceRect, RectInt destRect, Material material, BlitTextureOptions options = BlitTextureOptions.None)
		{
			BlitTexture(texture0, texture1, null, sourceRect, destRect, material, options | forceOptions);
		}

		public void BlitTexture(Texture texture0, Texture texture1, Texture texture2, RectInt sourceRect, RectInt destRect, Material material, BlitTextureOptions options = BlitTextureOptions.None)
		{
			BindTextures(material, texture1, texture2);
			BlitTexture_private(texture0.Handle, sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height, destRect.X, destRect.Y, destRect.Width, destRect.Height, material.Handle, options | forceOptions);
		}

		/// <summary>
		/// Sets the material parameters texture1/texture2 and their texel sizes. For example, a
		/// 256x128 texture gives a texel size of (1/256, 1/128). Null textures leave earlier
		/// parameter values in place.
		/// </summary>
		static void BindTextures(Material material, Texture texture1, Texture texture2)
		{
			if(texture1 != null)
			{
				material.GetParameter("texture1").SetValue(texture1);
				material.GetParameter("texture1TexelSize").SetValue(Vector2.One / new Vector2(texture1.Width, texture1.Height));
			}

			if(texture2 != null)
			{
				material.GetParameter("texture2").SetValue(texture2);
				material.GetParameter("texture2TexelSize").SetValue(Vector2.One / new Vector2(texture2.Width, texture2.Height));
			}
		}

		public void BlitTexture(Material material, BlitTextureOptions options = BlitTextureOptions.None)
		{
			BlitTexture_private(material.Handle, options | forceOptions);
		}

		public void Clear(ClearBufferBit clearBuffers = ClearBufferBit.All)
		{
			GraphicsSystem graphics = GameApplication.Instance.GetSystem< GraphicsSystem >();
			// Binding the target with the clear bits is what clears it; Parallel in forceOptions
			// switches the clear to parallel mode.
			graphics.SetRenderTarget(this, ((forceOptions & BlitTextureOptions.Parallel) != 0) ? GraphicsSystem.ThreadMode.Parallel : GraphicsSystem.ThreadMode.Immediate, clearBuffers);
		}

		public void Clear(Color clearColor, ClearBufferBit clearBuffers = ClearBufferBit.All)
		{
			GraphicsSystem graphics = GameApplication.Instance.GetSystem< GraphicsSystem >();
			graphics.SetRenderTarget(this, ((forceOptions & BlitTextureOptions.Parallel) != 0) ? GraphicsSystem.ThreadMode.Parallel : GraphicsSystem.ThreadMode.Immediate, clearColor, clearBuffers);
		}

		public void Clear(Func<GraphicsSystem.RenderPassState, GraphicsSystem.RenderPassState> renderPassStateTweaker, ClearBufferBit clearBuffers = ClearBufferBit.All)
		{
			// A null tweaker falls back to the plain clear.
			if(renderPassStateTweaker == null)
			{
				Clear(clearBuffers);
				return;
			}
			GraphicsSystem graphics = GameApplication.Instance.GetSystem< GraphicsSystem >();
			// The tweaker receives a copy of the post-process pass state, so its changes do not
			// modify the shared state.
			graphics.SetRenderTarget(this, ((forceOptions & BlitTextureOptions.Parallel) != 0) ? GraphicsSystem.ThreadMode.Parallel : GraphicsSystem.ThreadMode.Immediate,
				renderPassStateTweaker(graphics.CopyCurrentRenderPassState(graphics.PostProcessManager.RenderPassState)), clearBuffers);
		}

		/// <summary>
		/// Read the pixels from a Render Target
		/// </summary>
		/// <remarks>
		/// Parameters:
		/// <list type="">
		/// <item><paramref name="index"/> must be between [0,<see cref="GetColorAttachmentCount"/>)</item>
		/// <item>If <paramref name="format"/> and <paramref name="pixels"/> are incompatible then this call will fail</item>
		/// <item>There must be <see cref="GetSizeInBytes"/>(attachment, index, format) free from <paramref name="pixels"/></item>
		/// <item>If <paramref name="flip"/> is set to <see cref="FlipOp.Auto"/> Flip will be automatically determined</item>
		/// </list>
		/// </remarks>
		/// <param name="a">Attachment Type to read</param>
		/// <param name="pixels">Buffer to read from</param>
		/// <param name="index">Index of the attachment to get (for Color Only)</param>
		/// <param name="format">Format to read data in</param>
		/// <param name="flip">If the Render Target should be flipped</param>
		/// <returns>True if data read and transfered to <paramref name="pixels"/> otherwise false</returns>
		public bool ReadPixels(AttachmentType a, IntPtr pixels, int index = 0, PixelFormat format = PixelFormat.RGBA, FlipOp flip = FlipOp.Auto)
		{
			int stride;
			return ReadPixels(a, pixels, out stride, index, format, flip);
		}
		/// <summary>
		/// Read the pixels from a Render Target
		/// </summary>
		/// <remarks>
		/// Parameters:
		/// <list type="">
		/// <item><paramref name="index"/> must be between [0,<see cref="GetColorAttachmentCount"/>)</item>
		/// <item>If <paramref name="format"/> and <paramref name="pixels"/> are incompatible then this call will fail</item>
		/// <item>There must be <see cref="GetSizeInBytes"/>(attachment, index, format) free from <paramref name="pixels"/></item>
		/// <item>If <paramref name="flip"/> is set to <see cref="FlipOp.Auto"/> Flip will be automatically determined</item>
		/// </list>
		/// </remarks>
		/// <param name="a">Attachment Type to read</param>
		/// <param name="pixels">Buffer to read from</param>
		/// <param name="stride">Bytes Per Row read returned</param>
		/// <param name="index">Index of the attachment to get (for Color Only)</param>
		/// <param name="format">Format to read data in</param>
		/// <param name="flip">If the Render Target should be flipped</param>
		/// <returns>True if data read and transfered to <paramref name="pixels"/> otherwise false</returns>
		public bool ReadPixels(AttachmentType a, IntPtr pixels, out int stride, int index = 0, PixelFormat format = PixelFormat.RGBA, FlipOp flip = FlipOp.Auto)
		{
			// The native call returns a negative number on failure; otherwise the returned count
			// is reported as the stride.
			int numBytesCopied = ReadPixels_private(a, index, (byte)Texture.ToGlitchFormat(format), flip, pixels);

			stride = numBytesCopied;

			return numBytesCopied >= 0;
		}

		/// <summary>
		/// Read the pixels from a Render Target
		/// </summary>
		/// <remarks>
		/// Parameters:
		/// <list type="">
		/// <item><paramref name="index"/> must be between [0,<see cref="GetColorAttachmentCount"/>)</item>
		/// <item>If <paramref name="format"/> and <paramref name="pixels"/> are incompatible then this call will fail</item>
		/// <item>There must be <see cref="GetSizeInBytes"/>(attachment, index, format) free from <paramref name="pixels"/></item>
		/// <item>If <paramref name="flip"/> is set to <see cref="FlipOp.Auto"/> Flip will be automatically determined</item>
		/// </list>
		/// </remarks>
		/// <param name="a">Attachment Type to read</param>
		/// <param name="pixels">Buffer to read from</param>
		/// <param name="index">Index of the attachment to get (for Color Only)</param>
		/// <param name="format">Format to read data in</param>
		/// <param name="flip">If the Render Target should be flipped</param>
		/// <returns>True if data read and transfered to <paramref name="pixels"/> otherwise false</returns>
		public bool ReadPixels(AttachmentType a, Array pixels, int index = 0, PixelFormat format = PixelFormat.RGBA, FlipOp flip = FlipOp.Auto)
		{
			int stride;
			return ReadPixels(a, pixels, out stride, index, format, flip);
		}

		/// <summary>
		/// Read the pixels from a Render Target
		/// </summary>
		/// <remarks>
		/// Parameters:
		/// <list type="">
		/// <item><paramref name="index"/> must be between [0,<see cref="GetColorAttachmentCount"/>)</item>
		/// <item>If <paramref name="format"/> and <paramref name="pixels"/> are incompatible then this call will fail</item>
		/// <item>There must be <see cref="GetSizeInBytes"/>(attachment, index, format) free from <paramref name="pixels"/></item>
		/// <item>If <paramref name="flip"/> is set to <see cref="FlipOp.Auto"/> Flip will be automatically determined</item>
		/// </list>
		/// </remarks>
		/// <param name="a">Attachment Type to read</param>
		/// <param name="pixels">Buffer to read from</param>
		/// <param name="stride">Bytes Per Row read returned</param>
		/// <param name="index">Index of the attachment to get (for Color Only)</param>
		/// <param name="format">Format to read data in</param>
		/// <param name="flip">If the Render Target should be flipped</param>
		/// <returns>True if data read and transfered to <paramref name="pixels"/> otherwise false</returns>
		public bool ReadPixels(AttachmentType a, Array pixels, out int stride, int index = 0, PixelFormat format = PixelFormat.RGBA, FlipOp flip = FlipOp.Auto)
		{
			// The array stays pinned only for the duration of the native read.
			using (PinnedPointer buffer = new PinnedPointer(pixels))
				return ReadPixels(a, (IntPtr)buffer, out stride, index, format, flip);
		}


		/// <summary>
		/// Read the pixels from a Render Target
		/// </summary>
		/// <remarks>
		/// Parameters:
		/// <list type="">
		/// <item><paramref name="index"/> must be between [0,<see cref="GetColorAttachmentCount"/>)</item>
		/// </list>
		/// </remarks>
		/// <param name="a">Attachment Type to read</param>
		/// <param name="index">Index of the attachment to get (for Color Only)</param>
		/// <param name="format">Format to read data in</param>
		/// <param name="flip">If the Render Target should be flipped</param>
		/// <returns>Buffer containing the pixels read or null if data could not be read.</returns>
		public byte[] ReadPixels(AttachmentType a, int index = 0, PixelFormat format = PixelFormat.RGBA, FlipOp flip = FlipOp.Auto)
		{
			int stride;
			return ReadPixels(a, out stride, index, format, flip);
		}

		/// <summary>
		/// Read the pixels from a Render Target
		/// </summary>
		/// <remarks>
		/// Parameters:
		/// <list type="">
		/// <item><paramref name="index"/> must be between [0,<see cref="GetColorAttachmentCount"/>)</item>
		/// </list>
		/// </remarks>
		/// <param name="a">Attachment Type to read</param>
		/// <param name="stride">Bytes Per Row</param>
		/// <param name="index">Index of the attachment to get (for Color Only)</param>
		/// <param name="format">Format to read data in</param>
		/// <param name="flip">If the Render Target should be flipped</param>
		/// <returns>Buffer containing the pixels read or null if data could not be read.</returns>
		public byte[] ReadPixels(AttachmentType a, out int stride, int index = 0, PixelFormat format = PixelFormat.RGBA, FlipOp flip = FlipOp.Auto)
		{
			// A size of 0 means the attachment cannot be read in this format, so stride is set to
			// -1 and null is returned without allocating.
			int size = GetSizeInBytes_private(a, index, (byte)Texture.ToGlitchFormat(format));
			if(size == 0)
			{
				stride = -1;
				return null;
			}
			byte[] buffer = new byte[size];
			if(ReadPixels(a, buffer, out stride, index, format, flip))
				return buffer;
			return null;
		}

		public bool HasDepthTexture { get { return hasDepthTexture; } }
		public int Width { get { return GetWidth_private(); } }
		public int Height { get { return GetHeight_private(); } }
		public bool IsScreenTarget { get { return isScreenTarget; } }

		public PixelFormat GetPixelFormat(AttachmentType a, int index = 0)
		{
			// The native int is narrowed to a byte before it is converted to the engine's pixel
			// format.
			return Texture.FromGlitchFormat((glitch.video.E_PIXEL_FORMAT)(byte)(GetPixelFormat_private(a, index)));
		}
		#endregion

		#region Pooled Render Targets
		/// <summary>
		/// Single-format shorthand for the pooled lookup.
		/// </summary>
		public static RenderTarget GetPooledTarget(int width, int height, PixelFormat pixelFormat = PixelFormat.RGBA, DepthFormat depthFormat = DepthFormat.None, RenderTargetOptions options = RenderTargetOptions.None)
		{
			return GetPooledTarget(width, height, new PixelFormat[] { pixelFormat }, depthFormat, options);
		}

		public static RenderTarget GetPooledTarget(int width, int height, PixelFormat[] pixelFormats, DepthFormat depthFormat = DepthFormat.None, RenderTargetOptions options = RenderTargetOptions.None)
		{
			// The formats are cloned so a caller who later edits its own array cannot change a key
			// already stored in the pool.
			RenderTargetInfo targetInfo = new RenderTargetInfo { Width = width, Height = height, Formats = (PixelFormat[])pixelFormats.Clone(), DepthFormat = depthFormat, Options = options };
			List<FreeRenderTargetInfo> freeList;
			freeTargets.TryGetValue(targetInfo, out freeList);
			RenderTarget target = null;
			if (freeList != null && freeList.Count > 0)
			{
				// The most recently released target is reused first, and removing from the end is
				// cheap.
				target = freeList[freeList.Count - 1].Target;
				freeList.RemoveAt(freeList.Count - 1);
			}
			else
			{
				target = new RenderTarget(width, height, pixelFormats, depthFormat, options);
				// pooledInfo is set only on newly created targets. A reused target already carries
				// the key it was found under.
				target.pooledInfo = targetInfo;
			}
			usedTargets.Add(target);
			return target;
		}

		public static void ReleasePooledTarget(RenderTarget target)
		{
			if (target == null)
				return;
			// Releasing a target twice, or one that never came from the pool, throws, so a target
			// never appears in a free list twice.
			if (!usedTargets.Contains(target))
				throw new InvalidOperationException("Can't release an unpooled render target.");
			List<FreeRenderTargetInfo> freeList;
			RenderTargetInfo info = target.pooledInfo;
			if (!freeTargets.TryGetValue(info, out freeList))
			{
				freeList = new List<FreeRenderTargetInfo>();
				freeTargets.Add(info, freeList);
			}
			// A released target starts its idle count at 0.
			freeList.Add(new FreeRenderTargetInfo { Target = target, FrameCount = 0 });
			usedTargets.Remove(target);
		}

		/// <summary>
		/// Disposes only free targets; targets in use stay tracked in usedTargets.
		/// </summary>
		public static void ClearPooledTargets()
		{
			foreach (var kvp in freeTargets)
			{
				foreach (var targetInfo in kvp.Value)
				{
					targetInfo.Target.Dispose();
				}
			}
			freeTargets.Clear();
		}


		static List<RenderTargetInfo> cleanupList = new List<RenderTargetInfo>();

		static HashSet<int> handles = new HashSet<int>();

		/// <summary>
		/// Finds and cleans up any render targets that have not been used for a set frame count.
		/// </summary>
		/// <param name="handle">The handle of the caller</param>
		public static void CleanUnusedPooledTargets(int handle)
		{
			// Cleanup runs only when a handle seen since the last pass calls again. With several
			// callers, one pass runs per round of calls instead of once per caller.
			if (handles.Contains(handle))
			{
				handles.Clear();
				// increase the cleanliness frame counter for each target, releasing them if required
				foreach (var kvp in freeTargets)
				{
					List<FreeRenderTargetInfo> list = kvp.Value;
					if (list == null)
						cleanupList.Add(kvp.Key);
					// Iterating backwards keeps indices valid while entries are removed. With
					// cleanFrameCount = 1, a target is kept through one pass, then disposed on the
					// second pass if it is still unused.
					for (int i = list.Count - 1; i >= 0; i--)
					{
						if (list[i].FrameCount >= cleanFrameCount)
						{
							list[i].Target.Dispose();
							list.RemoveAt(i);
						}
						else
							list[i] = list[i].WithFrameCount(list[i].FrameCount + 1);
					}
					// Empty lists are collected and removed after the loop, because the dictionary
					// cannot be changed while it is being enumerated.
					if (list.Count == 0)
						cleanupList.Add(kvp.Key);
				}
				foreach (var targetInfo in cleanupList)
				{
					freeTargets.Remove(targetInfo);
				}
				cleanupList.Clear();
			}
			else
				handles.Add(handle);
		}
		#endregion
	}
}
