namespace Ixtarex.Templates
{
    using Ixtarex.Util;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    ///     Manages all loaded templates. This class implements <code>Singleton</code> pattern.
    ///     This class is considered to be a default template manager. Create new instance of this class to create new template domain.
    /// </summary>
    public class TemplateManager
    {
        private ConcurrentDictionary<string, Task<TObject>> templates;


        private static TemplateManager defaultInstance = null;
        private TemplateManager()
        {
            templates = new ConcurrentDictionary<string, Task<TObject>>();
        }

        /// <summary>
        ///     Gets a template. First tries to get a template from preloaded templates and if there's none with a given name,
        ///     loads if from file and then paces it in the template container.
        ///     File names are not case sensitive.
        /// </summary>
        /// <param name="name">
        ///     Template source, corresponds to a template's file name or a resource name. Examples: "/general/templates/ui/screen05.tt",
        ///     "Project.Main.tt"
        /// </param>
        /// <param name="excludeLayers">
        ///     An optional list of names that denote which layers must not be merged when loading the template. E.g.: shared file
        ///     includes three layers which are "base", "river" and "mountain". When loading a file with exclude layer "mountain", the
        ///     template will be loaded and merged without the "mountain" layer thus omitting any template elements defined inside it.
        /// </param>
        /// <returns><code>TObject</code> – a template object</returns>
        public TObject GetTemplate(string name, List<string> excludeLayers = null)
        {
            Task<TObject> newTask = null;
            // newTask is set only when this call's factory runs, so a caller that finds an
            // existing entry leaves it null and never starts that shared task a second time.
            var result = templates.GetOrAdd(SanitizeTemplateSource(name), n =>
                {
                    // The task is created cold so that GetOrAdd does not start loading inside the
                    // dictionary call; it is started on the next step, on the calling thread.
                    newTask = new Task<TObject>(() => LoadFileTemplate(n, excludeLayers));
                    return newTask;
                });

            // Only the caller whose factory ran starts the task. A caller that found an existing
            // entry waits on .Result for whichever caller started it.
            newTask?.RunSynchronously();

            // It's safe to use .Result here for task has been completed
            return result.Result;
        }

        /// <summary>
        ///     Gets a template asynchronously. First tries to get a template from preloaded templates and if there's none with a
        ///     given name,
        ///     loads if from file and then paces it in the template container.
        /// </summary>
        /// <param name="name">
        ///     Template source, corresponds to a template's file name or a resource name. Examples: "/general/templates/ui/screen05.tt",
        ///     "Project.Main.tt"
        /// </param>
        /// <param name="excludeLayers">
        ///     An optional list of names that denote which layers must not be merged when loading the template. E.g.: shared file
        ///     includes three layers which are "base", "river" and "mountain". When loading a file with exclude layer "mountain", the
        ///     template will be loaded and merged without the "mountain" layer thus omitting any template elements defined inside it.
        /// </param>
        /// <returns><code>TObject</code> – a template object</returns>
        public Task<TObject> GetTemplateAsync(string name, List<string> excludeLayers = null)
        {
            // The task from RunHandler is stored while it is still running, so concurrent callers
            // for the same name share one load instead of each reading the file.
            return templates.GetOrAdd(SanitizeTemplateSource(name), n => LoadFileTemplateAsync(n, excludeLayers));
        }

        /// <summary>
        ///    Pins and sets a reference to the given template.
        ///    If a template with a given name exists, the old template is replaced with the given one
        ///    and the old template's reference count is updated (see TObject.OnReferenceChanged).
        /// </summary>
        /// <param name="name">
        ///     Template source, corresponds to a template's file name or a resource name. Examples: "/general/templates/ui/screen05.tt",
        ///     "Project.Main.tt"
        /// </param>
        /// <param name="template"> A template object to register</param>
        public void SetTemplate(string name, TObject template)
        {
            TObject oldTemplate = null;
            // The old template is taken inside the update delegate but notified only after
            // AddOrUpdate returns. That keeps OnReferenceChanged outside the dictionary's update.
            templates.AddOrUpdate(SanitizeTemplateSource(name), n => Task.FromResult(template), (n, t) =>
                {
                    oldTemplate = t.Result;
                    t?.Dispose();
                    return Task.FromResult(template);
                });

            if (oldTemplate != null)
            {
                // Runs only when an entry already existed under this name; a first registration
                // has no predecessor to notify.
                oldTemplate.OnReferenceChanged(oldTemplate, template);
            }
        }

        /// <summary>
        ///     Loads a template from file.
        ///     File names are not case sensitive.
        /// </summary>
        /// <param name="fileName">
        ///     Template file name. Examples: "/general/templates/ui/screen05.tt"
        /// </param>
        /// <param name="excludeLayers">
        ///     An optional list of names that denote which layers must not be merged when loading the template. E.g.: shared file
        ///     includes three layers which are "base", "river" and "mountain". When loading a file with exclude layer "mountain", the
        ///     template will be loaded and merged without the "mountain" layer thus omitting any template elements defined inside it.
        /// </param>
        /// <returns><code>TObject</code> – a template object</returns>
        public TObject LoadFileTemplate(string fileName, List<string> excludeLayers = null)
        {
            try
            {
                // Backslashes become forward slashes so that the same path written either way maps
                // to the same cache key.
                fileName = SanitizeTemplateSource(fileName);
                var fileExists = TemplateReader.FileExists(fileName);
                if (!fileExists)
                {
                    // A missing file does not throw; the error handler's return value becomes the
                    // template, and callers like GetTemplate cache it under this name.
                    return TemplateActivator.DefaultErrorHandler.OnTemplateFileNotFound(fileName);
                }
                using (var templateReader = TemplateReader.FromFile(fileName, excludeLayers))
                {
                    return templateReader.ReadDefaultTemplate();
                }

            }
            catch (Exception ex) when (ex.CanHandleException())
            {
                // Exceptions that CanHandleException accepts are turned into a new TObject passed
                // to the error handler. The caller, and any cache entry, gets that object instead
                // of an exception.
                var template = new TObject();
                TemplateActivator.DefaultErrorHandler.OnTemplateException(template, fileName, ex);
                return template;
            }
        }

        /// <summary>
        ///     Loads a template from file asynchronously.
        ///     File names are not case sensitive.
        /// </summary>
        /// <param name="fileName">
        ///     Template file name. Examples: "/general/templates/ui/screen05.tt"
        /// </param>
        /// <param name="excludeLayers">
        ///     An optional list of names that denote which layers must not be merged when loading the template. E.g.: shared file
        ///     includes three layers which are "base", "river" and "mountain". When loading a file with exclude layer "mountain", the
        ///     template will be loaded and merged without the "mountain" layer thus omitting any template elements defined inside it.
        /// </param>
        /// <returns><code>TObject</code> – a template object</returns>
        public Task<TObject> LoadFileTemplateAsync(string fileName, List<string> excludeLayers = null)
        {
            // The synchronous loader runs through RunHandler, so its exception handling and
            // not-found handling also apply to the async path.
            return RunHandler(() => LoadFileTemplate(fileName, excludeLayers));
        }

        /// <summary>
        ///     Loads a template from stream. If <paramref name="fileName"/> is set and is already loaded,
        ///     the existing template object is replaced with the new one and the old object's reference count is updated (see TObject.OnReferenceChanged).
        /// </summary>
        /// <returns><code>TObject</code> – a template object</returns>
        public TObject LoadTemplate(Stream stream, string fileName, List<string> excludeLayers = null)
        {
            TObject oldTemplate = null;
            TObject result;

            if (fileName != null)
            {
                fileName = SanitizeTemplateSource(fileName);
                // Both delegates return cold tasks, so the stream is read only when the task is
                // started below, on the calling thread.
                var task = templates.AddOrUpdate(fileName,
                    n => new Task<TObject>(() => TemplateReader.FromStream(stream, fileName, excludeLayers).ReadDefaultTemplate()), (n, t) =>
                    {
                        oldTemplate = t.IsFaulted ? null : t.Result;
                        t.Dispose();
                        return new Task<TObject>(() => TemplateReader.FromStream(stream, fileName, excludeLayers).ReadDefaultTemplate());
                    });

                // Starting here, rather than inside the delegate, keeps the stream read out of the
                // dictionary update.
                task.RunSynchronously();
                if (task.IsFaulted)
                {
                    // Removes the entry only if it still holds this task.
                    ((ICollection<KeyValuePair<string, Task<TObject>>>)templates).Remove(new KeyValuePair<string, Task<TObject>>(fileName, task));
                }
                result = task.Result;
            }
            else
            {
                // Without a file name nothing is cached and no earlier template can be replaced.
                result = TemplateReader.FromStream(stream, fileName, excludeLayers).ReadDefaultTemplate();
            }

            if (oldTemplate != null)
            {
                oldTemplate.OnReferenceChanged(oldTemplate, result);
            }

            return result;
        }

        /// <summary>
        ///     Loads a template from stream asynchronously. If <paramref name="fileName"/> is set and is already loaded,
        ///     the existing template object is replaced with the new one and the old object's reference count is updated (see TObject.OnReferenceChanged).
        /// </summary>
        /// <returns><code>TObject</code> – a task of template object</returns>
        public async Task<TObject> LoadTemplateAsync(Stream stream, string fileName, List<string> excludeLayers = null)
        {
            TObject oldTemplate = null;
            Task<TObject> t;

            if (fileName != null)
            {
                fileName = SanitizeTemplateSource(fileName);
                // In the update branch the previous task's Result is read inside RunHandler.
                // Waiting for an earlier load therefore happens inside the handler's task, not in
                // this method.
                t = templates.AddOrUpdate(fileName,
                    n => RunHandler(() => TemplateReader.FromStream(stream, fileName, excludeLayers).ReadDefaultTemplate()), (n, task) =>
                    {
                        return RunHandler(() =>
                           {
                               oldTemplate = task.Result;
                               task.Dispose();
                               return TemplateReader.FromStream(stream, fileName, excludeLayers).ReadDefaultTemplate();
                           });
                    });

            }
            else
            {
                t = RunHandler(() => TemplateReader.FromStream(stream, fileName, excludeLayers).ReadDefaultTemplate());
            }

            // oldTemplate is assigned inside the running task, so it can be checked only after the
            // await.
            TObject result;
            try
            {
                result = await t;
            }
            catch when (fileName != null)
            {
                // Removes the entry only if it still holds this task.
                ((ICollection<KeyValuePair<string, Task<TObject>>>)templates).Remove(new KeyValuePair<string, Task<TObject>>(fileName, t));
                throw;
            }

            if (oldTemplate != null)
            {
                oldTemplate.OnReferenceChanged(oldTemplate, result);
            }

            return result;
        }

        /// <summary>
        ///     Saves a template to file.
        /// </summary>
        public void SaveTemplate(TObject template, string fileName)
        {
            template.WriteTemplateToFile(SanitizeTemplateSource(fileName));
        }

        /// <summary>
        ///     Saves a template to a stream.
        /// </summary>
        public void SaveTemplate(TObject template, Stream stream, string fileName)
        {
            TemplateWriter.FromStream(stream, SanitizeTemplateSource(fileName)).WriteDefaultTemplate(template);
        }

        /// <summary>
        ///     Unpins the given template from templates list.
        ///     When releasing a previously loaded template, it might still be referenced by other templates it depends upon.
        ///     GC collects the template when all referencing templates unpinned.
        /// </summary>
        /// <param name="template"> A template object to unpin and release</param>
        public void ReleaseTemplate(TObject template)
        {
            // Only completed loads are compared, so a template still loading cannot be released.
            // When nothing matches, the default pair gives a null key.
            var key = templates.FirstOrDefault(t => t.Value.IsCompleted && t.Value.Result == template).Key;
            if (key != null)
            {
                Task<TObject> removedTemplate;
                templates.TryRemove(key, out removedTemplate);
            }
        }

        /// <summary>
        ///     Unpins all loaded templates and removes all of them from templates list.
        /// </summary>
        /// When releasing a previously loaded template, it might still be referenced by other templates it depends upon.
        /// GC collects the template when all referencing templates unpinned.
        public void ReleaseAll()
        {
            // Keys are copied with ToList first, so removal does not run over the live key
            // collection.
            foreach (var key in templates.Keys.ToList())
            {
                Task<TObject> template;
                templates.TryRemove(key, out template);
            }
        }

        /// <summary>
        ///     Gets or sets whether hot reloading is supported. Enabled by default.
        /// </summary>
        public static bool SupportsHotReloading { get; set; } = true;

        /// <summary>
        ///     Flags all known data references when writing template into file as <code>known_ref</code> for json format, empty tag (&lt;_/&gt;)
        ///     for xml format.
        /// </summary>
        public static bool TagKnownReferences { get; set; } = false;

        private string SanitizeTemplateSource(string name)
        {
            // Only the separator is normalized; letter case is kept and a null name passes through
            // as null.
            return name?.Replace('\\', '/');
        }

        /// <summary>
        ///     Enumerates all loaded templates.
        /// </summary>
        public IEnumerable<TObject> Templates => templates.Values.Where(t => t.IsCompleted).Select(t => t.Result);

        /// <summary>
        ///     Returns a default template manager instance (singleton).
        /// </summary>
        public static TemplateManager Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new TemplateManager();
                }
                return defaultInstance;
            }
        }

        /// <summary>
        /// A factory method that runs a task. The default implementation is to call Task.Run.
        /// Use this to customize the way tasks are run, e.g. to impose synchronization context.
        /// </summary>
        public static Func<Func<TObject>, Task<TObject>> RunHandler = Task.Run;
    }
}
