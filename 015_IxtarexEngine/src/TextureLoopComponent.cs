/*
 * Animates a numbered texture series: a file name such as flame7.tga is turned into the series
 * flame0.tga, flame1.tga and onward, which is loaded whole. Each update wraps the elapsed time to
 * Length, picks the current frame, the next frame and a blend factor, and writes them into the
 * named parameters of every material on the object's material providers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A texture animation loop
	/// </summary>
	[KeepInHeadlessMode(false)]
	[Component("Animation/Texture Loop", false)]
	public class TextureLoopComponent : Component
	{
		/// <summary>
		/// Matches the first run of digits, or the end of the name when it has none, so replacing
		/// one match with {0} yields a format pattern: fire12 becomes fire{0} and smoke becomes
		/// smoke{0}.
		/// </summary>
		private static readonly Regex regex = new Regex("[0-9]+|$");

		private IEnumerable<IMaterialProvider> materialProviders;
		private Time time;
		private List<Texture> textures = new List<Texture>();
		private int currentFrameIndex;
		private int nextFrameIndex;
		private float frameFactor;

		public TextureLoopComponent()
		{
			// OfType is deferred, so the providers are looked up again each time UpdateParameters
			// enumerates them.
			materialProviders = GameObject.Components.OfType<IMaterialProvider>();
		}

		public string TextureParameterName { get; set; }

		public string NextTextureParameterName { get; set; }

		public string FactorParameterName { get; set; }

		private string textureFileName = "";

		/// <summary>Texture file name to loop</summary>
		[FileName("Textures", "*.tga")]
		public string TextureFileName
		{
			get
			{
				return textureFileName;
			}

			set
			{
				if (textureFileName != value)
				{
					textureFileName = value;
					UpdateTexture();
				}
			}
		}

		public Time Length { get; set; }

		public override void OnEditorUpdate()
		{
			// Animates as a preview only while play is stopped.
			if (World.PlayMode == PlayMode.Stopped)
			{
				Update(GameApplication.Instance.ApplicationDeltaTime);
			}
		}

		public override void OnUpdate()
		{
			Update(World.DeltaTime);
		}

		protected override void OnDestroy()
		{
			foreach (Texture t in textures)
			{
				t.Dispose();
			}

			textures.Clear();
		}

		private void Update(Time delta)
		{
			if (Length == Time.Zero)
			{
				time = Time.Zero;
			}
			else
			{
				time += delta;

				// Wraps time into the range from zero up to Length, even when delta spans several
				// loops.
				while (time >= Length)
				{
					time -= Length;
				}
			}

			int count = textures.Count;

			if (count == 0)
			{
				currentFrameIndex = 0;
				nextFrameIndex = 0;
				frameFactor = 0;
			}
			else
			{
				// Example: Length 2 s and 4 frames give 0.5 s steps; at 1.8 s the frame is 3, the
				// next wraps to 0 and the factor is about 0.6.
				Time stepLength = Length / (float)count;
				currentFrameIndex = GameMath.FloorInt(time / stepLength);
				nextFrameIndex = (currentFrameIndex + 1) % count;
				// Holds the fraction of the current step already elapsed, from 0 up to 1.
				frameFactor = time / stepLength - currentFrameIndex;
			}

			UpdateParameters();
		}

		private void UpdateParameters()
		{
			if (textures.Count == 0)
			{
				return;
			}

			foreach (var materialProvider in materialProviders)
			{
				foreach (var mat in materialProvider.Materials)
				{
					// Each parameter is set only when its name is non-empty, so any of the three
					// can be left unused.
					if (!string.IsNullOrEmpty(TextureParameterName))
					{
						mat.GetParameter(TextureParameterName).SetValue(textures[currentFrameIndex]);
					}

					if (!string.IsNullOrEmpty(NextTextureParameterName))
					{
						mat.GetParameter(NextTextureParameterName).SetValue(textures[nextFrameIndex]);
					}

					if (!string.IsNullOrEmpty(FactorParameterName))
					{
						mat.GetParameter(FactorParameterName).SetValue(frameFactor);
					}
				}
			}
		}

		private void UpdateTexture()
		{
			foreach (var t in textures)
			{
				t.Dispose();
			}

			textures.Clear();

			string directoryPath = "";
			string textureNameWithoutExt = "";
			string extension = "";

			if (!string.IsNullOrWhiteSpace(textureFileName))
			{
				directoryPath = System.IO.Path.GetDirectoryName(textureFileName);
				textureNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(textureFileName);
				extension = System.IO.Path.GetExtension(textureFileName);
			}

			string pattern = regex.Replace(textureNameWithoutExt, "{0}", 1);

			pattern = System.IO.Path.Combine(directoryPath, pattern + extension);

			LoadTextures(pattern);
		}

		private void LoadTextures(string pattern)
		{
			textures.Clear();
			int index = 0;

			string filename = string.Format(pattern, index);
			// Loading stops at the first missing index, so a gap in the numbering ends the series
			// and frames beyond it are not loaded.
			while (TalrolinStream.Exists(filename))
			{
				textures.Add(Texture.FromFile(filename, Texture.CreateOptions.CreateMipmaps));
				index++;
				filename = string.Format(pattern, index);
			}
		}
	}
}
