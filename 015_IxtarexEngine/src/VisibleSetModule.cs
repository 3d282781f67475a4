/*
 * Keeps the world's visibility manager loaded with the visibility database named by FileName, or
 * with the current level path with .level swapped for .pvs when FileName is empty. Reload loads
 * that file and binds scene roots when it exists, and unloads the database when it does not.
 * Reload runs on creation, on a FileName change and on a DataChanged notification for the resolved
 * path. Nothing is loaded until OnCreate sets the created flag. The remaining properties hold bake
 * settings and derived cache-file names.
 */
using System;
using System.IO;
using System.ComponentModel;
using Ixtarex;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Component("Graphics/Visibility/Module")]
    [KeepInHeadlessMode(false)]
    public class VisibleSetModule : Component, IBakeable
    {
        public event Action FileNameChanged;

        [FileName("Pvs Module", "*.pvs",
            MustExist = false)]
        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                // Assigning the current name again does nothing: no reload and no event.
                if (this.fileName != value)
                {
                    this.fileName = value;
                    this.Reload();
                    // Raised only after Reload has run, so handlers see the database for the new
                    // name.
                    if (this.FileNameChanged != null) { this.FileNameChanged(); }
                }
            }
        }

        public virtual string ResolvedFileName
        {
            get
            {
                if (String.IsNullOrEmpty(this.FileName))
                {
                    // Replace swaps every occurrence of .level in the path, e.g. levels/town.level
                    // becomes levels/town.pvs.
                    return this.World.CurrentLevelPath.Replace(".level", ".pvs");
                }

                return this.FileName;
            }
        }

        public void Reload()
        {
            // Removing the handler first and adding it back in finally keeps repeated reloads from
            // stacking handlers, even when loading throws.
            GameApplication.Instance.DataChanged -= GameApplication_DataChanged;

            try
            {
                // Before OnCreate, or when the world has no visibility manager, any loaded
                // database is left as it is.
                if (this.created && this.World.GetVisibilityManager() != null)
                {
                    string path = this.ResolvedFileName;

                    if (!String.IsNullOrEmpty(path) && TalrolinStream.Exists(path))
                    {
                        this.World.GetVisibilityManager().LoadDatabase(path);
                        // Binding follows each successful load and is skipped on unload.
                        this.World.GetVisibilityManager().BindSceneColladaRoots();
                    }
                    else
                    {
                        // A missing file or empty path clears the previously loaded database
                        // rather than keeping it.
                        this.World.GetVisibilityManager().UnloadDatabase();
                    }
                }
            }
            finally
            {
                if (this.created)
                {
                    // Before OnCreate the handler stays detached, so a FileName set early only
                    // stores the name.
                    GameApplication.Instance.DataChanged += GameApplication_DataChanged;
                }
            }
        }

        private void GameApplication_DataChanged(object sender, GameApplication.DataChangedEventArgs e)
        {
            string path = this.ResolvedFileName;

            // Paths are compared case-insensitively through ToLower, and changes to any other file
            // are ignored.
            if (!String.IsNullOrEmpty(path) && e.FilePath.ToLower() == path.ToLower())
            {
                this.Reload();
            }
        }

        protected override void OnCreate()
        {
            // Reload then detaches and re-attaches this handler, leaving one registration.
            GameApplication.Instance.DataChanged += GameApplication_DataChanged;
            this.created = true;
            this.Reload();
        }

        protected override void OnDestroy()
        {
            // Only detaches the handler and leaves the loaded database in place.
            GameApplication.Instance.DataChanged -= GameApplication_DataChanged;
        }

        /// <summary>
        /// For levels/town.pvs this gives levels/town.pvs.cache, and an empty resolved name gives
        /// .pvs.cache.
        /// </summary>
        public string ContributionFileName { get { return this.BaseFileName + ".pvs.cache"; } }

        /// <summary>
        /// Strips only the last extension while keeping the directory, so levels/town.pvs becomes
        /// levels/town.
        /// </summary>
        public string BaseFileName
        {
            get
            {
                var resolvedName = this.ResolvedFileName;

                if (String.IsNullOrEmpty(resolvedName))
                {
                    return resolvedName;
                }

                return System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(resolvedName),
                    System.IO.Path.GetFileNameWithoutExtension(resolvedName));
            }
        }

        public bool GeometryEnabled
        {
            get;
            set;
        }

        public bool CharactersEnabled
        {
            get;
            set;
        }

        public bool DynamicsEnabled
        {
            get;
            set;
        }

        public float CharacterHeight
        {
            get;
            set;
        }

        public float CharacterRadius
        {
            get;
            set;
        }

        public float CharacterCellSize
        {
            get;
            set;
        }

        public float DynamicCellSize
        {
            get;
            set;
        }

        public float DynamicCellHeight
        {
            get;
            set;
        }

        public virtual void Bake()
        {
        }

        bool useBaseFileName;

        public bool UseBaseFileName {
            get { return useBaseFileName; }
            set {
                if (useBaseFileName != value) {
                    useBaseFileName = value;
                }
            }
        }

        public VisibleSetModule()
        {
            this.GeometryEnabled = true;
            this.CharactersEnabled = true;
            this.DynamicsEnabled = true;
            this.CharacterHeight = 1.85f;
            this.CharacterRadius = 0.3f;
            this.CharacterCellSize = 4f;
            this.DynamicCellSize = 8f;
            this.DynamicCellHeight = 8f;
        }

        public virtual bool IsDirty
        {
            get
            {
                return false;
            }
        }

        private bool created = false;
        private string fileName;
    }
}
