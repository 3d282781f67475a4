using System;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Determines what blending operation to use for drawing alpha blended geometry.
	/// Note: in the opengl and directx 9, the operations are limited by the hardware support.
	/// </summary>
	public struct BlendMode
	{
		/// <summary> Whether to use the defined blending mode or to just use the paint() alpha. /// </summary>
		public bool Enabled { get; set; }

		/// <summary> source blend operation. /// </summary>
		public Blend SourceBlend { get; set; }
		/// <summary> destination blend operation. /// </summary>
		public Blend DestBlend { get; set; }
		/// <summary> blending function. /// </summary>
		public BlendFunction Function { get; set; }

		//------------------ STATIC PROPERTIES --------------------

		/// <summary> Opaque firuse where everything is drawn above. /// </summary>
		public static readonly BlendMode Opaque = new BlendMode() { SourceBlend = Blend.One, DestBlend = Blend.Zero, Enabled = false };

		/// <summary> Alpha blend usually used for objects with opacity. /// </summary>
		public static readonly BlendMode Alpha = new BlendMode() { SourceBlend = Blend.SourceAlpha, DestBlend = Blend.InverseSourceAlpha, Enabled = true };

		/// <summary> Additive blending usually used for fire etc. Transparent areas will not overwrite background as they're black. </summary>
		public static readonly BlendMode Additive = new BlendMode() { SourceBlend = Blend.One, DestBlend = Blend.One, Enabled = true };

		/// <summary> Similar to additive but transparent areas appear white. The texture uses premultiplied alpha so the color gets faded by the alpha. </summary>
		public static readonly BlendMode Premultiplied = new BlendMode() { SourceBlend = Blend.One, DestBlend = Blend.InverseSourceAlpha, Enabled = true };

		/// <summary> Similar to additive but the background color gets faded by the foreground strength. </summary>
		public static readonly BlendMode Screen = new BlendMode() { SourceBlend = Blend.One, DestBlend = Blend.InverseSourceColor, Enabled = true };
	}


	/// <summary>
	/// How to use stencil buffer
	/// </summary>
	[FastAccess]
	public struct StencilMode : IFastAccess
	{
		/// <summary> Whether stencil buffer is enabled /// </summary>
		public bool Enabled { get; set; }
		/// <summary> BufferValue func(StencilValue, OtherMask, ThisMask) /// </summary>
		public CompareFunction TestFunction { get; set; }
		/// <summary> Whether to do test only if BufferMask is set. func(StencilValue & BufferMask, OtherMask & ThisMask, ThisMask) /// </summary>
		public UInt32 TestMask { get; set; }
		/// <summary> The mask for writing values when stencil test passes (depth test irrelevant)  Buffer = (Buffer & ~WriteMask) | (StencilValue & WriteMask) </summary>
		public UInt32 WriteMask { get; set; }

		/// <summary> Value for write or test /// </summary>
		public UInt32 Value { get; set; }

		/// <summary> Operation that stencil does if test fails /// </summary>
		public StencilOperation TestFailOperation { get; set; }
		/// <summary> Operation that stencil does if depth test fails /// </summary>
		public StencilOperation DepthFailOperation { get; set; }
		/// <summary> Operation that stencil does if test succeeeds /// </summary>
		public StencilOperation DepthPassOperation { get; set; }

		/// <summary>
		/// Stencil off, all bits tested and written, and every operation Keep. The presets below
		/// start from this and change only what they need.
		/// </summary>
		public static readonly StencilMode Default = new StencilMode()
		{
			Enabled = false,
			TestFunction = CompareFunction.Always,
			TestMask = 0xFFFFFFFF,
			WriteMask = 0xFFFFFFFF,
			Value = 0,
			DepthFailOperation = StencilOperation.Keep,
			DepthPassOperation = StencilOperation.Keep,
			TestFailOperation = StencilOperation.Keep,
		};

		/// <summary>
		/// Some commonly used presets, this setups stencil mode to always write the given bit.
		/// </summary>
		public static StencilMode AlwaysSetBit(int bitIndex, bool bitValue)
		{
			// Both depth outcomes replace, but a failing stencil test keeps the buffer. Since the
			// test is Always, the bit is written for every drawn pixel.
			var sm = Default;
			sm.Enabled = true;
			sm.DepthFailOperation = StencilOperation.Replace;
			sm.DepthPassOperation = StencilOperation.Replace;
			// bitIndex must be 0..31. In C# the shift count is masked to 5 bits, so 32 wraps to
			// bit 0. Index 31 gives a negative int, which the uint cast turns into 0x80000000.
			sm.WriteMask = (uint)(1 << bitIndex);
			// Value only has the masked bit set. For example, bit 3 set gives WriteMask 0x8 and
			// Value 0x8; cleared gives WriteMask 0x8 and Value 0.
			sm.Value = (uint)(bitValue ? (1 << bitIndex) : 0);
			return sm;
		}

		/// <summary>
		/// Some commonly used presets, this setups stencil mode to only write the given bit if depth test passes.
		/// </summary>
		public static StencilMode DepthSetBit(int bitIndex, bool bitValue)
		{
			var sm = Default;
			sm.Enabled = true;
			// Depth failure keeps the Default Keep, so hidden pixels leave the bit unchanged.
			sm.DepthPassOperation = StencilOperation.Replace;
			sm.WriteMask = (uint)(1 << bitIndex);
			sm.Value = (uint)(bitValue ? (1 << bitIndex) : 0);
			return sm;
		}

		/// <summary>
		/// We'll only draw if given bit has a certain value
		/// </summary>
		public static StencilMode TestBit(int bitIndex, bool bitValue)
		{
			var sm = Default;
			sm.Enabled = true;

			// With TestMask 1<<bitIndex, only that bit is compared. Bit 2 expected true passes
			// where (buffer & 4) == 4.
			sm.TestFunction = CompareFunction.Equals;
			sm.TestMask = (uint)(1 << bitIndex);
			// WriteMask stays 0xFFFFFFFF but all operations are Keep, so testing never modifies
			// the buffer.
			sm.Value = (uint)(bitValue ? (1 << bitIndex) : 0); //b01 = where mask is set, must be 1, b00=where mask is set must be 0
			return sm;
		}

		/// <summary>
		/// Called by tokens to set value
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// The struct has no nested members, so any level other than 0 is ignored on set and
			// returns null on get.
			if (level != 0)
				return;
			switch (token)
			{
				// The token numbers must match GetFastValue below. Values must be boxed with the
				// exact type, for example uint for the masks, not int.
				case 1: Enabled = (bool)value; break;
				case 2: TestFunction = (CompareFunction)value; break;
				case 3: TestMask = (uint)value; break;
				case 4: WriteMask = (uint)value; break;
				case 5: Value = (uint)value; break;
				case 6: TestFailOperation = (StencilOperation)value; break;
				case 7: DepthFailOperation = (StencilOperation)value; break;
				case 8: DepthPassOperation = (StencilOperation)value; break;
				default:
					throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Called by tokens to get value
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
				return null;
			switch (token)
			{
				case 1: return Enabled;
				case 2: return TestFunction;
				case 3: return TestMask;
				case 4: return WriteMask;
				case 5: return Value;
				case 6: return TestFailOperation;
				case 7: return DepthFailOperation;
				case 8: return DepthPassOperation;
				default:
					throw new FastAccessException(token);
			}
		}
	}


	/// <summary>
	/// Miscellaneous material states except blend mode.
	/// Making this a single struct insures that values are set in correct order,
	/// and that values are set only when they're changing
	/// and also it avoids setting states redundantly
	/// </summary>
	public struct MaterialStates
	{
		/// <summary>
		/// One flag drives both depth test and depth write. Depth function defaults to LessOrEqual,
		/// polygon mode to Fill, and stencil to disabled.
		/// </summary>
		public MaterialStates(BlendMode blendMode, bool depthEnabled = true, Engine.CullMode cullMode = Engine.CullMode.CullClockwise)
		{
			this.cullMode = cullMode;
			depthTestEnabled = depthEnabled;
			depthWriteEnabled = depthEnabled;
			depthFunction = CompareFunction.LessOrEqual;
			polygonMode = Engine.PolygonMode.Fill;
			this.blendMode = blendMode;
			this.stencil = StencilMode.Default;
		}

		private BlendMode blendMode;
		private StencilMode stencil;
		private Engine.CullMode cullMode;
		private bool depthTestEnabled;
		private bool depthWriteEnabled;
		private CompareFunction depthFunction;
		private Engine.PolygonMode polygonMode;

		public BlendMode BlendMode { get { return this.blendMode; } set { this.blendMode = value; } }
		public StencilMode Stencil { get { return this.stencil; } set { this.stencil = value; } }
		public Engine.CullMode CullMode { get { return this.cullMode; } set { this.cullMode = value; } }
		public bool DepthTestEnabled { get { return this.depthTestEnabled; } set { this.depthTestEnabled = value; } }
		public bool DepthWriteEnabled { get { return this.depthWriteEnabled; } set { this.depthWriteEnabled = value; } }
		public CompareFunction DepthFunction { get { return this.depthFunction; } set { this.depthFunction = value; } }
		public Engine.PolygonMode PolygonMode { get { return this.polygonMode; } set { this.polygonMode = value; } }

		// defaults
		public static readonly MaterialStates Opaque = new MaterialStates(BlendMode.Opaque, true, CullMode.CullClockwise);
		/// <summary>
		/// Alpha disables depth writes but keeps depth testing. Blended surfaces are still hidden
		/// by opaque ones without hiding what is drawn behind them.
		/// </summary>
		public static readonly MaterialStates Alpha = new MaterialStates(BlendMode.Alpha, false, CullMode.CullClockwise) { DepthTestEnabled = true };
	}
}
