/*
 * Keeps one text-to-texture renderer per material for plate text. While active, it listens to the
 * customization map and unmap events. The first map of a material builds its renderer, later maps
 * only change the text, and an unmap drops the material's entry.
 */
using Ixtarex.Engine;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Drawing;
using static Game.Components.PlayerProfile.CustomizationComponent;

namespace UserInterface.Components.Generic
{
	[KeepInHeadlessMode(false)]
	public class DisplayObjectTextureManager : Component
	{
		/// <summary>
		/// Keyed by material component, so a repeated map for one material reuses its renderer and
		/// never adds a duplicate key.
		/// </summary>
		private Dictionary<MaterialComponent, DisplayTextToTexture> PlateTextures = new Dictionary<MaterialComponent, DisplayTextToTexture>();

		public DisplayObjectTextureManager() {}

		public override void OnActivate()
		{
			base.OnActivate();
			CarCustomization.MapPlateTextToMaterial += CreatePlateTexture;
			CarCustomization.UnMapPlateTextToMaterial += ReleasePlateTexture;
		}
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			// Unsubscribing mirrors OnActivate, so a later reactivation does not attach each
			// handler a second time.
			CarCustomization.MapPlateTextToMaterial -= CreatePlateTexture;
			CarCustomization.UnMapPlateTextToMaterial -= ReleasePlateTexture;
		}

		public void CreatePlateTexture(MaterialComponent mat, string matParam, string textStr)
		{
			if (PlateTextures.Keys.Contains(mat))
			{
				var dt = PlateTextures[mat];
				dt.Text = textStr;
			}
			else
			{
				var dt = new DisplayTextToTexture(mat.Material, new Ixtarex.Engine.Vector2(512, 128), 40, "rajdhani_semibold", textStr, false, true, 0u, matParam);
				PlateTextures.Add(mat, dt);
			}
		}

		public void ReleasePlateTexture(MaterialComponent mat)
		{
			if (PlateTextures.Keys.Contains(mat))
			{
				PlateTextures.Remove(mat);
			}
		}
	}
}
