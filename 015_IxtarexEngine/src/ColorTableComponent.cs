/*
 * Owns a texture loaded from a file path, set to linear filtering without mip blending and clamped
 * wrapping, plus a blend Amount in 0..1. Assigning a different path disposes the old texture and
 * loads the new one at once, so Texture always matches the current path or is null.
 */
using System;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
	[Component("Graphics/Post Process/Color Table", false)]
	public class ColorTableComponent : Component
	{
		public ColorTableComponent()
		{
			// Goes through the property so the load runs: the field starts null, so this value
			// always differs and triggers UpdateTexture.
			TextureFileName = "3d/Textures/ColorTables/Standard.tga";
		}

		private string textureFileName;
		[FileName("Textures", "*.tga")]
		public string TextureFileName
		{
			get { return textureFileName; }
			set
			{
				if (textureFileName != value)
				{
					textureFileName = value;
					UpdateTexture();
				}
			}
		}
		private void UpdateTexture()
		{
			// The old texture is released first; if the new path is blank or missing, Texture
			// stays null.
			Texture?.Dispose();
			Texture = null;
			if (!string.IsNullOrWhiteSpace(textureFileName) && TalrolinStream.Exists(textureFileName))
			{
				var texture2D = (Texture2D)Texture.FromFile(textureFileName, Texture.CreateOptions.None);
				Texture = texture2D;
				texture2D.Filter = TextureFilter.LinearMipNone;
				texture2D.WrapMode = TextureWrap.Clamp;
			}
		}

		[Range(0, 1f)]
		public float Amount { get; set; } = 1f;

		public Texture Texture { get; private set; }
	}
}
