using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Makes the sequence blocks of the engine and game assemblies known to the sequences, and
	/// drops the sequences' reflection caches when the game assemblies are reloaded.
	/// </summary>
	[DependsOn(typeof(ComponentAssemblies))]
	public class SequenceSystem : ISystem
	{
		[Preserve]
		public SequenceSystem()
		{
		}

		void ISystem.OnCreate()
		{
			foreach (var assembly in ComponentAssemblies.Assemblies)
			{
				BlockFactory.CreateAssemblyFactories(assembly);
			}
			ComponentAssemblies.GameAssemblyReloaded += ComponentAssemblies_GameAssemblyReloaded;
		}

		void ISystem.OnUpdate(double dt)
		{
		}

		void ISystem.OnDestroy()
		{
			ComponentAssemblies.GameAssemblyReloaded -= ComponentAssemblies_GameAssemblyReloaded;
		}

		private void ComponentAssemblies_GameAssemblyReloaded(object sender, System.EventArgs e)
		{
			SequenceReflection.Instance.ClearAllCaches();
		}
	}
}
