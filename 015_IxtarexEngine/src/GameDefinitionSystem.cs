using System;
using System.IO;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Loads the game definition, the .game file of the data folder (e.g. Data/Grease.game), into
	/// a world of its own: its object holds the GameDefinitionComponent, and its "Settings" child
	/// the game's settings components.
	/// </summary>
	[DependsOn(typeof(FileSystemManager))]
	[DependsOn(typeof(ComponentAssemblies))]
	[DependsOn(typeof(TemplateSystem))]
	public class GameDefinitionSystem : ISystem
	{
		[Preserve]
		public GameDefinitionSystem()
		{
		}

		public World GameDefinitionWorld { get; private set; }

		public GameObject GameDefinition { get; private set; }

		/// <summary>
		/// The "Settings" child of the game definition, or the definition itself when it has none.
		/// </summary>
		public GameObject Settings { get; private set; }

		public GameDefinitionComponent GameDefinitionComponent => GameDefinition?.GetComponent<GameDefinitionComponent>();

		public string GameName => GameDefinitionComponent?.GameName;

		public string GameProfileSelector => GameDefinitionComponent?.GameProfileSelector;

		/// <summary>
		/// The first .game file of the data folder (or, on Android, of the package's Data folder),
		/// relative to the data folder; null when there is none.
		/// </summary>
		private static string FindGameDefinitionFile(FileSystemManager fileSystem)
		{
			var files = Directory.Exists(fileSystem.DataPath)
				? Directory.EnumerateFiles(fileSystem.DataPath, "*.game", SearchOption.TopDirectoryOnly).Select(Path.GetFileName)
				: fileSystem.ApkDataFiles.Where(f => f.EndsWith(".game", StringComparison.OrdinalIgnoreCase));
			return files.OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
		}

		void ISystem.OnCreate()
		{
			string file = FindGameDefinitionFile(GameApplication.Instance.GetSystem<FileSystemManager>());
			if (file == null)
			{
				throw new FileNotFoundException("No game definition (.game) file in the data folder " + GameApplication.Instance.DataPath);
			}

			// The definition is built suspended and created only once GameDefinition and Settings
			// are set, because its components read them when they are created and activated.
			GameDefinitionWorld = new World(true, false, null, null, true);
			GameDefinition = GameDefinitionWorld.Root.AddGameObjectFromFile(file, null, null, null, CreateOptions.SuspendCreate);
			Settings = GameDefinition.GetChildByName("Settings") ?? GameDefinition;
			GameDefinition.FinishCreate();
		}

		void ISystem.OnUpdate(double dt)
		{
		}

		void ISystem.OnDestroy()
		{
			GameDefinitionWorld?.Dispose();
			GameDefinitionWorld = null;
			GameDefinition = null;
			Settings = null;
		}
	}
}
