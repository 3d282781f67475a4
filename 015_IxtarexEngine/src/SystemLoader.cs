using System;
using System.Linq;
using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Adds the application systems that the game assemblies declare: every concrete ISystem type
	/// with a public parameterless constructor that the application does not have yet.
	/// </summary>
	[DependsOn(typeof(ComponentAssemblies))]
	public class SystemLoader : ISystem
	{
		[Preserve]
		public SystemLoader()
		{
		}

		void ISystem.OnCreate()
		{
			var systemTypes = ComponentAssemblies.GameAssemblies
				.SelectMany(a => a.GetTypes())
				.Where(t => typeof(ISystem).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null);
			foreach (var type in systemTypes)
			{
				if (!GameApplication.Instance.HasSystem(type))
				{
					GameApplication.Instance.AddSystem(type);
				}
			}
		}

		void ISystem.OnUpdate(double dt)
		{
		}

		void ISystem.OnDestroy()
		{
		}
	}
}
