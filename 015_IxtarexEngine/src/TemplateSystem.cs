/*
 * Connects the template library to the engine. The constructor routes template loading work to the
 * loading thread pool and performs the global setup: file access delegates, type resolvers, value
 * converters, scene-file readers and hot-reload flags. OnCreate subscribes to data changes. When a
 * loaded template's source file changes, it is reloaded and swapped in, bracketed by
 * PreDataChanged and PostDataChanged. OnDestroy unsubscribes and releases all templates.
 */
using System.Linq;
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[DependsOn(typeof(FileSystemManager))]
	public class TemplateSystem : ISystem
	{
		public event System.Action PreDataChanged;
		public event System.Action PostDataChanged;

		/// <summary>
		/// The flag is per instance, so it only prevents repeated setup within the same
		/// TemplateSystem.
		/// </summary>
		private bool templateInitialized;

		private ThreadPool threadPool;

		[Preserve]
		public TemplateSystem()
		{
			SetThreadPool(GameApplication.LoadingThreadPool);
			InitTemplates();
		}

		void ISystem.OnCreate()
		{
			GameApplication.Instance.DataChanged += TemplateSystem_DataChanged;
		}

		void ISystem.OnUpdate(double dt) {}

		void ISystem.OnDestroy()
		{
			GameApplication.Instance.DataChanged -= TemplateSystem_DataChanged;
			TemplateManager.Default.ReleaseAll();
		}

		internal void SetThreadPool(ThreadPool threadPool)
		{
			this.threadPool = threadPool;

			// Both handlers capture the given pool, so a later SetThreadPool call redirects all
			// subsequent template loading work.
			TemplateManager.RunHandler = f => threadPool.Run(f);
			JsonTemplateReader.RunHandler = f => threadPool.Run(f);
		}

		private void InitTemplates()
		{
			if (templateInitialized) {
				return;
			}
			// Template reads and writes go through the engine's asset streams, so relative names
			// resolve the same way as for other assets.
			TemplateReader.FileOpenRead = n => AssetStream.OpenRead(n);
			TemplateReader.FileExists = TalrolinStream.Exists;
			TemplateWriter.AbsoluteFilePath = n => GameApplication.GetAbsolutePath(n);
			TemplateWriter.FileOpenWrite = n => AssetStream.OpenWrite(n);

			// The system resolver is added before the per-assembly resolvers; assemblies without
			// info fall back to the "Ixtarex.Engine" namespace.
			TemplateActivator.AddTypeResolver(new SystemTemplateTypeResolver());
			foreach (var assembly in ComponentAssemblies.Assemblies)
			{
				// Each component assembly gets its own resolver, added after the system resolver.
				TemplateActivator.AddTypeResolver(new DefaultTemplateTypeResolver(assembly, ComponentAssemblies.GetGameAssemblyInfo(assembly)?.DefaultNamespace ?? "Ixtarex.Engine"));
			}
			TemplateActivator.DefaultTypeName = "GameObject";
			// The error handler is created with the headless flag from the launch arguments.
			TemplateActivator.DefaultErrorHandler = new Templates.ErrorHandler(GameApplication.Instance.Args.Headless);

			TemplateActivator.AddConverter(new Templates.GameObjectConverter());
			TemplateActivator.AddConverter(new Templates.ComponentConverter());
			TemplateActivator.AddConverter(new Templates.Vector3Converter());
			TemplateActivator.AddConverter(new Templates.ColorConverter());
			TemplateActivator.AddConverter(new Templates.Color32Converter());
			TemplateActivator.AddConverter(new Templates.Vector2Converter());
			TemplateActivator.AddConverter(new Templates.CurveConverter());
			TemplateActivator.AddConverter(new Templates.Vector4Converter());
			TemplateActivator.AddConverter(new Templates.QuaternionConverter());
			TemplateActivator.AddConverter(new Templates.AngleConverter());
			TemplateActivator.AddConverter(new Templates.TimeConverter());
			TemplateActivator.AddConverter(new Templates.EventBinderConverter());
			TemplateActivator.AddConverter(new Templates.EventParameterBindingConverter());
			TemplateActivator.AddConverter(new Templates.PropertyBlockConverter());

			// Default readers
			TemplateReader.RegisterReader(typeof(ColladaTemplateReader), ".bdae");
			TemplateReader.RegisterReader(typeof(ColladaTemplateReader), ".dae");
			// All three scene extensions map to ColladaTemplateReader, which the registry
			// constructs by type.
			TemplateReader.RegisterReader(typeof(ColladaTemplateReader), ".fbx");

			// Edit on templates results in a memory overhead because all templates are loaded in memory when file watcher is created
			TemplateManager.SupportsHotReloading = GameApplication.Instance.SupportsDataChanged;
			// Known references are tagged only when running in the editor.
			TemplateManager.TagKnownReferences = MainLoop.IsEditor;
			templateInitialized = true;
		}

		private void TemplateSystem_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
		{
			// Only the first loaded template whose source name equals the changed path is
			// reloaded; changes to files with no loaded template fire no events.
			var template = TemplateManager.Default.Templates.FirstOrDefault((t) => t.SourceName == e.FilePath);
			if (template != null)
			{
				PreDataChanged?.Invoke();
				// The fresh template replaces the old one under the same source name between the
				// two events.
				var reloadedTemplate = TemplateManager.Default.LoadFileTemplate(template.SourceName, null);
				TemplateManager.Default.SetTemplate(template.SourceName, reloadedTemplate);
				PostDataChanged?.Invoke();
			}
		}
	}
}
