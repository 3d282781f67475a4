using System;
#if UNITY_5_3_OR_NEWER
#else
using System.Collections.Concurrent;
#endif
using System.Collections.Generic;
using Ixtarex.Templates;
using Ixtarex.Engine.Graphics;
using Ixtarex.Aspects;
using Ixtarex.Engine.Irradiance;
using System.Threading.Tasks;
using System.Threading;
using Ixtarex.Engine.Notifications;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Interface used by system that needs to access properties of <see cref="EnvMapConfig"/>.
    /// </summary>
    public interface IEnvMapConfig
    {
        /// <summary>
        /// Returns the number of mipmaps for an environment map with the specified size.
        /// </summary>
        /// <param name="size">The size of the environment map.</param>
        /// <returns>The mipmap count of the environment map with the specified size.</returns>
        int GetMipmapCount(int size);

        /// <summary>
        /// Returns the specular power for the specified mipmap level for an environment with the specified size.
        /// </summary>
        /// <param name="size">The size of the environment map.</param>
        /// <param name="level">The mipmap level.</param>
        /// <returns>The specular power for the specified mipmap level for an environment with the specified size.</returns>
        float GetRoughness(int size, int level);

        /// <summary>
        /// Returns the mipmap level for the specified specular power for an environment map with the specified size.
        /// </summary>
        /// <param name="size">The size of the environment map.</param>
        /// <param name="roughness">The specular power.</param>
        float GetMipmapLevel(int size, float roughness);

        /// <summary>
        /// Returns the reflection normalization factor for the specified average color.
        /// </summary>
        /// <param name="avgColor">Average color of the environment map.</param>
        /// <returns>The reflection normalization factor for the specified average color.</returns>
        Vector3 GetNormalizationFactor(Color avgColor);
    }

    /// <summary>
    /// Interface to be implemented by components that support exposure compensation.
    /// </summary>
    public interface IExposureCompensated
    {
        /// <summary>
        /// Sets the linear value of requested exposure compensation.
        /// </summary>
        float ExposureCompensation { set; }

        /// <summary>
        /// Sets the linear value of the exposure index.
        /// </summary>
        float AbsoluteExposureIso100 { set; }

        /// <summary>
        /// Sets the source of exposure settings for the camera.
        /// </summary>
        ExposureModes ExposureMode { set; }
    }

    /// <summary>
    /// Interface used for node elements like Scene (<see cref="GameObjectRoot"/>) and <see cref="GameObject"/>
    /// </summary>
    public interface IGameNode : ITemplatable
    {
        /// <summary>
        /// Gets or sets the <see cref="GameObject"/>'s name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets if the <see cref="GameObject"/> is enabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets the parent object.
        /// </summary>
        GameObject ParentNode { get; }

        /// <summary>
        /// Gets the path to the <see cref="GameObject"/>, can be used in <see cref="GameObjectRoot.FindByPath"/>
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets if the components, properties are locked, no changes should be made.
        /// </summary>
        /// <returns>True if the node is locked false otherwise.</returns>
        bool IsLocked();

        /// <summary>
        /// Returns if the node has a <see cref="ComponentFlags.EditorOnly"/> on any of its components.
        /// </summary>
        /// <returns>Returns true if the node has an editor only component or one of its parents.</returns>
        bool IsEditorOnly();

        IEnumerable<GameObject> Parents { get; }
    }

    /// <summary>
    /// <see cref="ObservableGameObjectCollection"/> observer
    /// </summary>
    public interface IGameObjectCollectionObserver
    {
        /// <summary>
        /// Called when a <see cref="GameObject"/> was added.
        /// </summary>
        /// <param name="sender">The observable <see cref="GameObject"/> collection</param>
        /// <param name="item">Item added</param>
        /// <param name="index">Index of the added item</param>
        void OnItemAdded(ObservableGameObjectCollection sender, GameObject item, int index);

        /// <summary>
        /// Called when a <see cref="GameObject"/> was removed.
        /// </summary>
        /// <param name="sender">The observable <see cref="GameObject"/> collection</param>
        /// <param name="item">Item removed</param>
        /// <param name="index">Index of the removed item</param>
        void OnItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index);

        /// <summary>
        /// Called before the item is added to the collection.
        /// </summary>
        /// <param name="sender">The observable <see cref="GameObject"/> collection</param>
        /// <param name="item">Item added</param>
        /// <param name="index">Index of the added item</param>
        void OnBeforeItemAdded(ObservableGameObjectCollection sender, GameObject item, int index);

        /// <summary>
        /// Called before the item is removed from the collection.
        /// </summary>
        /// <param name="sender">The observable <see cref="GameObject"/> collection</param>
        /// <param name="item">Item removed</param>
        /// <param name="index">Index of the removed item</param>
        void OnBeforeItemRemoved(ObservableGameObjectCollection sender, GameObject item, int index);
    }

    /// <summary>
    /// Maps gamepad/pointer/accelerometer inputs to buttons
    /// </summary>
    public interface IGamepadMapper
    {
        /// <summary>
        /// Handles button changed in the mapper
        /// </summary>
        void OnButtonChanged(int button, bool pressed, Action<Gamepad.InputSource, float> onInputChanged);

        /// <summary>
        /// Handles stick changed in the mapper
        /// </summary>
        void OnStickChanged(Gamepad.Stick stick, Vector2 value, Action<Gamepad.InputSource, float> onInputChanged);

        /// <summary>
        /// Handles accelerometer changed in the mapper
        /// </summary>
        void OnAccelerationChanged(Gamepad.AccelerometerType accelIndex, Vector3 accel, Action<Gamepad.InputSource, float> onInputSourceChanged);

        /// <summary>
        /// Handles gyroscope changed in the mapper
        /// </summary>
        void OnGyroscopeChanged(Gamepad.GyroscopeType gyroIndex, Vector3 orientation, Action<Gamepad.InputSource, float> onInputSourceChanged);

        /// <summary>
        /// Handles input source axis changed in the mapper (like triggers)
        /// </summary>
        void OnAxisChanged(Gamepad.AxisType axis, float value, Action<Gamepad.InputSource, float> onInputSourceChanged);

        /// <summary>
        /// Returns the button index for an specific input source. 
        /// </summary>
        int InputSourceToButton(Gamepad.InputSource inputSource);

        /// <summary>
        /// Converts button to input source
        /// </summary>
        Gamepad.InputSource ButtonToInputSource(int buttonIndex);

        /// <summary>
        /// Converts sensor index to stick value
        /// </summary>
        bool SensorToStick(int sensorIndex, out Gamepad.Stick result);

        /// <summary>
        /// Converts sensor index to axis value (like triggers)
        /// </summary>
        bool SensorToAxis(int sensorIndex, out Gamepad.AxisType result);

        /// <summary>
        /// Converts sensor index to gyroscope index
        /// </summary>
        bool SensorToGyroscope(int sensorIndex, out Gamepad.GyroscopeType result);

        /// <summary>
        /// Converts sensor index to accelerometer index
        /// </summary>
        bool SensorToAccelerometer(int sensorIndex, out Gamepad.AccelerometerType result);
    }

    /// <summary>
    /// Interface for <see cref="Material"/>s that apply gamma.
    /// </summary>
    public interface IGammaHandler
    {
        /// <summary>
        /// The color space of textures used in the materials.
        /// </summary>
        SourceColorSpace SourceColorSpace { get; set; }
    }

    /// <summary>
    /// Interface for gramatical rule.
    /// </summary>
    public interface IGramticalRule
    {
        /// <summary>
        /// Applies the rule to a <see cref="string"/>.
        /// </summary>
        /// <param name="str">String to be processed.</param>
        /// <returns>The processed <see cref="string"/>.</returns>
        string ApplyRule(string str);
    }

    public delegate void IndexedComponentListItemDelegate(IndexedComponentListItemArgs e);

    public delegate void IndexedGameObjectListItemDelegate(IndexedGameObjectListItemArgs e);

    public interface IInputDevice
    {
        bool IsConnected { get; }
        void Dispatch(Time dt);
        event EventHandler InputReceived;
    }

    public interface IIrradianceMesh
    {
        Vector3[] GetTriangles();
        Vector3 GetSamplePosition(AxisBox3 box);
    }

    public interface IIrradianceProvider
    {
        IrradiancePoint GetIrradiancePoint(Vector3 position);
        bool GetInfluenceWeight(Vector3 pos, out float weight);
    }

    /// <summary>
    /// Interface used for material parameters that are actually compute shader Kernel variables.
    /// </summary>
    public interface IKernelParameter : IMaterialParameter
    {
        /// <summary>
        /// Gets the sampler associated with this instance
        /// </summary>
        PS3Sampler GetSampler();
    }

    /// <summary>
    /// Implementation of ILoadingScreenProvider provides GameObjects to be displayed on loading.
    /// </summary>
    public interface ILoadingScreenProvider
    {
        GameObject GameObject { get; }
        bool UpdateOnLoad { get; set; }
        bool VisibleInAllViews { get; set; }
    }

    /// <summary>
    /// Interface used to Render engine resource.
    /// </summary>
    public interface IMaterialParameter
    {
        void SetValue(int value);
        void SetValue(float value);
        void SetValue(Vector2 value);
        void SetValue(Vector3 value);
        void SetValue(Vector4 value);
        void SetValue(Texture value);
        void SetValue(Color value);
        void SetValue(Color32 value);

        void SetValue(int[] value);
        void SetValue(float[] value);
        void SetValue(Vector2[] value);
        void SetValue(Vector3[] value);
        void SetValue(Vector4[] value);
        void SetValue(Matrix4 value);
        void SetValue(Matrix4[] value);

        void SetValueTexture(IntPtr value);
        void SetValueFloatAtIndex(float value, int index);
        void SetValueMatrix4AtIndex(Matrix4 value, int index);

        int GetInt();
        float GetFloat();
        Vector2 GetVector2();
        Vector3 GetVector3();
        Vector4 GetVector4();
        Matrix4 GetMatrix4();
        Color GetColor();
        Color32 GetColor32();
        Texture GetTexture();

        int[] GetIntArray();
        float[] GetFloatArray();
        Vector2[] GetVector2Array();
        Vector3[] GetVector3Array();
        Vector4[] GetVector4Array();
        Matrix4[] GetMatrix4Array();

        int GetArraySize();
        int GetValueIntArrayIndex(int index);
        float GetValueFloatArrayIndex(int index);
        Vector2 GetValueVector2ArrayIndex(int index);
        Vector3 GetValueVector3ArrayIndex(int index);
        Vector4 GetValueVector4ArrayIndex(int index);
        Matrix4 GetValueMatrix4ArrayIndex(int index);

        Type GetValueType();

        bool IsValid { get; }
        bool IsGlobal { get; }

        /// <summary>
        /// Returns the value of a metadata item of the parameter.
        /// </summary>
        /// <returns>The value, if present, or null, otherwise.</returns>
        string GetMetadata(string key);
    }

    /// <summary>
    /// Implementation of IMaterialProvider provides overrides Materials on rendering.
    /// </summary>
    public interface IMaterialProvider
    {
        /// <summary>
        /// Returns materials
        /// </summary>
        IEnumerable<Material> Materials { get; }

        /// <summary>
        /// Overrides the material with the specified name.
        /// </summary>
        void OverrideMaterial(string name, Material material, bool keepOriginalParameters);

        /// <summary>
        /// Event called when material changes (added/removed/replaced) to a provider
        /// </summary>
        event EventHandler OnMaterialsChanged;
    }

    public interface INativeReference
    {
        IntPtr Self { get; }
    }

    public interface INavMesh
    {
        /// <summary>
        /// The NavMesh Componente has been initialized
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initialize generation the data of the NavMesh that is needed at runtime.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Distance from position down to the navmesh, probing at most down (no limit when left out); negative when none is found.
        /// </summary>
        float GetHeight(Vector3 position, float down = float.MaxValue);
        bool SnapToNavMesh(Vector3 point, Vector3 maxDistance, out Vector3 snapedPoint);
        bool IsOverNavMesh(Vector3 position, float down);

        Vector3[] TriangulateNavigableAreas();

        /// <summary>
        /// Returns the mesh used for this NavMesh.
        /// </summary>
        Vector3[] GetNavMeshTriangles();
    }

    /// <summary>
    /// An abstraction for specific platform notifications.
    /// This interface defines the contract that platform specific implementations must implement in order to provide the Notification System functionality.
    /// </summary>
    public interface INotificationSystem
    {
        /// <summary>
        /// The validator used for the registration process
        /// </summary>
        IRegistrationValidator RegistrationValidator { get; set; }

        /// <summary>
        /// The Badge Number. It's the small number displayed next to the application icon. A value between [0 - 99] or a value <= 0 to clear it.
        /// </summary>
        int BadgeNumber { get; set; }

        /// <summary>
        /// The Sound
        /// </summary>
        string SoundName { get; set; }

        /// <summary>
        /// DeviceToken as string
        /// </summary>
        string DeviceToken { get; }

        /// <summary>
        /// Schedule a local notification to be displayed based on the <see cref="NotificationArgs"/> provided.
        /// </summary>
        /// <param name="ns">The <see cref="NotificationArgs"/></param>
        /// <param name="cancelPrevious">Whether or not to cancel any previous notifications scheduled with the same key</param>
        void ScheduleLocalNotification(NotificationArgs ns, bool cancelPrevious = true);

        /// <summary>
        /// Cancel a scheduled <see cref="NotificationType.Local"/> notification with the provided key.
        /// </summary>
        /// <param name="key">The key</param>
        void CancelLocalNotification(string key);

        /// <summary>
        /// Cancel all scheduled <see cref="NotificationType.Local"/> notifications.
        /// </summary>
        void CancelAllLocalNotifications();

        /// <summary>
        /// Registers the <see cref="INotificationSystem"/> for <see cref="NotificationType.Remote"/> notifications.
        /// </summary>
        /// <remarks>
        /// This essentially means that in order to receive <see cref="NotificationType.Remote"/> push notifications
        /// calling this method from the "main thread" is required.
        /// </remarks>
        void Register();

        /// <summary>
        /// Registers the <see cref="INotificationSystem"/> for <see cref="NotificationType.Remote"/> notifications asynchronously.
        /// </summary>
        /// <remarks>
        /// This essentially means that in order to receive <see cref="NotificationType.Remote"/> push notifications
        /// calling this method from the "main thread" is required.
        /// The returned <see cref="Task"/> resuming will happen potentially on a thread other than the "main thread".
        /// </remarks>
        /// <param name="ct">The <see cref="CancellationToken"/></param>
        /// <returns>The resulting <see cref="Task"/></returns>
        Task RegisterAsync(CancellationToken ct);

        /// <summary>
        /// Unregisters the <see cref="INotificationSystem"/> for <see cref="NotificationType.Remote"/> notifications.
        /// </summary>
        /// <remarks>
        /// This essentially means that in order to receive <see cref="NotificationType.Remote"/> push notifications
        /// calling this method from the "main thread" is required.
        /// </remarks>
        void Unregister();

        /// <summary>
        /// Unregisters the <see cref="INotificationSystem"/> for <see cref="NotificationType.Remote"/> notifications asynchronously.
        /// </summary>
        /// <remarks>
        /// This essentially means that in order to receive <see cref="NotificationType.Remote"/> push notifications
        /// calling this method from the "main thread" is required.
        /// The returned <see cref="Task"/> resuming will happen potentially on a thread other than the "main thread".
        /// </remarks>
        /// <param name="ct">The <see cref="CancellationToken"/></param>
        /// <returns>The resulting <see cref="Task"/></returns>
        Task UnregisterAsync(CancellationToken ct);

        /// <summary>
        /// Starts the system. Said otherwise, resumes the system after <see cref="Pause"/> was called.
        /// </summary>
        void Start();

        /// <summary>
        /// Pauses the system.
        /// Functionality such as <see cref="ScheduleLocalNotification"/> will still work, but the system won't display anything to the user.
        /// This is useful for when the application is placed in the background.
        /// </summary>
        void Pause();

        /// <summary>
        /// Gets whether or not the system is paused.
        /// </summary>
        bool IsPaused { get; }

        /// <summary>
        /// Gets the list of local notifications that resulted in the app being launched.
        /// </summary>
        IEnumerable<Notification> LaunchNotifications { get; }

        /// <summary>
        /// Gets a <see cref="INotificationSystemContext"/> containing various feature flags and/or configurations for the specific platform
        /// implementation.
        /// </summary>
        INotificationSystemContext Context { get; }

        /// <summary>
        /// Event fired in the event that the Device Token has received.
        /// </summary>
        event EventHandler<string> DeviceTokenReceived;

        /// <summary>
        /// Event fired in the event that the system has received a notification.
        /// </summary>
        event EventHandler<Notification> NotificationReceived;

        /// <summary>
        /// Event fired in the event the an alert notification was shown, and got dismissed by the user.
        /// The event is fired with the value of the alert closed. If the alert has actions besides "dismiss", those events are not signaled by this event.
        /// </summary>
        event EventHandler<int> AlertWasDismissed;
    }

    /// <summary>
    /// A context is specific to a platform and has various feature flags and/or configurations.
    /// </summary>
    public interface INotificationSystemContext
    {
        /// <summary>
        /// Whether or not the system supports the "Badge" feature.
        /// </summary>
        bool IconBadgeAvailable { get; }

        /// <summary>
        /// Defines how a notification's key should be formatted.
        /// </summary>
        NotificationKeyFormat KeyFormat { get; }

        /// <summary>
        /// Defines how a remote notification's token should be formatted.
        /// </summary>
        NotificationEndpointFormat EndpointFormat { get; }
    }

    /// <summary>
    /// Interface description for systems that use Performance Options.
    /// </summary>
    public interface IPerformanceOptionApplier
    {
        /// <summary>
        /// Callback that is triggered when a Performance Option value changed.
        /// The Performance Option system calls <see cref="IPerformanceOptionApplier.ApplyPerformanceOption"/> on all registered
        /// performance option appliers.
        /// During this call the returned dictionary contains the current performance option that have [fullpath -> value] relations.
        /// (see <see cref="PerformanceOptionsManager.AddApplier"/>)
        /// </summary>
        bool ApplyPerformanceOption(string setting, object value);
    }

    /// <summary>
    /// Interface description for systems that provide options
    /// </summary>
    public interface IPerformanceOptionProvider
    {
        /// <summary>
        /// Exposes a dictionary containing all defined options.
        /// The dictionary is in the form [fullpath => value]
        /// </summary>
        IReadOnlyDictionary<string, object> Options { get; }

    }

    /// <summary>
    /// Interface of poolable objects
    /// </summary>
    public interface IPoolable
    {
        /// <summary>
        /// Called by the Pool when an initial allocation is being performed.
        /// A minimum set of data should be performed at this point to reserve memory.
        /// This will keep the IPoolable in its recyclable status.
        /// </summary>
        void Init();

        /// <summary>
        /// The Pool calls this when a instance is taken out the pool for usage.
        /// This is where the class should setup for usage and resume its internal operations.
        /// </summary>
        void Take();

        /// <summary>
        /// The Pool calls this when a instance is returned to the pool.
        /// This is where the class should not be used anymore and its internal operations should be suspended.
        /// </summary>
        void Free();

        /// <summary>
        /// Read-only property telling whether the class is still suitable for Recycling; when false
        /// the Pool should destroy the instance instead.
        /// Do not serialize this property.
        /// </summary>
        bool CanRecycle { get; }

        /// <summary>
        /// This method is called in whenever the instance is recyclable but as a new instance with 
        /// new properties is being requested from the pool.
        /// In here the class should clean its properties so that it goes through Init() for a return in 
        /// the pool.
        /// </summary>
        void Recycle();

        /// <summary>
        /// This method is called in whenever the instance is no longer need and the pool destroys the reference
        /// when doing clean up.
        /// </summary>
        void Destroy();
    }

    /// <summary>
    /// Interface post process systems implement
    /// </summary>
    public interface IPostProcess
    {
        /// <summary>
        /// Post process has been called.
        /// </summary>
        /// <param name="source">the source render target that has been processed</param>
        /// <param name="target">the target render target containing the post processed effect. 
        /// This parameter is null if the post process should directly render to the backbuffer</param>
        /// <param name="renderInfo">current render information</param>
        /// <param name="pass">the current pass [0, PostProcessPassCount)</param>
        void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass);

        /// <summary>
        /// Method that checks whether the effect is enabled
        /// </summary>
        bool PostProcessEnabled { get; }

        /// <summary>
        /// Method that checks how many passes are involved in post processing.
        /// </summary>
        int PostProcessPassCount { get; }

        /// <summary>
        /// Method that returns the post process render layer
        /// </summary>
        string RenderLayer { get; }
    }

    public interface IPostRenderModule
    {
        /// <summary>
        /// Queries the module to verify if it wants to run on target device.
        /// </summary>
        /// <param name="renderInfo">Data about this rendering process.</param>
        /// <returns>True if the module wants to run on the specified render target with this render info.
        /// Otherwise is must return false.
        /// This is different from <see cref="IPostProcess"/> because a post render module must implements multiple effects.</returns>
        bool IsPostRenderActive(RenderInfo renderInfo);
        /// <summary>
        /// This call allows the post render module to prepare and execute additional post render effects on the generated image. 
        /// </summary>
        /// <param name="passCreator">The object responsible for creating rendering passes.</param>
        /// <param name="renderInfo">The "working" version of the RenderInfo. This object is not
        /// intented to be used outside the current camera's rendering.</param>
        /// <param name="src">Generated image.</param>
        /// <param name="dest">Destination of the final additional post render pass. If this is null
        /// backbuffer should be used instead.</param>
        /// <param name="filter">Current render filter.</param>
        /// <param name="root">The root object to be attached in the postPasses node. </param>
        void PostRender(IRenderPassCreator passCreator, RenderInfo renderInfo, RenderTarget src, RenderTarget dest, RenderFilter filter, GameObject root = null);
    }

    /// <summary>
    /// An interface used to verify a notification system registration or unregistration.
    /// The purpose of this interface is to validate different logic in with the specific system(s) supports.
    /// </summary>
    public interface IRegistrationValidator
    {
        /// <summary>
        /// Determines whether or not the <see cref="INotificationSystem"/> should be registered.
        /// A platform specific implementation contract checks for different settings and preconditions.
        /// </summary>
        /// <param name="system">The <see cref="INotificationSystem"/></param>
        /// <returns>True if the system should be registered, false otherwise.</returns>
        bool ShouldRegister(INotificationSystem system);

        /// <summary>
        /// Determines whether or not the <see cref="INotificationSystem"/> should be unregistered.
        /// A platform specific implementation contract checks for different settings and preconditions.
        /// </summary>
        /// <param name="system">The <see cref="INotificationSystem"/></param>
        /// <returns>True if the system should be unregistered, false otherwise.</returns>
        bool ShouldUnregister(INotificationSystem system);
    }

    /// <summary>
    /// Represents an object that can be used to set a render layer on an <see cref="Component"/>
    /// and also determine if it has an <see cref="Component"/> with the checked render layer.
    /// </summary>
    public interface IRenderLayerable
    {
        /// <summary>
        /// Checks all components if they have an effective render layer and return the result.
        /// </summary>
        /// <param name="renderLayer">Render layer to check.</param>
        /// <returns>True if the has one or more enabled components with the same bit set on <see cref="Component.RenderLayer"/></returns>
        bool HasEffectiveRenderLayer(int renderLayer);
    }

    /// <summary>
    /// User defined render commands for <see cref="RenderInfo"/>.<see cref="RenderTarget"/>.
    /// The pass still follows scene render queue.
    /// </summary>
    public interface IRenderPassCreator
    {
        /// <summary>
        /// Allows to do custom draw calls outside the regular scene draw queue. Use this
        /// function in case there is need for a literal pass that will be done at a specific 
        /// location in the rendering history.
        /// If the <see cref="RenderInfo"/>.<see cref="RenderTarget"/> is missing it will use backbuffer.
        /// If the ClearBufferMask is not specified the entire buffer will be cleared.
        /// </summary>
        /// <param name="target">the render target to use to configure rendering</param>
        /// <param name="drawFunc">user defined draw function to be used in this particular pass</param>
        /// <param name="clearBufferBits">What buffers to clear.</param>
        /// <param name="threadMode">The <see cref="ThreadMode"/> to use for this pass.</param>
        void RenderPass(RenderTarget target, Action<IRenderPassContext> drawFunc, ClearBufferBit clearBufferBits = ClearBufferBit.All,
            GraphicsSystem.ThreadMode threadMode = GraphicsSystem.ThreadMode.Immediate);

        /// <summary>
        /// This method exists mainly to be able to use the SynchronousDrawCall, therefore
        /// adding multiple sub-passes. This will allow the engine to split the work over multiple
        /// threads, and in the future, over multiple devices (ie: 2 cores, as in each device has a core, that is 2 devices, 2 cores).
        /// </summary>
        void RenderSubpass(Action<IRenderPassContext> drawFunc);

        /// <summary>
        /// Exposes the Scene Depth Texture that should be used inside the RenderPassCreator context
        /// </summary>
        Texture SceneDepthTexture { get; }
    }

    /// <summary>
    /// Described a version resource that can be used to request the latest version with VersionedResourceSystem
    /// </summary>
    public interface IResource
    {
        string ResourceName { get; }
    }

    /// <summary>
    /// Interface used by systems to obtain mesh components from a game object.
    /// </summary>
    public interface IStaticBatchMeshProvider
    {
        /// <summary>
        /// Returns all mesh components that are present on a <see cref="GameObject"/> and
        /// all its children that have a <see cref="MatrixComponent"/> on them.
        /// </summary>
        /// <param name="go">The game object.</param>
        /// <returns>The mesh components.</returns>
        IEnumerable<MeshComponent> GetMeshesHavingMatrixAnimation(GameObject go);
    }

    /// <summary>
    /// ISystem interface to be used for new systems that might require every game frame the chance to update.
    /// </summary>
    public interface ISystem
    {
        /// <summary>
        /// Method called when the ISystem is created (after constructor).
        /// </summary>
        void OnCreate();

        /// <summary>
        /// Method called when a game frame has to run.
        /// </summary>
        void OnUpdate(double dt);
        
        /// <summary>
        /// Method called when the ISystem is to be destroyed.
        /// </summary>
        void OnDestroy();
    }

    /// <summary>
    /// Texture interface for 2D structured texture.
    /// </summary>
    public interface ITextureSurface
    {
        /// <summary>
        /// The width of the texture in texels
        /// </summary>
        int Width { get; }

        /// <summary>
        /// The height of the texture in texels
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Bytes per row of the pixel data
        /// </summary>
        int Stride { get; }

        /// <summary>
        /// The total size of the texture data in bytes
        /// </summary>
        int SizeInBytes { get; }

        /// <summary>
        /// The pixel format that is used by the texture
        /// </summary>
        PixelFormat Format { get; }

        void SetPixels(Array pixels);
        void SetPixels(System.IntPtr pixels);
        void GetPixels(Array pixels);
    }

    /// <summary>
    /// Texture interface for 3D structured texture.
    /// </summary>
    public interface ITextureSurface3D
    {
        /// <summary>
        /// The width of the texture in texels
        /// </summary>
        int Width { get; }

        /// <summary>
        /// The height of the texture in texels
        /// </summary>
        int Height { get; }

        /// <summary>
        /// The depth of the texture in texels
        /// </summary>
        int Depth { get; }

        /// <summary>
        /// Bytes per row of the pixel data
        /// </summary>
        int Stride { get; }

        /// <summary>
        /// Bytes per slice of the pixel data
        /// </summary>
        int SliceStride { get; }

        /// <summary>
        /// The total size of the texture data in bytes
        /// </summary>
        int SizeInBytes { get; }

        /// <summary>
        /// The pixel format that is used by the texture
        /// </summary>
        PixelFormat Format { get; }

        void SetPixels(Array pixels);
        void SetPixels(System.IntPtr pixels);
    }

    /// <summary>
    /// Interface for components that can be ungrouped from a group, even if they happen to be group members at creation time.
    /// </summary>
    public interface IUngroupableComponent
    {
        /// <summary>
        /// Checks if the element is part of a particular group. When a group is set a part of <see cref="ComponentGroups"/> is created.
        /// </summary>
        /// <param name="group">The group to check.</param>
        /// <returns>True if the element has <see cref="ComponentFlags"/> specified included Elements group.</returns>
        bool IsGroupMember(ComponentGroup group);

        /// <summary>
        /// Event that is fired when the ungroupable is dynamically added or removed from a group using SetGroup.
        /// </summary>
        event Action<Component, ComponentGroup> GroupMembershipChanged;
    }
    
    /// <summary>
    /// Used for rendering the world.
    /// </summary>
    public interface IWorldRenderer
    {
        /// <summary>
        /// Renders the world.
        /// </summary>
        /// <param name="renderInfo">Render State</param>
        /// <param name="target">Render Target</param>
        /// <param name="filter">Render Filter</param>
        /// <param name="techniqueMapId">Technique Map Id</param>
        void Render(RenderInfo renderInfo, RenderTarget target, RenderFilter filter, int techniqueMapId, GameObject root);
    }

    /// <summary>
    /// A volume that influences positions inside and around it.
    /// </summary>
    public interface Volume
    {
        bool GetInnerInfluence(Vector3 pos, out float innerDist, out float innerWeight);
        bool GetOuterInfluence(Vector3 pos, out float outerDist, out float outerWeight);
        Matrix4 GetVolumeToWorld();
    }
}
