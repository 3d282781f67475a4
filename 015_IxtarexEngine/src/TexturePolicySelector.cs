using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The native texture loader's policy: how many of the largest mipmap levels it leaves out
	/// when it loads a texture (0 loads them all). Textures already loaded keep their levels.
	/// </summary>
	public static class TexturePolicySelector
	{
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int TexturePolicySelector_GetSkipMipmapLevelCount();

		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void TexturePolicySelector_SetSkipMipmapLevelCount(int value);

		public static int SkipMipmapLevelCount
		{
			get => TexturePolicySelector_GetSkipMipmapLevelCount();
			set => TexturePolicySelector_SetSkipMipmapLevelCount(value);
		}
	}
}
