using System;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A game object named by its network id in a world, which may not exist yet when the
	/// reference is read from the network; Id is -1 for no object.
	/// </summary>
	public class UnresolvedGameObject : IUnresolvedReference
	{
		public UnresolvedGameObject(World world, int id)
		{
			World = world;
			Id = id;
		}

		public UnresolvedGameObject(GameObject gameObject)
			: this(gameObject?.World, gameObject?.GetNetworkId() ?? -1)
		{
		}

		public World World { get; }

		public int Id { get; }

		public bool CanResolve => Resolve() != null;

		bool IUnresolvedReference.Valid => CanResolve;

		public object Resolve()
		{
			if (Id == -1 || World == null)
				return null;
			return World.GetSynchronization()?.GetGameObjectByNetworkId(Id);
		}

		public override bool Equals(object obj)
		{
			var other = obj as UnresolvedGameObject;
			return other != null && other.Id == Id && other.World == World;
		}

		public override int GetHashCode() => Id.GetHashCode();
	}

	/// <summary>
	/// A component named by its game object, its exact type and its index among the components of
	/// that type on the object.
	/// </summary>
	public class UnresolvedComponent : IUnresolvedReference
	{
		public UnresolvedComponent(UnresolvedGameObject gameObject, Type componentType, int index)
		{
			GameObject = gameObject;
			ComponentType = componentType;
			Index = index;
		}

		public UnresolvedComponent(Component component)
			: this(new UnresolvedGameObject(component?.GameObject), component?.GetType(), component?.GameObject?.GetComponentInstanceIndex(component) ?? -1)
		{
		}

		public UnresolvedGameObject GameObject { get; }

		public Type ComponentType { get; }

		public int Index { get; }

		public bool Valid => Resolve() != null;

		public object Resolve()
		{
			var gameObject = GameObject?.Resolve() as GameObject;
			if (gameObject == null || ComponentType == null)
				return null;
			return gameObject.GetComponentInstanceAt(ComponentType, Index);
		}
	}

	public static class UnresolvedReference
	{
		/// <summary>
		/// Sets a synchronized member from a value read off the network: a reference is resolved
		/// first (null when its object does not exist here). Returns the value that was set.
		/// </summary>
		public static object ResolveAndSetValue(Component component, object value, FieldOrPropertyInfo fieldOrProperty)
		{
			var reference = value as IUnresolvedReference;
			if (reference != null)
				value = reference.Valid ? reference.Resolve() : null;

			fieldOrProperty.SetValue(component, value);
			return value;
		}
	}
}
