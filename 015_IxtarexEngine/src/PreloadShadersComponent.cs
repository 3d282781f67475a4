using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtarex.Collections;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// This component is used to preload sahders
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("Preload Shaders", false)]
    public class PreloadShadersComponent : Component
    {
        /// <summary>
        /// Running current task.
        /// </summary>
        public Task RunHandler;

        /// <summary>
        /// List of batches of files to preload, will be split up and processed on multiple threads (one thread per batch)
        /// </summary>
        [FileName("Files", "*.bdae")]
        public List<List<string>> Files { get; set; }

        /// <summary>
        /// Called when it is attached to a GameObject.
        /// </summary>
        protected override void OnCreate()
        {
            // Each inner list becomes one work item on the loading pool, so files in one batch
            // load in order on one worker while separate batches can run at the same time.
            // RunHandler is never assigned here.
            foreach (var files in Files)
            {
                // The lambda captures the loop variable files, so each work item keeps its own
                // batch list.
                GameApplication.LoadingThreadPool.Run(() =>
                {
                    foreach (var path in files)
                    {
                        ColladaDatabase.PreloadShaders(path);
                    }
                });
            }
        }
    }
}
