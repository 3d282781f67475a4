using System;
using Ixtarex.Templates;

namespace Ixtarex.Engine.Templates
{
	/// <summary>
	/// Builds components from templates on the game object that is the current instance of the
	/// context (the template's parent node), named after their node. Their lifecycle is left to the
	/// game object's FinishCreate.
	/// </summary>
	internal class ComponentConverter : DefaultConverter
	{
		public ComponentConverter() :
			base(typeof(Component))
		{ }

		protected override object CreateInstance(Type targetType, TNode sourceNode, TemplateContext context)
		{
			GameObject gameObject = context.PeekInstance() as GameObject;
			if (gameObject == null)
			{
				throw new TemplateException("Component '" + sourceNode.Name.Name + "' has no game object to be added to: " + sourceNode.Path);
			}

			bool headless = (gameObject.World != null && gameObject.World.Headless) || (GameApplication.Instance?.Args.Headless ?? false);
			Component component = ComponentAssemblies.CreateInstance(gameObject, targetType, headless, new object[0]);
			if (component == null)
			{
				return null;
			}

			component.SetFlag(Component.FlagsType.Unordered, gameObject.GetFlag(GameObject.FlagsType.Unordered));
			if (!string.IsNullOrEmpty(sourceNode.Name.Name))
			{
				component.SetName(sourceNode.Name.Name);
			}
			((IEngineFriendComponent)component).Attach();
			component.Enabled = true;
			return component;
		}
	}
}
