/*
 * Manages the game's root folder and an ordered list of data folders. Every add and remove is
 * mirrored into the native manager and followed by DataPathsChanged. The constructor builds the
 * native object and registers static callbacks, then resolves the root per platform and registers
 * its Data folder, which becomes DataPath for the relative-path helpers. The native side reports
 * opened and closed files through static methods that look up the application's FileSystemManager
 * system and raise FileOpened and FileClosed on it. OnDestroy unregisters both callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	public partial class FileSystemManager : ISystem
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct OpenedFileInfo
		{
			public string Path { get; }
			public OpenMode OpenMode { get; }
			public OpenedFileInfo(string p, OpenMode m)
			{
				Path = p;
				OpenMode = m;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct ClosedFileInfo
		{
			public string Path { get; }
			public ClosedFileInfo(string p)
			{
				Path = p;
			}
		}

		public struct DataPathInfo
		{
			public string DataPath { get; private set; }
			public bool UseFileWatcher { get; private set; }
			public DataPathInfo(string path, bool useFileWatcher = true)
			{
				DataPath = path;
				UseFileWatcher = useFileWatcher;
			}
		}

        /// <summary>
        /// Index 0 has the highest priority, so front additions go there and the others are
        /// appended.
        /// </summary>
        public List<DataPathInfo> DataPathInfos { get; private set; } = new List<DataPathInfo>();

        public IEnumerable<string> SearchPaths
        {
            get
            {
                // Parsed again on each access from the JSON array string the native side returns,
                // then projected lazily.
                return Json.LoadArray(GetSearchPaths_private()).Select(x => x.ToString());
            }
        }

        public IEnumerable<string> DataPaths
        {
            get
            {
                return DataPathInfos.Select(x => x.DataPath);
            }
        }

        public event EventHandler DataPathsChanged;

		public event Action<OpenedFileInfo> FileOpened;
		public event Action<ClosedFileInfo> FileClosed;

		/// <summary>
		/// Static and marked MonoPInvokeCallback so native code can invoke it, and it routes to the
		/// system instance registered with the application rather than to a captured object.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(FileOpenedFunc))]
		internal static void _OnFileOpened(string path, OpenMode openMode)
		{
			GameApplication.Instance.GetSystem<FileSystemManager>().OnFileOpened(path, openMode);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(FileClosedFunc))]
		internal static void _OnFileClosed(string path)
		{
			GameApplication.Instance.GetSystem<FileSystemManager>().OnFileClosed(path);
		}

		internal void OnFileOpened(string path, OpenMode openMode)
		{
			OpenedFileInfo info = new OpenedFileInfo(path, openMode);
			FileOpened?.Invoke(info);
		}

		internal void OnFileClosed(string path)
		{
			ClosedFileInfo info = new ClosedFileInfo(path);
			FileClosed?.Invoke(info);
		}

		/// <summary>
		/// Field initializers run before the constructor body, so these are set by the time
		/// SetCallback reads them.
		/// </summary>
		protected FileOpenedFunc FileOpenedDelegate = _OnFileOpened;
		protected FileClosedFunc FileClosedDelegate = _OnFileClosed;

		[Preserve]
		public FileSystemManager()
		{
			// Must come before SetCallback, which reads Self and would throw while the handle is
			// zero.
			ConstructNative();

			SetCallback(FileOpenedDelegate);
			SetCallback(FileClosedDelegate);
            
            InitializeDataPaths();
        }

        public string RootPath{ get; private set; }
        public string DataPath{ get; private set; }
		/// <summary>
		/// For example "Resources" for "ProjectRoot/bin/mac/Resources/" or "MediaTest" for "/home/dev/rootDir/MediaTest/"
		/// </summary>
		public string RootPathLeaf{ get; private set; }

		public static string FindRootPath()
		{
			PlatformInfo.PlatformType platform = PlatformInfo.CurrentPlatform;
			switch (platform)
			{
			    case PlatformInfo.PlatformType.Android:
				    return GetAndroidDataFolderPath();
			    case PlatformInfo.PlatformType.macOS:
					// From an assembly folder such as X/bin this gives X/Resources, returned only
					// when that folder and its Data subfolder both exist, and otherwise null.
					var r = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..", "Resources"));
					return Directory.Exists(r) && Directory.Exists(Path.Combine(r, "Data")) ? r : null;
			    case PlatformInfo.PlatformType.iOS:
			    case PlatformInfo.PlatformType.tvOS:
                    return Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
            // Every other platform falls back to MorePath's searched root.
            return MorePath.SearchedGameRootPathString;
		}

        void InitializeDataPaths()
        {
            GameApplication.Arguments args = GameApplication.Instance.Args;
            
            RootPath = FileSystemManager.FindRootPath();
			// Keeps the text after the last slash or backslash, so '/home/dev/rootDir/MediaTest'
			// gives 'MediaTest', and a root without separators is kept whole.
			RootPathLeaf = RootPath.LastIndexOfAny("/\\".ToCharArray()) >= 0
				? RootPath.Substring(RootPath.LastIndexOfAny("/\\".ToCharArray()) + 1)
				: RootPath;

            // The list is empty at this point, so Data lands at index 0 and becomes DataPath,
            // which stays fixed even if front paths are added later.
            AddDataPath("Data");
            DataPath = DataPathInfos[0].DataPath;

            // Native initialization receives the root and that same Data path after the path was
            // already added natively.
            Init_private(RootPath, DataPath);
        }

        List<string> ListApkFiles(string pathInApk)
        {
            var strings = new List<string>();
            var nativeBlock = ListApkFiles_private(pathInApk);
            if (nativeBlock != IntPtr.Zero)
            {
                // The block holds an int count followed by that many NUL-terminated UTF-8 strings
                // packed together; for entries 'ab' and 'c' the strings start at offsets 4 and 7.
                var count = Marshal.ReadInt32(nativeBlock);
                var entryPtr = nativeBlock + Marshal.SizeOf<int>();
                for (int i = 0; i < count; ++ i)
                {
                    var str = MoreMarshal.NativeStringToString(entryPtr);
                    strings.Add(str);
                    // The pointer advances by the string's UTF-8 byte length plus the terminator.
                    entryPtr += System.Text.Encoding.UTF8.GetByteCount(str) + 1;
                }
                // The whole block is released once every string has been copied out.
                MoreMarshal.DestroyNativeString(nativeBlock);
            }

            // A zero block yields an empty list.
            return strings;
        }
        internal IEnumerable<string> ApkDataFiles
        {
            get
            {
                // Listed on first access and cached, so repeated reads return the same list.
                if (apkDataFiles == null)
                {
                    apkDataFiles = ListApkFiles("Data");
                }
                return apkDataFiles;
            }
        }
        List<string> apkDataFiles;

        /// <summary>
        /// Add data path
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="front">If true, this path would be high-priority: chosen before others if file in multiple data paths. If false, low-priority.</param>
        /// <param name="useFileWatcher">Use file watcher for this data path. NOT IMPLEMENTED NOW.</param>
        /// <param name="isAbsolutePath">If path is absolute. Affects only details.</param>
        public bool AddDataPath(string path, bool front = false, bool useFileWatcher = true, bool isAbsolutePath = false)
        {
			// Relative paths are joined to RootPath, so 'Mods' under root '/game' becomes
			// '/game/Mods'.
			var absPath = isAbsolutePath ? path : Path.Combine(RootPath, path);

            AddDataPath_private(absPath, front);
			                    
            // Duplicates are not checked, so the same path can be stored twice, and the method
            // returns true in every case.
            DataPathInfos.Insert(front ? 0 : DataPathInfos.Count,
                new DataPathInfo(absPath, useFileWatcher)
            );

            DataPathsChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Removes data path.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="isAbsolutePath">If is absolute path.</param>
        public bool RemoveDataPath(string path, bool isAbsolutePath = false)
        {
			var absPath = isAbsolutePath ? path : Path.Combine(RootPath, path);
            RemoveDataPath_private(absPath);

            DataPathInfo arg = new DataPathInfo(absPath);
            // Matches the absolute path as an exact string and removes only the first match. A
            // missing path is skipped, yet the event still fires and true is still returned.
            int index = DataPathInfos.FindIndex(x => x.DataPath == arg.DataPath);
            if (index >= 0)
                DataPathInfos.RemoveAt(index);

            DataPathsChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        public string GetRelativeToDataPath(string absolutePath)
        {
			// Relative to DataPath, the first Data folder, and not to any other data path.
			return MorePath.GetRelative(absolutePath, DataPath);
        }

        public string GetAbsolutePath(string relativeToDataPath)
        {
			return Path.Combine(DataPath, relativeToDataPath);
        }

		void ISystem.OnCreate()
		{
		}

		void ISystem.OnUpdate(double dt)
		{
		}

		void ISystem.OnDestroy()
		{
			// The casts pick the right overload for null, and the kept-alive delegate fields are
			// set to null as well.
			SetCallback((FileOpenedFunc)null);
			SetCallback((FileClosedFunc)null);
		}
	}
}
