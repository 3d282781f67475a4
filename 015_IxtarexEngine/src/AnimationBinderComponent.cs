/*
 * Binds a native animator to this component's game object and exposes the animator's clip, time,
 * loop and time-scale settings as properties. OnCreate posts a deferred Load. Load chooses one of
 * three sources: a single .bdae file, several files compiled into an in-memory animation set, or a
 * baked package whose path comes from a hash of the object's Path. It then binds that source
 * through the native layer, applies track filters and writes the playback settings back into the
 * new animator. The lifecycle and cinematic hooks add and remove culler components depending on
 * two global flags and on whether playback is still running. Bake writes a COLLADA package
 * description listing every file and its clips, and most properties are thin wrappers over native
 * calls on the handle created by ConstructNative.
 */
#pragma warning disable 1587
#region Header
///
/// AnimationBinderComponent.cs
/// Allows bind animation between animation and entity, create clip list and enable playing
///
///
#endregion

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

using glitch.collada;

using Ixtarex.Logs;
using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.Collections;
using Ixtarex.Aspects;
using Ixtarex.Sequences;

namespace Ixtarex.Engine
{
    [Component("Animation/Animation Binder", false)]
    [KeepInHeadlessMode(false)]
    public partial class AnimationBinderComponent : BaseAnimatorComponent, IAnimator, IBakeable, ICinematicPlayable, IFastAccess
    {
        public enum InterpolationModeType
        {
            Default,
            Step,
            Linear,
            KeySnap
        }

        /// <summary>
        /// Used as separators between generated XML entries, so each entry after the first starts
        /// on a new line indented to match the &lt;animations&gt; block, or the &lt;clips&gt; block
        /// for Indent2.
        /// </summary>
        private const string Indent1 = "\n                    ";
        private const string Indent2 = "\n                            ";
        /// <summary>
        /// Seeded with 1 and shared by all instances, so the offsets drawn in OnStart repeat
        /// whenever components start in the same order.
        /// </summary>
        private static Random random = new Random(1);

        /// <summary>
        /// Stays false until the Load posted from OnCreate has run. Until then, Filenames changes
        /// do not reload and OnActivate does not add the hierarchical culler, because Load itself
        /// takes care of both.
        /// </summary>
        private bool isCreated = false;

        private List<string> filenames = new List<string>();
        /// <summary>
        /// Reused on every read of CurrentClip_Values, which clears and refills it, so any caller
        /// holding the returned reference sees it change.
        /// </summary>
        private Dictionary<string, int> currentClip_Values = new Dictionary<string, int>();
        private List<string> filterPositionTracks = new List<string>();
        private List<string> filterRotationTracks = new List<string>();

        /// <summary>
        /// Managed copy of the loop flag. The Loop getter reads this field rather than the native
        /// flag, which is what lets Initialize resend it after a bind.
        /// </summary>
        private bool loop = false;
        private bool useBaseFileName;

        /// <summary>
        /// Created with CanSave set to false in Load or OnActivate. It is removed and disposed in
        /// OnDeactivate and OnDestroy, and the field is nulled each time.
        /// </summary>
        private AnimationHierarchicalCullerComponent animHierarchicalCullerComp;
        /// <summary>
        /// Non-null only while a culler that this component added itself is attached. OnUpdate,
        /// OnStop, Load and the cinematic hooks check it before adding or removing one.
        /// </summary>
        public AnimationCullerComponent animCullerComp;

        /// <summary>
        /// When this is non-blank, it replaces the hash-derived baked path used for
        /// AnimationPackageFilename.
        /// </summary>
        public string ForcedBaseBakedName { get; set; } = null;

        /// <summary>
        /// The argument is ignored when a forced name is set. For example, a forced name of
        /// "anims\\hero" yields "Baked" joined with "anims/hero", because backslashes are turned
        /// into forward slashes first.
        /// </summary>
        private string GetForcedOrBakedDataPath(string ext)
        {
            if (String.IsNullOrWhiteSpace(ForcedBaseBakedName))
                return BakeableExtension.GetBakedDataPath(this, ext);
            return System.IO.Path.Combine( "Baked", ForcedBaseBakedName.Replace("\\","/") );
        }

        /// <summary>
        /// The object's Path, with '/' and ':' changed to '.', is hashed and printed as an unsigned
        /// decimal, and that text is passed as the ext argument. Moving or renaming the object
        /// therefore changes the baked package it looks for.
        /// </summary>
        private string BakedDataPath => GetForcedOrBakedDataPath(((uint)Ixtarex.Util.HashSum.FromObject(Path.Replace('/', '.').Replace(':', '.')).Value).ToString());

        /// <summary>
        /// Appends ".bdae", makes the path absolute and then turns backslashes into '/' and '#'
        /// into '-'. Load uses it to test for a baked package, and Bake uses it as the output path.
        /// </summary>
        private string AnimationPackageFilename => GameApplication.GetAbsolutePath(BakedDataPath + ".bdae").Replace('\\', '/').Replace('#', '-');

        /// <summary>
        /// Returns a value only when the list has exactly one entry. With two or more entries, Load
        /// takes the animation-set or baked-package route instead.
        /// </summary>
        private string Filename
        {
            get
            {
                if ( Filenames.Count != 1 )
                    return null;
                return Filenames[0];
            }
        }

        [Ixtarex.Util.FileName("Bdae animation", "*.bdae")]
        public List<string> Filenames
        {
            get { return filenames; }
            // Only replacing the whole list triggers a reload; adding to the existing list in
            // place does not. A reload also needs the initial Load to have finished, and it is
            // skipped while any entry is blank.
            set
            {
                filenames = value;
                if (isCreated)
                {
                    if (!(filenames.Where(x => String.IsNullOrWhiteSpace(x))).Any())
                        Load();
                }
            }
        }

        /// <summary>
        /// Each track UID listed here, and in FilterRotationTracks, is passed to SetAnimationFilter
        /// after every successful Load.
        /// </summary>
        public List<string> FilterPositionTracks
        {
            get { return filterPositionTracks; }
            set { filterPositionTracks = value; }
        }

        public List<string> FilterRotationTracks
        {
            get { return filterRotationTracks; }
            set { filterRotationTracks = value; }
        }

        /// <summary>
        /// When true, Load renames descendant NodeIds to MD5-based ids before binding and clears
        /// IrrFactory.SkipColladaRootNodeChildren for the duration of the bind.
        /// </summary>
        [Browsable(false)]
        public bool GenerateUniqueID { get; set; } = false;

        /// <summary>
        /// Read only in OnStart, which uses the length of the clip selected at that moment.
        /// </summary>
        public bool RandomizeTimeOffset { get; set; }

        /// <summary>
        /// The Choice attribute names CurrentClip_Values as the source of options. The value itself
        /// is always read from and written to the native animator.
        /// </summary>
        [Ixtarex.Util.Choice("CurrentClip_Values"), Ixtarex.Util.AnimationClip]
        public int CurrentClip
        {
            get { return CurrentClip_private; }
            set { CurrentClip_private = value; }
        }

        [Browsable(false), TemplateIgnore(true)]
        public Dictionary<string, int> CurrentClip_Values
        {
            // Rebuilt from the native clip list on every read, mapping each clip name to its
            // index. Two clips with the same name make Dictionary.Add throw an ArgumentException.
            get
            {
                currentClip_Values.Clear();
                for (int i = 0; i < ClipCount; i++)
                    currentClip_Values.Add(GetClipName(i), i);
                return currentClip_Values;
            }
        }

        [TemplateIgnore(true)]
        public string CurrentClipName
        {
            get
            {
                return GetClipName(CurrentClip_private);
            }
            // If GetClipIndex returns an index outside 0..ClipCount-1 for the name, the current
            // clip is left unchanged.
            set
            {
                int index = GetClipIndex(value);
                if (0 <= index && index < ClipCount)
                {
                    CurrentClip_private = index;
                }
            }
        }

		/// <summary>
		/// Raised at the end of a Load that runs to completion, with true only if an animator was
		/// bound. Early returns, such as a missing single file or a zero native node, do not raise
		/// it.
		/// </summary>
		public event Action<bool> OnLoaded;

        /// <summary>
        /// The setter updates both the managed field and the native flag, but the getter reads only
        /// the field.
        /// </summary>
        public bool Loop
        {
            get { return loop; }
            set
            {
                loop = value;
                Loop_private = value;
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Load is deferred through the world context and is skipped if the component was
            // destroyed or disposed in the meantime. isCreated is set only after that first Load
            // returns.
            World.Context.Post(x =>
            {
                if (!Destroyed && !base.IsDisposed)
                {
                    Load();
                    isCreated = true;
                }
            }, null);

        }

        /// <summary>
        /// Time is a 0..1 fraction here. For example, a draw of 0.25 with a clip length of 4000
        /// sets TimeMS to 1000.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            if (RandomizeTimeOffset)
                TimeMS = (float)random.NextDouble() * CurrentClipLength;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Disable culling component if there is nothing to animate
            if (!AnimationHierarchicalCullerComponent.AnimationHierarchicalCullerEnabled
                && AnimationCullerComponent.AnimationCullerEnabled)
            {
                // This branch runs only when the hierarchical culler is off and the plain culler
                // is on. For example, with Loop off, TimeScale 1, a clip length of 2000 and TimeMS
                // of 2000, the culler is removed. Setting TimeMS to 500 later satisfies 0 <= 500 <
                // 2000 with a positive scale, so the else branch adds a culler again.
                if (animCullerComp != null)
                {
                    if (!Loop && (TimeScale == 0 || TimeMS >= CurrentClipLength))
                    {
                        GameObject.RemoveComponent(animCullerComp);
                        animCullerComp = null;
                    }
                }
                else
                {
                    // Reads the native time once so the range check uses a single value.
                    var curTimeMS = TimeMS;

                    if (Loop || (0 <= curTimeMS && curTimeMS < CurrentClipLength && 0 < TimeScale))
                    {
                        // If some other culler is already attached, none is added, animCullerComp
                        // stays null, and this check runs again on every update.
                        if (GameObject.GetComponent<AnimationCullerComponent>() == null)
                        {
                            animCullerComp = GameObject.AddComponent<AnimationCullerComponent>();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the culler this component added; a culler attached by anything else is left
        /// in place.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            if (animCullerComp != null)
            {
                GameObject.RemoveComponent(animCullerComp);
                animCullerComp = null;
            }
        }

        /// <summary>
        /// The hierarchical culler is removed and disposed before the base teardown runs.
        /// </summary>
        protected override void OnDestroy()
        {
            if (animHierarchicalCullerComp != null)
            {
                GameObject.RemoveComponent(animHierarchicalCullerComp);
                animHierarchicalCullerComp.Dispose();
                animHierarchicalCullerComp = null;
            }

            base.OnDestroy();
        }

        public override void OnActivate()
        {
            Activate_private();

            // Native activation runs first. The culler is added only after the initial Load, and
            // only if no hierarchical culler is already attached.
            if (AnimationHierarchicalCullerComponent.AnimationHierarchicalCullerEnabled
                && isCreated
                && GameObject.GetComponent<AnimationHierarchicalCullerComponent>() == null)
            {
                // if animHierarchicalCullerComp already exists, add an identical component for deactivation/activation purpose
                if (animHierarchicalCullerComp == null || (animHierarchicalCullerComp != null && animHierarchicalCullerComp.Destroyed))
                {
                    // A fresh culler is created when the field is null, which is always the case
                    // after OnDeactivate. It is also created when the old culler has been
                    // destroyed. CanSave is false so the culler is not saved with the object.
                    animHierarchicalCullerComp = GameObject.AddComponent<AnimationHierarchicalCullerComponent>();
                    animHierarchicalCullerComp.CanSave = false;
                }
                else
                {
                    // Reattaches the existing live instance instead of creating a new one.
                    GameObject.AddComponent<AnimationHierarchicalCullerComponent>(animHierarchicalCullerComp);
                }
            }
        }

        /// <summary>
        /// Runs in the reverse order of OnActivate: the culler is removed and disposed before
        /// native deactivation.
        /// </summary>
        public override void OnDeactivate()
        {
            if (animHierarchicalCullerComp != null)
            {
                GameObject.RemoveComponent(animHierarchicalCullerComp);
                animHierarchicalCullerComp.Dispose();
                animHierarchicalCullerComp = null;
            }

            Deactivate_private();
        }

        /// <summary>
        /// Position tracks are filtered on position only, and rotation tracks on rotation only,
        /// with both enable flags false. Per the filter's own summary, this disables animation of
        /// that channel on the listed tracks. A UID that appears in both lists gets two calls.
        /// </summary>
        public void SetAnimationFilter()
        {
            foreach (var trackUID in FilterPositionTracks)
            {
                SetAnimationFilter(trackUID, true, false, false, false);
            }
            foreach (var trackUID in FilterRotationTracks)
            {
                SetAnimationFilter(trackUID, false, true, false, false);
            }

            // With both lists empty, nothing is enabled, and filters already set on the native
            // side are not reset here.
            if (FilterPositionTracks.Count > 0 || FilterRotationTracks.Count > 0)
                EnableAnimationFilter();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of input and formats each byte as two lowercase hex digits, so
        /// MD5's 16 bytes give a 32-character string.
        /// </summary>
        string GetMd5Hash(MD5 md5Hash, string input)
        {
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            StringBuilder sBuilder = new StringBuilder();

            data.ForEach(x => sBuilder.Append(x.ToString("x2")));

            return sBuilder.ToString();
        }

        // Create unique id based on node hierarchy
        void CreateUniqueID()
        {
            // Each descendant's NodeId becomes "_" plus the MD5 of its Path plus "-node".
            // Descendants that carry their own binder with GenerateUniqueID set are skipped.
            // Because the id depends on Path, it stays the same while the hierarchy is unchanged.
            MD5 md5 = MD5.Create();
            this.GameObject.AllChildren.Where(g =>
            {
                var binderComponent = g.GetComponent<AnimationBinderComponent>();
                return binderComponent == null || !binderComponent.GenerateUniqueID;
            }).ForEach(g => g.NodeId = "_" + GetMd5Hash(md5, g.Path) + "-node");
        }

        // Reset animation uid to the default name + '-node' suffix
        void ResetUid()
        {
            // Runs at the start of every Load and covers all children, so ids produced by an
            // earlier CreateUniqueID are overwritten before GenerateUniqueID is checked again.
            this.GameObject.AllChildren.ForEach(g => g.NodeId = g.Name + "-node");
        }

        void Load()
        {
			bool loaded = false;
            string gameObjectUID = null;
            // An object that is neither a collada root nor a collada node is first turned into a
            // root. Only in that case is an explicit uid, Name + "-node", passed to the bind;
            // otherwise the uid stays null.
            if (!this.GameObject.IsColladaRoot() && !this.GameObject.IsColladaNode())
            {
                ConvertToColladaRootNode();
                gameObjectUID = GameObject.Name + "-node";
            }
            ResetUid();

            if (!String.IsNullOrWhiteSpace(Filename))
            {
				// A missing file or a failed native construction returns without setting filters,
				// calling Initialize or raising OnLoaded.
				if ( !TalrolinStream.Exists(Filename) )
					return;
                var node = ColladaDatabase.ConstructAnimator(Filename);
                if (node == IntPtr.Zero)
                    return;
                // restrict culling component usage only on collada animation components, animation bdae package provided by animation bakers must not get culled
                if (AnimationHierarchicalCullerComponent.AnimationHierarchicalCullerEnabled)
                {
                    if (animHierarchicalCullerComp == null && GameObject.GetComponent<AnimationHierarchicalCullerComponent>() == null)
                    {
                        animHierarchicalCullerComp = GameObject.AddComponent<AnimationHierarchicalCullerComponent>();
                        animHierarchicalCullerComp.CanSave = false;
                    }
                }
                else if (animCullerComp == null && AnimationCullerComponent.AnimationCullerEnabled && GameObject.GetComponent<AnimationCullerComponent>() == null)
                {
                    animCullerComp = GameObject.AddComponent<AnimationCullerComponent>();
                }

                if (GenerateUniqueID)
                {
                    CreateUniqueID();
                    // The flag is static and shared, so it is cleared only around the bind and
                    // then set back to true.
                    IrrFactory.SkipColladaRootNodeChildren = false;
                    BindAnimationToNode(node, false, gameObjectUID);
                    IrrFactory.SkipColladaRootNodeChildren = true;
                }
                else
                {
                    BindAnimationToNode(node, false, gameObjectUID);
                }
				loaded = true;
            }
            else if (Filenames.Count > 0)
            {
                // This branch is reached with two or more entries, or with a single blank entry.
                // When no baked package exists at the hashed path, the set is built in memory.
                if ( !TalrolinStream.Exists(AnimationPackageFilename) )
                {
                    var animSet = new AnimationSet();
                     var animDict = new AnimationDictionary(animSet);
                    // id is the file's position in Filenames, and j is the clip's position within
                    // that file. For example, file A with 2 clips and file B with 1 clip register
                    // (A clip 0, 0, 0), (A clip 1, 0, 1) and (B clip 0, 1, 0).
                    int id = 0;
                    foreach (var filename in Filenames)
                    {
                        var colladaDatabase = ColladaDatabase.FromFile(filename, null);
                        animSet.AddAnimationLibrary(colladaDatabase);

                        for (int j = 0, jn = colladaDatabase.GetAnimationClipCount(); j < jn; j++)
                        {
                            animDict.AddClip(colladaDatabase.GetAnimationClip(j), id, j);
                        }
                        ++id;
                    }

                    // The set is compiled before its dictionary handle is given to the native
                    // component and before the animator is created from it.
                    animSet.Compile();
                    SetAnimationDictionary_private(animDict.Handle);
                    var node = animSet.CreateAnimator();
                    if (GenerateUniqueID)
                    {
                        CreateUniqueID();
                        IrrFactory.SkipColladaRootNodeChildren = false;
                        BindAnimationToNode(node, false, gameObjectUID);
                        IrrFactory.SkipColladaRootNodeChildren = true;
                    }
                    else
                    {
                        BindAnimationToNode(node, false, gameObjectUID);
                    }
					loaded = true;
                }
                else
                {
                    // A baked package already exists, so it is loaded directly and bound with
                    // isAnimPackage set to true.
                    var node = ColladaDatabase.ConstructAnimatorPackacge(AnimationPackageFilename);
                    if (node == IntPtr.Zero)
                        return;
                    if (GenerateUniqueID)
                    {
                        CreateUniqueID();
                        IrrFactory.SkipColladaRootNodeChildren = false;
                        BindAnimationToNode(node, true, gameObjectUID);
                        IrrFactory.SkipColladaRootNodeChildren = true;
                    }
                    else
                    {
                        BindAnimationToNode(node, true, gameObjectUID);
                    }
					loaded = true;
                }
            }
            
			// Filters and settings are applied only after a bind; OnLoaded receives the outcome
			// either way.
			if (loaded)
            {
				SetAnimationFilter();
				Initialize();
            }
			
            OnLoaded?.Invoke(loaded);
        }

        void ConvertToColladaRootNode()
        {
            // Builds a scene from the dummy asset and binds this game object to it as a collada
            // root. The finally block releases the scene even if the binding throws.
            var fake = ColladaDatabase.ConstructScene("3d/Objects/Dummy.bdae", this.World, null);
            try
            {
                this.GameObject.BindToExistingSceneNode(fake, true);
            }
            finally
            {
                ColladaDatabase.ReleaseScene(fake);
            }
        }

        void Initialize()
        {
            // These self-assignments push values to the new animator. The clip goes first so that
            // time values apply to the selected clip. Loop reads the managed field, so it resends
            // the value last assigned in managed code.
            CurrentClip = CurrentClip;
            TimeMS = TimeMS;
            Time = Time;
            Loop = Loop;
            TimeScale = TimeScale;
        }

        public bool UseBaseFileName
        {
            get { return useBaseFileName; }
            set
            {
                if (useBaseFileName != value)
                {
                    useBaseFileName = value;
                }
            }
        }

        /// <summary>
        /// Always true, so the component reports itself as dirty.
        /// </summary>
        public bool IsDirty => true;

        string GetAnimations()
        {
            // Builds one <animation> element per file. Its name is the unsigned hash of the
            // filename exactly as listed, and its url is the file's path relative to the package
            // file. An empty list yields an empty string.
            return Filenames.Aggregate("", (acc, bdaeFilename) =>
            {
                var absoluteBdaePath = GameApplication.GetAbsolutePath(bdaeFilename);
                var relativePath = MakeRelativePath(AnimationPackageFilename, absoluteBdaePath);
                return acc + ((acc == "") ? "" : Indent1) + $"<animation name='{(uint)HashSum.FromObject(bdaeFilename).Value}' url='{relativePath}' merge='0' />";
            });
        }

        string GetClips()
        {
            var result = "";
            foreach (var filename in Filenames)
            {
                // Each file's database is opened again from its absolute path, and files whose
                // database is null contribute nothing.
                var database = ColladaDatabase.FromFile(GameApplication.GetAbsolutePath(filename), null);
                if (database != null)
                {
                    for (int i = 0; i < database.GetAnimationClipCount(); i++)
                    {
                        // The animation attribute uses the same filename hash as GetAnimations,
                        // which links each clip to its file. Clips with the same name in two files
                        // produce two elements with the same id.
                        result = result + ((result == "") ? "" : Indent2) + $"<clip id='{database.GetAnimationClip(i)}' animation='{(uint)HashSum.FromObject(filename).Value}' clip='{database.GetAnimationClip(i)}' />";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns silently unless there are at least two files and every one of them exists on
        /// disk.
        /// </summary>
        [Verb]
        public void Bake()
        {
            if (Filenames.Count <= 1)
                return;
            foreach (var filename in Filenames)
            {
                if (!System.IO.File.Exists(GameApplication.GetAbsolutePath(filename)))
                    return;
            }

            // Every ".bdae" in the path is replaced, so ".../Baked/123.bdae" becomes
            // ".../Baked/123.dae", an intermediate file written next to the package.
            var preDaeFilename = AnimationPackageFilename.Replace(".bdae", ".dae");
            var bdaeFilename = AnimationPackageFilename;
            var colladaXml =
 $@"<?xml version='1.0' encoding='ISO-8859-1' ?>
<COLLADA>
    <extra>
        <library_animation_packages>
            <animation_package id='default-package' reference='' root_bone_uid=''>
                <animations>
                    {GetAnimations()}
                </animations>
                <dictionaries>
                    <dictionary id='{"default"}' current='1'>
                        <clips id='Clips'>
                            {GetClips()}
                        </clips>
                    </dictionary>
                </dictionaries>
                <weight_tables />
                <parametric_controllers />
                <linked_nodes />
                <animation_graphs />
            </animation_package>
        </library_animation_packages>
    </extra>
</COLLADA>";

            // The Baked directory may not exist yet on a first bake, so it is created first.
            var path = System.IO.Path.GetDirectoryName(preDaeFilename);
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);

            using (var writer = new StreamWriter(Ixtarex.Util.FileExtensions.FileStream(preDaeFilename, FileMode.Create)))
            {
                writer.Write(colladaXml);
            }

            // The intermediate .dae is passed as input with the package path as output, and it is
            // deleted once ConvertDAE returns.
            ConvertDAE(preDaeFilename, bdaeFilename);

            System.IO.File.Delete(preDaeFilename);

            // Releases the cached database for the package path from the ColladaManager.
            World.GetApplicationSystem<ColladaManager>().ReleaseDatabase(bdaeFilename);
        }

        private void ConvertDAE(string inputPath, string outputPath)
        {
        }

        private void BindAnimationToNode(IntPtr animatorNode, bool isAnimPackage, string uid = null)
        {
            // Any '#' in the uid is replaced by '_' before it is passed to the native bind.
            if (uid != null)
            {
                uid = uid.Replace("#", "_");
            }

            BindAnimationToNode_private(((INativeReference)GameObject).Self, animatorNode, isAnimPackage, uid);
        }

        /// <summary>
        /// Both arguments must be absolute paths, because new Uri throws UriFormatException on
        /// relative text. For example, from "C:/game/Baked/1.bdae" to "C:/game/anims/run.bdae" the
        /// result is "../anims/run.bdae".
        /// </summary>
        static string MakeRelativePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
            if (string.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

            Uri fromUri = new Uri(fromPath);
            Uri toUri = new Uri(toPath);

            // Paths with different Uri schemes cannot be expressed relative to each other, so the
            // target is returned unchanged.
            if (fromUri.Scheme != toUri.Scheme) { return toPath; } // path can't be made relative.

            // MakeRelativeUri percent-escapes characters such as spaces, so the result is
            // unescaped back to plain path text.
            string relativePath = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());

            // For file paths, characters matching MorePath.AltDirectorySeparatorCharProperty are
            // replaced with MorePath.DirectorySeparatorCharProperty.
            if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
            {
                relativePath = relativePath.Replace(MorePath.AltDirectorySeparatorCharProperty(), MorePath.DirectorySeparatorCharProperty());
            }

            return relativePath;
        }

        #region ICinematicPlayable implementation

        /// <summary>
        /// Stops native playback from advancing on its own, so time moves only through Play. When
        /// Loop is off and only the plain culler is enabled, OnUpdate then removes the culler, and
        /// the next Play call adds it back.
        /// </summary>
        void ICinematicPlayable.BeginPlay()
        {
            TimeScale = 0;
        }

        void ICinematicPlayable.Play(float absoluteTime, float relativeTime)
        {
            if (animCullerComp == null && AnimationCullerComponent.AnimationCullerEnabled && GameObject.GetComponent<AnimationCullerComponent>() == null)
            {
                animCullerComp = GameObject.AddComponent<AnimationCullerComponent>();
            }
            // relativeTime is in seconds, so 1.5 sets TimeMS to 1500.
            TimeMS = relativeTime * 1000;
        }

        /// <summary>
        /// Removes the culler this component added for the cinematic.
        /// </summary>
        void ICinematicPlayable.EndPlay()
        {
            if (animCullerComp != null)
            {
                GameObject.RemoveComponent(animCullerComp);
                animCullerComp = null;
            }
        }
        #endregion

        #region Native methods

        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_Construct", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr AnimationBinderComponent_Construct();
        /// <summary>
        /// Creates the native object and stores it as Self. Every wrapper below passes that handle,
        /// so none of them can run before this.
        /// </summary>
        protected override void ConstructNative()
        {
            InitSelf(AnimationBinderComponent_Construct(), true);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_BindAnimationToNode_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_BindAnimationToNode_private(IntPtr self, IntPtr gameObject, IntPtr animatorSet, [MarshalAs(UnmanagedType.U1)] bool isAnimPackage, string UID);
        protected void BindAnimationToNode_private(IntPtr gameObject, IntPtr animatorSet, [MarshalAs(UnmanagedType.U1)] bool isAnimPackage, string UID)
        {
            System.IntPtr self = ((INativeReference)this).Self;
            // The UID is marshalled to a native buffer, read back with PtrToStringAnsi when the
            // buffer is non-zero, and passed to the extern. The buffer is freed after the call.
            // SetAnimationFilter and GetClipIndex follow the same steps.
            System.IntPtr __native_UID = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(UID);
UID = __native_UID == System.IntPtr.Zero ? UID : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(__native_UID);
            AnimationBinderComponent_BindAnimationToNode_private(self, gameObject, animatorSet, isAnimPackage, UID);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__native_UID);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetAnimationDictionary_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetAnimationDictionary_private(IntPtr self, IntPtr animationDictionary);
        protected void SetAnimationDictionary_private(IntPtr animationDictionary)
        {
            AnimationBinderComponent_SetAnimationDictionary_private(((INativeReference)this).Self, animationDictionary);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetAnimationFilter(IntPtr self, string trackUID, [MarshalAs(UnmanagedType.U1)] bool filterPosition, [MarshalAs(UnmanagedType.U1)] bool filterRotation, [MarshalAs(UnmanagedType.U1)] bool enablePosition, [MarshalAs(UnmanagedType.U1)] bool enableRotation);
        /// <summary>
        /// Sets an animation filter: allows to control position and rotation of each track/node separately
        /// <params name="trackUID">Track to apply filters and/or enable filtering on</params>
        /// <params name="filterPosition">Filter animation on position for given track</params>
        /// <params name="filterRotation">Filter animation on rotation for given track</params>
        /// <params name="enablePosition">Enable/Disable animation on position for given track during filtering</params>
        /// <params name="enableRotation">Enable/Disable animation on rotation for given track during filtering</params>
        /// </summary>
        public void SetAnimationFilter(string trackUID, [MarshalAs(UnmanagedType.U1)] bool filterPosition, [MarshalAs(UnmanagedType.U1)] bool filterRotation, [MarshalAs(UnmanagedType.U1)] bool enablePosition, [MarshalAs(UnmanagedType.U1)] bool enableRotation)
        {
            System.IntPtr self = ((INativeReference)this).Self;
            System.IntPtr __native_trackUID = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(trackUID);
trackUID = __native_trackUID == System.IntPtr.Zero ? trackUID : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(__native_trackUID);
            AnimationBinderComponent_SetAnimationFilter(self, trackUID, filterPosition, filterRotation, enablePosition, enableRotation);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__native_trackUID);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_EnableAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_EnableAnimationFilter(IntPtr self);
        /// <summary>
        /// Enables animation filtering
        /// </summary>
        public void EnableAnimationFilter()
        {
            AnimationBinderComponent_EnableAnimationFilter(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_DisableAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_DisableAnimationFilter(IntPtr self);
        /// <summary>
        /// Disables animation filtering
        /// </summary>
        public void DisableAnimationFilter()
        {
            AnimationBinderComponent_DisableAnimationFilter(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_ResetAnimationFilter", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_ResetAnimationFilter(IntPtr self);
        /// <summary>
        /// Disables and removes all applied filters
        /// </summary>
        public void ResetAnimationFilter()
        {
            AnimationBinderComponent_ResetAnimationFilter(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipName", CallingConvention=CallingConvention.Cdecl)]
        private static extern IntPtr AnimationBinderComponent_GetClipName(IntPtr self, int idx);
        /// <summary>
        /// The native pointer for the clip at idx is converted to a managed string through the
        /// shared UTF-8 marshaler.
        /// </summary>
        public string GetClipName(int idx)
        {
            System.IntPtr self = ((INativeReference)this).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(AnimationBinderComponent_GetClipName(self, idx));
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipIndex", CallingConvention=CallingConvention.Cdecl)]
        private static extern int AnimationBinderComponent_GetClipIndex(IntPtr self, string name);
        public int GetClipIndex(string name)
        {
            System.IntPtr self = ((INativeReference)this).Self;
            System.IntPtr __native_name = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            // If marshalling returns a zero pointer, the original name is passed through
            // unchanged.
            name = __native_name == System.IntPtr.Zero ? name : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(__native_name);
int  retVal_Converted = AnimationBinderComponent_GetClipIndex(self, name);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__native_name);
return retVal_Converted;
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipCount", CallingConvention=CallingConvention.Cdecl)]
        private static extern int AnimationBinderComponent_GetClipCount(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetCurrentClip_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetCurrentClip_private(IntPtr self, int value);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetCurrentClip_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern int AnimationBinderComponent_GetCurrentClip_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetCurrentClipLength", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetCurrentClipLength(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_HasAnimationTrackOfType", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AnimationBinderComponent_HasAnimationTrackOfType(IntPtr self, glitch.collada.SChannel.Type type);
        /// <summary>
        /// Return true if the animation has a track of the specified type
        /// </summary>
        public bool HasAnimationTrackOfType(glitch.collada.SChannel.Type type)
        {
            return AnimationBinderComponent_HasAnimationTrackOfType(((INativeReference)this).Self, type);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipStartTime", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetClipStartTime(IntPtr self, int idx);
        /// <summary>
        /// Returns the clip start time
        /// </summary>
        public float GetClipStartTime(int idx)
        {
            return AnimationBinderComponent_GetClipStartTime(((INativeReference)this).Self, idx);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipEndTime", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetClipEndTime(IntPtr self, int idx);
        /// <summary>
        /// Returns the clip end time
        /// </summary>
        public float GetClipEndTime(int idx)
        {
            return AnimationBinderComponent_GetClipEndTime(((INativeReference)this).Self, idx);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_WillReachEndAnimation", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AnimationBinderComponent_WillReachEndAnimation(IntPtr self, float deltaMs);
        /// <summary>
        /// Return true if the animation is going to reach the end of the current clip after the given delta.
        /// </summary>
        public bool WillReachEndAnimation(float deltaMs)
        {
            return AnimationBinderComponent_WillReachEndAnimation(((INativeReference)this).Self, deltaMs);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetTimeMS", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetTimeMS(IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTimeMS", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTimeMS(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTimeMSMin", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTimeMSMin(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetTime", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetTime(IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTime", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTime(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetLoop_private", CallingConvention=CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AnimationBinderComponent_GetLoop_private(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetLoop_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetLoop_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool loop);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetTimeScale", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetTimeScale(IntPtr self);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_SetTimeScale", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_SetTimeScale(IntPtr self, float timeScale);
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_GetClipLength", CallingConvention=CallingConvention.Cdecl)]
        private static extern float AnimationBinderComponent_GetClipLength(IntPtr self, int clip);
        public float GetClipLength(int clip)
        {
            return AnimationBinderComponent_GetClipLength(((INativeReference)this).Self, clip);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_Activate_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_Activate_private(IntPtr self);
        protected void Activate_private()
        {
            AnimationBinderComponent_Activate_private(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint="AnimationBinderComponent_Deactivate_private", CallingConvention=CallingConvention.Cdecl)]
        private static extern void AnimationBinderComponent_Deactivate_private(IntPtr self);
        protected void Deactivate_private()
        {
            AnimationBinderComponent_Deactivate_private(((INativeReference)this).Self);
        }
        #endregion

        #region Native properties
        /// <summary>
        /// Gets the number of clips
        /// </summary>
        public int ClipCount
        {
            // Queried from native on every read, so the loop in CurrentClip_Values makes one
            // native call per iteration.
            get
            {
                return AnimationBinderComponent_GetClipCount(((INativeReference)this).Self);
            }
        }
        /// <summary>
        /// Gets or sets the current clip
        /// </summary>
        protected int CurrentClip_private
        {
            // All reads and writes go straight to the native animator, with no managed copy.
            get
            {
                return AnimationBinderComponent_GetCurrentClip_private(((INativeReference)this).Self);
            }
            set
            {
                AnimationBinderComponent_SetCurrentClip_private(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Returns the current clip length
        /// </summary>
        [Scriptable]
        public float CurrentClipLength
        {
            get
            {
                return AnimationBinderComponent_GetCurrentClipLength(((INativeReference)this).Self);
            }
        }
        /// <summary>
        /// Gets or sets the animation time in ms
        /// </summary>
        [Range("TimeMSMin", "CurrentClipLength")]
        public float TimeMS
        {
            get
            {
                return AnimationBinderComponent_GetTimeMS(((INativeReference)this).Self);
            }
            set
            {
                AnimationBinderComponent_SetTimeMS(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Gets the minimum possible value for the TimeMS value.
        /// </summary>
        public float TimeMSMin
        {
            get
            {
                return AnimationBinderComponent_GetTimeMSMin(((INativeReference)this).Self);
            }
        }
        /// <summary>
        /// Gets or sets the animation time in %
        /// </summary>
        public float Time
        {
            get
            {
                return AnimationBinderComponent_GetTime(((INativeReference)this).Self);
            }
            set
            {
                AnimationBinderComponent_SetTime(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Gets or sets the animation's loop flag
        /// </summary>
        protected bool Loop_private
        {
            get
            {
                return AnimationBinderComponent_GetLoop_private(((INativeReference)this).Self);
            }
            set
            {
                AnimationBinderComponent_SetLoop_private(((INativeReference)this).Self, value);
            }
        }
        /// <summary>
        /// Time scale multiplier for the animation
        /// </summary>
        public float TimeScale
        {
            // Zero stops playback advancing. OnUpdate and BeginPlay both depend on this value.
            get
            {
                return AnimationBinderComponent_GetTimeScale(((INativeReference)this).Self);
            }
            set
            {
                AnimationBinderComponent_SetTimeScale(((INativeReference)this).Self, value);
            }
        }
        #endregion
    }
}
