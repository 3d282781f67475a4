/*
 * An engine component listed in the editor as "Graphics/Sprite Controller Component" that exposes
 * a Validate action under the Validation category. When created, it collects the game object's
 * SpriteGenericComponent instances and its children into lists.
 */
#region Using directives

using Ixtarex.Aspects;
using Ixtarex.Util;
using Ixtarex.Engine;

using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;

using Ixtarex.Sequences;


using Game.Components.Gameplay;
using Game.Components.Graphics;

using Game.Data;
using Game.Utils;
using Component = Ixtarex.Engine.Component;

#endregion

namespace Game.Components.Graphics._2D
{
	[Ixtarex.Sequences.Scriptable]
	[Component("Graphics/Sprite Controller Component", false)]
	[KeepInHeadlessMode(false)]
	public class SpriteControllerComponent : Component
	{
		public override void OnUpdate()
		{
		}

		protected override void OnCreate()
		{
			// Both calls use ToList to take snapshots of the component and child sequences at
			// creation time.
			List<SpriteGenericComponent> 	childrenSpriteGenericCompList = GameObject.AllComponents.OfType<SpriteGenericComponent>().ToList();
			List<GameObject> 				childrenList = GameObject.AllChildren.ToList();
		}

		[Browsable(true), Category("Validation"), Verb( ShowInContext = true )]
		public void Validate()
		{

		}

	}	// End class SpriteControllerComponent
}	// End namespace Game.Components.Graphics._2D
