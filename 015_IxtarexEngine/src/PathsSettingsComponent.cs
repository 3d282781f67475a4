/*
 * Holds the project's path settings. Static properties read fixed config file locations from the
 * native engine library, and instance string properties name paths that ExportSettings attributes
 * map to keys in JSON config files, grouped by property-grid category. The instance also wraps a
 * native object handle: InitSelf stores it, INativeReference.Self hands it out, and Dispose
 * releases it through the native destructor when the instance owns it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode (true)]
    [Component ("Settings/PathsSettingsComponent")]
    public class PathsSettingsComponent : AbstractSettingsComponent, IDisposable, INativeReference
    {
        // Rule must not apply for backward compatibility.
        // ReSharper disable InconsistentNaming
        private bool autoDestroy = true;
        /// <summary>
        /// Native handle set by InitSelf; IntPtr.Zero means none or already released, which Self
        /// reports as disposed.
        /// </summary>
        [TemplateIgnore(true)] private IntPtr self;
        /// <summary>
        /// Set once Dispose2 has run, so later calls do nothing.
        /// </summary>
        private bool disposed;

        // ReSharper restore InconsistentNaming

        // C++ Class Destructor (this must not be abstract, override or protected).
        [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "PathsSettingsComponent_Destruct")]
        private static extern void PathsSettingsComponent_Destruct (IntPtr self);

        /// <summary>
        /// Each of these four native entry points returns a pointer to a UTF-8 string that the
        /// matching protected helper below turns into a managed string.
        /// </summary>
        [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "PathsSettingsComponent_GetGlueFilePath_private")]
        private static extern IntPtr PathsSettingsComponent_GetGlueFilePath_private();

        [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "PathsSettingsComponent_GetTalrolinMakeConfigFilePath_private")]
        private static extern IntPtr PathsSettingsComponent_GetTalrolinMakeConfigFilePath_private();

        [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "PathsSettingsComponent_GetGlitchConfigFilePath_private")]
        private static extern IntPtr PathsSettingsComponent_GetGlitchConfigFilePath_private();

        [DllImport ("nativeengine", CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "PathsSettingsComponent_GetEngineConfigFilePath_private")]
        private static extern IntPtr PathsSettingsComponent_GetEngineConfigFilePath_private();

        /// <summary>
        /// Each read calls into the native library again, so the value is not cached on the managed
        /// side.
        /// </summary>
        [Browsable(true)] [Category("Settings files")] [TemplateIgnore (true)]
        public static String
        GlueFilePath
        {
            get
            {
                return GetGlueFilePath_private();
            }
        }

        [Browsable(true)] [Category("Settings files")] [TemplateIgnore (true)]
        public static String
        TalrolinMakeConfigFilePath
        {
            get
            {
                return GetTalrolinMakeConfigFilePath_private();
            }
        }

        [Browsable(true)] [Category("Settings files")] [TemplateIgnore (true)]
        public static String
        GlitchConfigFilePath
        {
            get
            {
                return GetGlitchConfigFilePath_private();
            }
        }

        [Browsable(true)] [Category("Settings files")] [TemplateIgnore (true)]
        public static String
        EngineConfigFilePath
        {
            get
            {
                return GetEngineConfigFilePath_private();
            }
        }

        /// <summary>
        /// Unlike the other static paths, this one is a fixed relative path and needs no native
        /// call.
        /// </summary>
        [Browsable(true)] [Category("Settings files")] [TemplateIgnore (true)]
        public static String
        IosBundleDataPath
        {
            get
            {
                return "../BundleData/ios";
            }
        }

        /// <summary>
        /// The string array is the key path in the target file; these three Glitch properties all
        /// feed the Glitch config file.
        /// </summary>
        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.GlitchConfig, new[] { "glitch.project.root.path" })]
        [Category("Glitch")]
        public string GlitchProjectRootPath { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.GlitchConfig, new[] { "glitch.effect.library.path" })]
        [Category("Glitch")]
        public string GlitchEffectLibDirPath { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.GlitchConfig, new[] { "glitch.shader.library.path" })]
        [Category("Glitch")]
        public string GlitchShaderLibDirPath { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "talrolin_make.packDir" })]
        [Category("TalrolinMake-Pack")]
        public string TalrolinMakePackDirPath { get; set; }

        /// <summary>
        /// Exports to the same talrolin_make.packDir key as TalrolinMakePackDirPath, so both properties
        /// target one entry in the TalrolinMake config.
        /// </summary>
        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "talrolin_make.packDir" })]
        [Category("TalrolinMake-Output")]
        public string TalrolinMakeOutputDirPath { get; set; }

        /// <summary>
        /// The per-platform output paths repeat the talrolin_make.packDir key behind a leading
        /// xtra.context entry for one platform each, so their key paths differ from the plain one
        /// only in that first element.
        /// </summary>
        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "xtra.context.ios", "talrolin_make.packDir" })]
        [Category("TalrolinMake-Output")]
        public string TalrolinMakeOutputDirPath_ios { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "xtra.context.linux", "talrolin_make.packDir" })]
        [Category("TalrolinMake-Output")]
        public string TalrolinMakeOutputDirPath_linux { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "xtra.context.android", "talrolin_make.packDir" })]
        [Category("TalrolinMake-Output")]
        public string TalrolinMakeOutputDirPath_android { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "xtra.context.win", "talrolin_make.packDir" })]
        [Category("TalrolinMake-Output")]
        public string TalrolinMakeOutputDirPath_win { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "xtra.context.wp8", "talrolin_make.packDir" })]
        [Category("TalrolinMake-Output")]
        public string TalrolinMakeOutputDirPath_wp8 { get; set; }

        /// <summary>
        /// Local and remote cache directories export to separate keys of the TalrolinMake config.
        /// </summary>
        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "talrolin_make.localCache" })]
        [Category("TalrolinMake-Cache")]
        public string TalrolinMakeLocalCacheDirPath { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "talrolin_make.remoteCache" })]
        [Category("TalrolinMake-Cache")]
        public string TalrolinMakeRemoteCacheDirPath { get; set; }

        /// <summary>
        /// Holds a list of paths rather than one, all under the single xtra.import key.
        /// </summary>
        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new[] { "xtra.import" })]
        [Category("TalrolinMake-Xtra")]
        public List<string> TalrolinMakeXtraImportFilesPaths { get; set; }

        /// <summary>
        /// From here on the key paths have two elements, a section such as jallenix or font
        /// followed by the entry name, and all of them target the Glue file.
        /// </summary>
        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "jallenix", "enumsJsonFile" })]
        [Category("Jallenix")]
        public string JallenixEnumsJsonFile { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "jallenix", "eventsJsonFile" })]
        [Category("Jallenix")]
        public string JallenixEventsJsonFile { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "iap", "fakeBillingFilename" })]
        [Category("IAP")]
        public string IapFakeBillingFilename { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "crm", "defaultFilename" })]
        [Category("CRM")]
        public string CrmDefaultFilename { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "social", "configFolder" })]
        [Category("Social")]
        public string SocialConfigFolder { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "font", "defaultFilename" })]
        [Category("Fonts")]
        public string FontDefaultFilename { get; set; }

        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "font", "dataFolder" })]
        [Category("Fonts")]
        public string FontDataFolder { get; set; }

        /// <summary>
        /// Browsable(false) keeps this dictionary out of the property grid while it still carries
        /// an export to font.filenames.
        /// </summary>
        [Category("Fonts")]
        [Browsable(false)]
        [ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new[] { "font", "filenames" })]
        public Dictionary<string, string> FontFilenames { get; set; }

        /// <summary>
        /// Explicit interface member, so it is reachable only through an INativeReference
        /// reference; it throws ObjectDisposedException whenever the handle is zero, which is also
        /// the case before InitSelf runs.
        /// </summary>
        [TemplateIgnore (true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (this.self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return this.self;
            }
        }

        /// <summary>
        /// Raised from Dispose2 only on an explicit Dispose and before the native handle is closed,
        /// so handlers can still use Self.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Must be called before Self is used. With autoDestroy false the finalizer is suppressed
        /// and CloseHandle will not call the native destructor, leaving the native object alone.
        /// </summary>
        protected void
        InitSelf (
            IntPtr _self,
            bool autoDestroy = true
            )
        {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize (this);
            }
        }

        /// <summary>
        /// Clears self after destructing, so Self throws afterwards; with autoDestroy false self is
        /// kept and Self keeps returning it.
        /// </summary>
        private void
        CloseHandle()
        {
            if (this.self != IntPtr.Zero && this.autoDestroy)
            {
                PathsSettingsComponent_Destruct (this.self);
                this.self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs the disposal once and suppresses the finalizer, so its warning is not printed for a
        /// disposed instance.
        /// </summary>
        void
        IDisposable.Dispose()
        {
            this.Dispose2 (true);
            GC.SuppressFinalize (this);
        }

        /// <summary>
        /// Public entry that forwards to the explicit IDisposable implementation so both paths
        /// share one disposal.
        /// </summary>
        public void
        Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Guarded by the disposed flag, so repeat calls do nothing; the Disposing event fires only
        /// when disposing is true, while the handle is closed in both cases.
        /// </summary>
        protected virtual void
        Dispose2 (
            bool disposing
            )
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    Action handler = this.Disposing;

                    if (handler != null)
                    {
                        handler();
                    }
                }

                this.CloseHandle();
                this.disposed = true;
            }
        }

        /// <summary>
        /// Only writes a warning to the console; it runs when Dispose was never called and InitSelf
        /// did not suppress finalization.
        /// </summary>
        ~PathsSettingsComponent()
        {
            Console.WriteLine ("WARNING: Object of type PathsSettingsComponent was not disposed");
        }

        // Rule must not apply because this is called a combination of template and private C++ code.
        // ReSharper disable once RedundantNameQualifier
        protected static string
        GetGlueFilePath_private()
        {
            // Converts the native UTF-8 pointer through the shared marshaler instance obtained for
            // the "empty" cookie; the other three helpers follow the same pattern.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PathsSettingsComponent_GetGlueFilePath_private());
        }

        protected static string
        GetTalrolinMakeConfigFilePath_private()
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PathsSettingsComponent_GetTalrolinMakeConfigFilePath_private());
        }

        protected static string
        GetGlitchConfigFilePath_private()
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PathsSettingsComponent_GetGlitchConfigFilePath_private());
        }

        protected static string
        GetEngineConfigFilePath_private()
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(PathsSettingsComponent_GetEngineConfigFilePath_private());
        }
    }
}
