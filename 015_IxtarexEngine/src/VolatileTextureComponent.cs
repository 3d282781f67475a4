/*
 * Repeatedly assigns a texture name to a named parameter on every material component found under a
 * path. Updates run in play mode or in the stopped editor, and both share one routine.
 */
using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	[Component("Graphics/Volatile Texture", false)]
	public class VolatileTextureComponent : Component
	{
		public override void OnUpdate()
		{
			if (World.PlayMode != PlayMode.Stopped)
			{
				Update();
			}
		}

		public override void OnEditorUpdate()
		{
			if (World.PlayMode == PlayMode.Stopped)
			{
				Update();
			}
		}

		private void Update()
		{
			// Nothing is written until materials were resolved and both names are non-empty; when
			// they are, the assignment is repeated on every update.
			if (materialComponents != null && !string.IsNullOrEmpty(ParameterName) && !string.IsNullOrEmpty(TextureName))
			{
				foreach (var material in materialComponents)
				{
					material.SetPropertyValue(ParameterName, TextureName);
				}
			}
		}

		public string MaterialPath
		{
			get { return materialPath; }
			set
			{
				if (materialPath != value)
				{
					materialPath = value;
					// Materials are looked up only when the path changes, so materials added later
					// are not picked up until the path is set again.
					materialComponents = GameObject.FindComponents<MaterialComponent>(materialPath);
				}
			}
		}

		public string ParameterName { get; set; }

		public string TextureName { get; set; }

		private string materialPath;
		private IEnumerable<MaterialComponent> materialComponents;
	}
}
