using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Wrapper around a native scene database (.bdae): its node tree, materials and animation
    /// clips, and the scenes and animators the renderer builds from scene files. The databases
    /// themselves are cached by the ColladaManager system.
    /// </summary>
    public class ColladaDatabase
    {
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ColladaDatabase_GetRootNodeCount_private(IntPtr database);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabase_GetRootNode_private(IntPtr database, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabase_GetMaterial_private(IntPtr database, string uid);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ColladaDatabase_GetAnimationClipCount_private(IntPtr database);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabase_GetAnimationClip_private(IntPtr database, int index);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabase_ConstructScene_private(string fileName, IntPtr world, IntPtr factory);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabase_FindSceneNode_private(IntPtr root, string uid);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaDatabase_ReleaseScene_private(IntPtr scene);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabase_ConstructAnimator_private(string fileName);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabase_ConstructAnimatorPackage_private(string fileName);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ColladaDatabase_PreloadShaders_private(string fileName);

        /// <summary>
        /// The UID the scene reader gives the root of a scene file's template.
        /// </summary>
        const string RootUID = "$default";

        ColladaDatabase(string sourceName, IntPtr handle)
        {
            SourceName = sourceName;
            Handle = handle;
        }

        /// <summary>
        /// The database of the file, loaded through the ColladaManager's cache. Handle is zero when
        /// the renderer could not open it.
        /// </summary>
        public static ColladaDatabase FromFile(string fileName, ColladaFactory factory)
        {
            var manager = GameApplication.Instance.GetSystem<ColladaManager>();
            var handle = factory == null ? manager.GetDatabase(fileName) : manager.GetDatabase(fileName, ((INativeReference)factory).Self);
            return new ColladaDatabase(fileName, handle);
        }

        public IntPtr Handle { get; }

        public string SourceName { get; }

        /// <summary>
        /// The top-level nodes of the scene.
        /// </summary>
        public IEnumerable<ColladaDatabaseNode> Children
        {
            get
            {
                int count = ColladaDatabase_GetRootNodeCount_private(Handle);
                for (int i = 0; i < count; i++)
                    yield return new ColladaDatabaseNode(ColladaDatabase_GetRootNode_private(Handle, i));
            }
        }

        public ColladaMaterial GetMaterial(string uid)
        {
            return new ColladaMaterial(SourceName, ColladaDatabase_GetMaterial_private(Handle, uid));
        }

        public int GetAnimationClipCount()
        {
            return ColladaDatabase_GetAnimationClipCount_private(Handle);
        }

        public string GetAnimationClip(int index)
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaDatabase_GetAnimationClip_private(Handle, index));
        }

        /// <summary>
        /// A new scene of the file in the world. The caller releases it with ReleaseScene once an
        /// object is bound to it.
        /// </summary>
        public static IntPtr ConstructScene(string fileName, World world, ColladaFactory factory)
        {
            return ColladaDatabase_ConstructScene_private(fileName, ((INativeReference)world).Self, factory == null ? IntPtr.Zero : ((INativeReference)factory).Self);
        }

        public static void ReleaseScene(IntPtr scene)
        {
            ColladaDatabase_ReleaseScene_private(scene);
        }

        /// <summary>
        /// The scene node of an animator over the clips of a scene file; zero when it has none.
        /// </summary>
        public static IntPtr ConstructAnimator(string fileName)
        {
            return ColladaDatabase_ConstructAnimator_private(fileName);
        }

        /// <summary>
        /// The scene node of an animator over a baked animation package file; zero when it fails.
        /// </summary>
        public static IntPtr ConstructAnimatorPackacge(string fileName)
        {
            return ColladaDatabase_ConstructAnimatorPackage_private(fileName);
        }

        public static void PreloadShaders(string fileName)
        {
            ColladaDatabase_PreloadShaders_private(fileName);
        }

        /// <summary>
        /// True when the template is, or derives from, the root of a scene file's template.
        /// </summary>
        public static bool IsColladaRoot(TObject obj)
        {
            return obj.BasesAndSelf().Any(n => RootUID.Equals(n.GetAnnotation("ColladaUID")));
        }

        /// <summary>
        /// The scene node an object made from the template binds to. A scene file's root gets a
        /// new scene, which the caller owns (hasOwnership) and releases; a node inside it is found
        /// in the scene of the object being built around it. Zero for a template that no scene
        /// file declares.
        /// </summary>
        public static IntPtr GetGameObjectSceneNode(Type targetType, TNode sourceNode, TemplateContext context, out bool hasOwnership)
        {
            hasOwnership = false;
            var declaring = sourceNode.BasesAndSelf().FirstOrDefault(n => n.HasAnnotation("ColladaUID"));
            if (declaring == null)
                return IntPtr.Zero;

            var uid = (string)declaring.GetAnnotation("ColladaUID");
            var parent = context.PeekInstance() as GameObject;
            if (uid == RootUID)
            {
                var world = (World)context["World"] ?? parent.World;
                var scene = ConstructScene(declaring.SourceName, world, null);
                hasOwnership = scene != IntPtr.Zero;
                return scene;
            }
            if (parent == null)
                return IntPtr.Zero;
            return ColladaDatabase_FindSceneNode_private(((INativeReference)parent).Self, uid);
        }
    }

    /// <summary>
    /// One node of a scene database: a game object or a component, with the UID the scene
    /// templates keep in their "ColladaUID" annotation.
    /// </summary>
    public class ColladaDatabaseNode
    {
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern SceneNodeType ColladaDatabaseNode_GetType_private(IntPtr node);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabaseNode_GetName_private(IntPtr node);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabaseNode_GetUID_private(IntPtr node);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ColladaDatabaseNode_GetChildCount_private(IntPtr node);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ColladaDatabaseNode_GetChild_private(IntPtr node, int index);

        internal ColladaDatabaseNode(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public SceneNodeType Type => ColladaDatabaseNode_GetType_private(Handle);

        public string Name => (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaDatabaseNode_GetName_private(Handle));

        public string UID => (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaDatabaseNode_GetUID_private(Handle));

        public IEnumerable<ColladaDatabaseNode> Children
        {
            get
            {
                int count = ColladaDatabaseNode_GetChildCount_private(Handle);
                for (int i = 0; i < count; i++)
                    yield return new ColladaDatabaseNode(ColladaDatabaseNode_GetChild_private(Handle, i));
            }
        }
    }
}
