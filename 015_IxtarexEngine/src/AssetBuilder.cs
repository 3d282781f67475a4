using System;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// asset file builder custom service, inherites from Isystem.
    /// </summary>
    [DependsOn(typeof(FileSystemManager))]
    public class AssetBuilder : ISystem, IDisposable, INativeReference
    {
        /// <summary>
        /// Use Ciao to build assets when the file that builds one does not exist or is outdated.
        /// </summary>
        public bool AutoMake
        {
            get; private set;
        }

        /// <summary>
        /// Handles to a custom build function for the specified file extension type.
        /// </summary>
         public delegate IntPtr OnBuildFile(string path);

        /// <summary>
        /// Fires when the builder is being disposed.
        /// </summary>
        protected event Action Disposing;

        [Preserve]
        public AssetBuilder()
        {
            ConstructNative();
            // GameApplication.Instance must exist before this service is constructed.
            AutoMake = GameApplication.Instance.Args.AutoMake;
        }

        ~AssetBuilder()
        {
            // The finalizer only warns. The native handle is not freed here, so a builder that is
            // never disposed leaks it.
            Console.WriteLine("WARNING: Object of type AssetBuilder was not disposed");
        }

        /// <summary>
        /// Build a custom asset file, takes a relative file path as argument.
        /// </summary>
        /// <param name="relativePath">file path that includes file and extension type. i.e "Shaders/UI.asset".</param>
        /// <returns>Always false.</returns>
        internal bool BuildFile(string relativePath)
        {
            return false;
        }

        /// <summary>
        /// Release the native builder.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                    Disposing?.Invoke();
                CloseHandle();
                disposed = true;
            }
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle means either disposed or never constructed; both are reported as
                // disposed.
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        protected virtual void ConstructNative()
        {
            InitSelf(AssetBuilder_Construct(), true);
        }

        protected void SetOnBuildFile_private(OnBuildFile onBuildFile)
        {
            // Nothing here keeps the delegate alive. The caller has to keep a reference for as
            // long as the native side may call it.
            AssetBuilder_SetOnBuildFile_private(((INativeReference)this).Self, onBuildFile);
        }

        private void CloseHandle()
        {
            // Handles from InitSelf with autoDestroy false are never destructed here and keep
            // their value after Dispose.
            if (self != IntPtr.Zero && autoDestroy)
            {
                AssetBuilder_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        [DllImport("nativeengine", EntryPoint = "AssetBuilder_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AssetBuilder_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "AssetBuilder_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AssetBuilder_Construct();

        [DllImport("nativeengine", EntryPoint = "AssetBuilder_SetOnBuildFile_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AssetBuilder_SetOnBuildFile_private(IntPtr self, OnBuildFile onBuildFile);
        void ISystem.OnCreate()
        {
        }

        void ISystem.OnDestroy()
        {
        }

        void ISystem.OnUpdate(double dt)
        {
        }

        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        private bool autoDestroy = true;
    }
}
