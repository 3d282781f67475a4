/*
 * Runs a SEQ script as a component of a game object and presents the script's public value blocks
 * as editable properties. The XML is loaded through a per-world cache when the component is
 * created, and again when the path changes or the file is reloaded. The host and state machine are
 * only created on start or re-activation, and each update then advances the host and raises
 * UpdateState. Exposed parameters are kept in a table that is rebuilt on every reload; values the
 * user has set are copied onto the new blocks by display name. Debug events from whichever
 * sequence the host is currently running pause, resume or step the world.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Sequences.Blocks;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using Color = Ixtarex.Engine.Color;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Provides behaviour defined using the SEQ scripting language.
    /// </summary>
    [Scriptable]
    [Component("Scripting/Sequence", false)]
    public class SequenceComponent : Component, IScriptComponent, IPropertyProvider, IDisposable
    {
        /// <summary>
        /// Kept apart from the property so the setter can skip unchanged values and defer loading
        /// until creation.
        /// </summary>
        private string sequencePath = null;
        private Random random;

        /// <summary>
        /// A non-null host means the sequence is running: reload uses it to decide whether to
        /// restart, and OnActivate uses it to detect a stopped component. It is set to null
        /// whenever loading or updating throws.
        /// </summary>
        protected ISequenceHost host;
        private StateMachine stateMachine;
        protected Sequence sequence;
        /// <summary>
        /// Shared per world and assigned lazily by InitLoadingCacheEvents, so anything that reads
        /// XML must run that method first.
        /// </summary>
        protected SequenceCacheComponent sequenceCache;

        [FileName("Sequence", "*.seq")]
        public virtual string SequencePath
        {
            get { return this.sequencePath; }
            set
            {
                if (this.sequencePath != value)
                {
                    this.sequencePath = value;
                    // only reload the sequence if this component has been created, else the sequence gets loaded at component creation
                    if (this.Created)
                        this.OnSequencePathChanged(value);
                }
            }
        }
        
        public bool KeepInHeadless { get; set; } = true;
        

        /// <summary>
        /// Keyed by the unique display name plus "." plus the reflected property name, for example
        /// "Speed (0).Value" when a block named Speed has an exposed property Value and the name
        /// Speed is already taken.
        /// </summary>
        private Dictionary<string, ExposedParameter> exposedParameters = new();

        [Browsable(false)]
        [Scriptable]
        public int stateNum { get; set; }

        [Scriptable]
        [TemplateIgnore(true)]
        [Browsable(false)]
        public float StateTime { get; private set; }

        [Scriptable]
        [TemplateIgnore(true)]
        [Browsable(false)]
        public float StateRandomNumber { get; private set; }

        [TemplateIgnore(true)]
        [Scriptable]
        [Browsable(false)]
        public float RandomNumber
        {
            // Next(0, 100) yields an integer from 0 to 99, so the float returned is always whole.
            get { return this.random.Next(0, 100); }
        }

        static SequenceComponent()
        {
            // Only native event creation is routed to the engine profiler; push and pop are
            // registered as empty callbacks.
            Ixtarex.Sequences.Profiler.CreateNativeStringCallback = eventName => Profiler.CreateNativeProfilerEvent(eventName);
            Ixtarex.Sequences.Profiler.PushEventManagedStringCallback = eventName => { };
            Ixtarex.Sequences.Profiler.PushEventNativeStringCallback = nativeEventName => { };
            Ixtarex.Sequences.Profiler.PopEventCallback = () => { };
        }
        
       
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceComponent"/> class.
        /// </summary>
        public SequenceComponent()
        {
            this.random = new Random();

            // state machine always updated, as load on level
            this.stateMachine = new StateMachine(this);
            // Subscribed in the constructor so that state time and the per-state random number are
            // reset ahead of any handler added later through the EnterState accessor.
            this.stateMachine.EnterState += this.stateMachine_EnterState;

            this.sequence = null;
        }
        /// <summary> Resets all parameters by the ones stored in the Sequence file. </summary>
        public void ResetExposedParameters()
        {
            ReloadSequenceAndParameters(replaceSequenceCache: true);
        }

        /// <summary>
        /// Resolves the path against the application data folder; LoadSequence checks existence
        /// through TalrolinStream instead, so the two checks can disagree.
        /// </summary>
        public bool IsPathValid => !string.IsNullOrEmpty(SequencePath) && File.Exists(System.IO.Path.GetFullPath(System.IO.Path.Combine(GameApplication.Instance.DataPath, SequencePath)));
        
        private Dictionary<string, ExposedParameter> GetOverridenParameters()
        {
            // Only user-set values survive a reload; keys are display names, which is what
            // CreateExposedParameter matches against in the new table.
            return exposedParameters.Values.Where(param => param.overridenByUser).ToDictionary(param => param.displayedName, param => param);
        }

        /// <summary>
        /// Leaves sequence unchanged when skipped for headless mode or when the file does not
        /// exist, so callers must test sequence for null afterwards.
        /// </summary>
        protected virtual void LoadSequence(bool replaceSequenceCache = false)
        {
            try {
                if (!KeepInHeadless && this.World.Headless)
                {
                    return;
                }
                if (!TalrolinStream.Exists(SequencePath))
                {
                    return;
                }
                // Must come before the cache is read, because sequenceCache stays null until this
                // runs.
                InitLoadingCacheEvents();

                // Passing true makes the cache re-read the file instead of returning the stored
                // document.
                var xDocument = sequenceCache.GetXml(SequencePath, replaceSequenceCache);
                if (xDocument != null)
                {
                    var seqPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(GameApplication.Instance.DataPath, SequencePath));
                    this.sequence = SequenceLoader.FromXml(xDocument, null, true, false, false, true, seqPath, this);
                }
            }
            catch (Exception e)
            {
                // Clearing the host stops OnUpdate from driving a host whose sequence failed to
                // load; the original error is kept as the inner exception.
                this.host = null;
                throw new SequenceException("Could not load sequence " + this.SequencePath, e);
            }
        }

        private void UnloadSequence()
        {
            sequence?.Dispose();
            sequence = null;
            host?.Dispose();
            host = null;
            exposedParameters?.Clear();
            // Raised so property views drop the now-empty parameter list.
            PropertyProviderChanged?.Invoke(this, EventArgs.Empty);
        }

        private void LoadExposedParameters(Dictionary<string, ExposedParameter> overridenParameters = null)
        {
            if (!KeepInHeadless && this.World.Headless)
            {
                return;
            }
            // If LoadSequence returned early or found no XML, sequence is null and there is
            // nothing to expose.
            if (sequence == null)
            {
                return;
            }
            // Top-level blocks are scanned first and then each macro block, so top-level names
            // keep the plain name and later duplicates get numbered suffixes.
            LoadExposedParameters(sequence.Blocks, overridenParameters);
            foreach (var macroBlock in sequence.MacroBlocks)
            {
                LoadExposedParameters(macroBlock.Blocks, overridenParameters);
            }
            PropertyProviderChanged?.Invoke(this, EventArgs.Empty);
        }

        private void LoadExposedParameters(IEnumerable<Block> blocks, Dictionary<string, ExposedParameter> overridenParameters = null)
        {
            // Only public value blocks are exposed; unnamed blocks and enum blocks whose type name
            // does not resolve through Type.GetType are skipped below.
            foreach (var block in blocks.OfType<ValueBlock>().Where(block => block.Scope == ValueBlock.ScopeEnum.Public))
            {
                if (!string.IsNullOrEmpty(block.Name) 
                    && (!(block is EnumBlock enumBlock) 
                        || !string.IsNullOrWhiteSpace(enumBlock.EnumType.Value) 
                        && Type.GetType(enumBlock.EnumType.Value) != null))  // if it's an enum property, the concrete enum type needs to be valid
                {
                    // One parameter is created for each property of the block type whose
                    // BlockPropertyAttribute is marked exposable.
                    foreach (var property in block.GetType().GetProperties().Where(prop => IsExposedProperty(prop)))
                    {
                        CreateExposedParameter(block, property, overridenParameters);
                    }
                }
            }
        }

        private bool IsExposedProperty(PropertyInfo property)
        {
            // Properties without the attribute are never exposed.
            BlockPropertyAttribute attribute = property.GetCustomAttribute(typeof(BlockPropertyAttribute)) as BlockPropertyAttribute;
            if (attribute == null)
            {
                return false;
            }
            return attribute.Exposable;
        }

        private void CreateExposedParameter(ValueBlock block, PropertyInfo property, Dictionary<string,ExposedParameter> overridenParameters)
        {
            ExposedParameter exposedParameter = new ExposedParameter { 
                block=block, property = property, 
                displayedName = GetUniqueName(block.Name) 
            };
            // A match copies the old block's value onto the new block by reflection and keeps the
            // override flag, so a later reload preserves it again.
            if (overridenParameters != null && overridenParameters.TryGetValue(exposedParameter.displayedName, out ExposedParameter param))
            {
                exposedParameter.property.SetValue(exposedParameter.block, param.property.GetValue(param.block));
                exposedParameter.overridenByUser = true;
            }
            // Add throws on an existing key; uniqueness comes from GetUniqueName checking the
            // table as it is filled.
            exposedParameters.Add(exposedParameter.displayedName + "." + property.Name, exposedParameter);
        }  
        
        private void ReloadSequenceAndParameters(bool replaceSequenceCache = false, Dictionary<string, ExposedParameter> overridenParameters = null)
        {
            // Unload first so the old host and sequence are disposed and the parameter table is
            // empty before it is rebuilt. Otherwise GetUniqueName would number the new names
            // against the stale entries. A sequence that was running runs again once reloaded.
            bool running = this.host != null;
            UnloadSequence();
            LoadSequence(replaceSequenceCache);
            LoadExposedParameters(overridenParameters);
            if (running)
            {
                this.LoadHostAndStateMachine();
                this.sequence?.OnStart();
            }
        }

        /// <summary> Adds an index to the name such that it's unique, if needed. Depends on the current exposedParameters. </summary>
        private string GetUniqueName(string originalName)
        {
            // Example: with an entry already shown as Speed, the loop tries "Speed (0)", then
            // "Speed (1)" if that is also taken, and returns the first one that is free.
            if (exposedParameters.FirstOrDefault(param => param.Value.displayedName == originalName).Key != default)
            {
                int count = 0;
                string candidateName;
                do
                {
                    candidateName = string.Format("{0} ({1})", originalName, count++);
                } while (exposedParameters.Values.Any(param => param.displayedName == candidateName));
                return candidateName;
            }
            return originalName;
        }

        protected virtual ISequenceHost CreateHostInstance()
        {
            // Virtual so derived components can supply their own host; the host is given the
            // shared state machine.
            return new SequenceHost(this, stateMachine);
        }

        /// <summary>
        /// Requires a loaded sequence. The host is linked both ways before SetSequence runs, and
        /// the debug handler is attached before that call so a change it reports is seen.
        /// </summary>
        protected void CreateHost()
        {
            this.host = CreateHostInstance();
            this.host.Sequence = this.sequence;
            this.sequence.Init(this.host);
            this.host.CurrentSequenceExecutedChanged += this.Host_CurrentSequenceExecutedChanged;
            this.host.SetSequence(this.sequence);
        }
        
        private void Host_CurrentSequenceExecutedChanged(object sender, Ixtarex.Sequences.PropertyChangedEventArgs e)
        {
            // Debug handlers move from the old sequence to the new one, so only the sequence
            // currently executed can pause, continue or step the world, and none is subscribed
            // twice.
            var oldSeq = e.OldValue as Sequence;
            var newSeq = e.NewValue as Sequence;
            if (oldSeq?.DebugContext != null)
            {
                oldSeq.DebugContext.BreakpointReached -= this.host_BreakpointReached;
                oldSeq.DebugContext.Continue -= this.Sequence_Continue;
                oldSeq.DebugContext.Step -= this.Sequence_Step;
            }
            if (newSeq?.DebugContext != null)
            {
                newSeq.DebugContext.BreakpointReached += this.host_BreakpointReached;
                newSeq.DebugContext.Continue += this.Sequence_Continue;
                newSeq.DebugContext.Step += this.Sequence_Step;
            }
        }

        /// <summary>
        /// Links one reflected property to the block instance that owns it, together with its
        /// unique display name and whether the user has set its value.
        /// </summary>
        private class ExposedParameter
        {
            public ValueBlock block;
            public PropertyInfo property;
            public string displayedName;
            public bool overridenByUser;
        }

        private void host_BreakpointReached(object sender, InstanceEventArgs e)
        {
            // Resume is handed to the world so that the host continues when the world leaves the
            // breakpoint pause.
            this.World.PauseNow(this.Resume);
            this.World.Pause();
        }

        private void Sequence_Continue(object sender, EventArgs e)
        {
            this.World.PlayMode = PlayMode.Playing;
            this.World.Unpause();
        }

        private void Sequence_Step(object sender, EventArgs e)
        {
            // The world is only unpaused when the host reports that a step was taken; the debug
            // context then gets a continue notice.
            if (this.host.Step())
            {
                this.World.PlayMode = PlayMode.Playing;
                this.World.Unpause();
                if (this.sequence.DebugContext != null)
                    this.sequence.DebugContext.OnContinue();
            }
        }

        public void Resume()
        {
            this.host.Resume();
        }

        public void Dispose()
        {
            if (this.host != null)
            {
                this.host.Dispose();
                this.host.CurrentSequenceExecutedChanged -= this.Host_CurrentSequenceExecutedChanged;
                this.host = null;
            }

            if (this.sequence != null)
            {
                this.sequence.Dispose();
                this.sequence = null;
            }
        }

        private void stateMachine_EnterState(object sender, StateChangedEventArgs e)
        {
            // Called on each state entry, so StateTime measures time since the last transition and
            // StateRandomNumber stays fixed, from 0 to 99, for the whole state.
            this.StateTime = 0;
            this.StateRandomNumber = this.random.Next(0, 100);
        }

        [Scriptable]
        public void Log(string message)
        {
            this.GameLog(message);
        }

        public void GameLog(string message)
        {
        }

        /// <summary>
        /// StateTime advances every frame, even without a host, and UpdateState is raised after the
        /// host update whether or not a host exists.
        /// </summary>
        public override void OnUpdate()
        {
            this.StateTime += this.World.DeltaTime.Seconds;
            if (this.host != null)
            {
                try
                {
                    this.host.Update(this.World.DeltaTime.Seconds);
                }
                catch (Exception e)
                {
                    // Clearing the host stops later frames from updating a failed sequence until
                    // it is loaded again.
                    this.host = null;
                    throw new SequenceException("Error while updating sequence " + this.SequencePath, e);
                }
            }
            this.OnUpdateSequence();
        }

        public override void OnStart()
        {
            // Loads the sequence if OnCreate did not, creates the host and starts the state
            // machine, then runs the sequence's start logic.
            this.InitLoadingCacheEvents();
            this.LoadHostAndStateMachine();
            this.sequence?.OnStart();
        }

        public override void OnStop()
        {
            this.sequence?.OnStop(this.host);
        }

        private void LoadHostAndStateMachine()
        {
            // A disabled component creates no host; OnActivate calls this again once the component
            // is enabled.
            if (!this.Enabled)
            {
                return;
            }
            if (this.sequence == null)
            {
                this.LoadSequence();
            }
            if (this.sequence != null)
            {
                this.CreateHost();
                this.stateMachine.Start();
            }
        }

        protected override void OnCreate()
        {
            // Loads the sequence and its parameters so they can be edited before play; no host is
            // created here.
            base.OnCreate();
            if (!string.IsNullOrEmpty(this.SequencePath))
            {
                this.LoadSequence();
                this.LoadExposedParameters(null);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // This applies only when the component is re-enabled after the start, because OnStart
            // already loads for the first activation. When no sequence is loaded, the cache is
            // refreshed to pick up edits made while the component was inactive.
            if (this.Started && this.host == null)
            {
                if (this.sequence == null)
                    this.LoadSequence(true);
                this.LoadHostAndStateMachine();
            }
            OnSequenceEnabled?.Invoke(this, EventArgs.Empty);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            OnSequenceDisabled?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUpdateSequence()
        {
            if (this.UpdateState != null)
                this.UpdateState.Invoke(this, EventArgs.Empty);
        }

        private void OnSequencePathChanged(string sequencePath)
        {
            if (this.IsPathValid)
            {
                // A valid path is still ignored in headless worlds unless KeepInHeadless is set.
                if (this.KeepInHeadless || !this.World.Headless)
                {
                    this.ReloadSequenceAndParameters();
                }
            }
            else
            {
                this.UnloadSequence();
            }
        }

        private void OnSequenceFileChanged(object source, FileSystemEventArgs e)
        {
            // The overrides are read inside the posted call, before ReloadSequenceAndParameters
            // unloads and clears the table, and the work runs through the world's context rather
            // than on the thread that raised the file event.
            this.World.Context.Post(x => this.ReloadSequenceAndParameters(true, this.GetOverridenParameters()), null);
        }

        /// <summary>
        /// These accessors pass subscriptions straight to the state machine, which is assigned in
        /// the constructor.
        /// </summary>
        public event StateChangedDelegate EnterState
        {
            add { if (this.stateMachine != null) this.stateMachine.EnterState += value; }
            remove { if (this.stateMachine != null) this.stateMachine.EnterState -= value; }
        }

        public event StateChangedDelegate PostEnterState
        {
            add { if (this.stateMachine != null) this.stateMachine.PostEnterState += value; }
            remove { if (this.stateMachine != null) this.stateMachine.PostEnterState -= value; }
        }
        public event StateChangedDelegate ChangingState
        {
            add { if (this.stateMachine != null) this.stateMachine.ChangingState += value; }
            remove { if (this.stateMachine != null) this.stateMachine.ChangingState -= value; }
        }
        public event StateChangedDelegate ExitState
        {
            add { if (this.stateMachine != null) this.stateMachine.ExitState += value; }
            remove { if (this.stateMachine != null) this.stateMachine.ExitState -= value; }
        }
        [Scriptable]
        public event EventHandler SequenceStart
        {
            add { if (this.stateMachine != null) this.stateMachine.SequenceStart += value; }
            remove { if (this.stateMachine != null) this.stateMachine.SequenceStart -= value; }
        }
        [Scriptable]
        [TemplateIgnore(true)]
        [Browsable(false)]
        public string State
        {
            get { return this.stateMachine.State; }
        }
        [Scriptable]
        public event EventHandler UpdateState;
        [Scriptable]
        public event EventHandler OnSequenceEnabled;
        [Scriptable]
        public event EventHandler OnSequenceDisabled;

        [Scriptable]
        public float NextFloatInRange(float min, float max)
        {
            // NextDouble is in [0, 1), so the result lies in [min, max) when min is less than max;
            // for example min 2, max 6 and 0.25 give 2 + 0.25 * 4 = 3.
            float randomNum = (float)this.random.NextDouble(); // random number between 0 and 1
            return (min + (randomNum) * (max - min));
        }

        public Sequence GetSequence()
        {
            return this.sequence;
        }

        public object[] GetGameObjectComponents()
        {
            return this.GameObject.Components.ToArray();
        }

        public object GetGameObjectComponent(string type)
        {
            return this.GetGameObjectComponent(this.GameObject, type, null);
        }

        public object GetGameObjectComponentByName(string type, string componentName)
        {
            // Uses the virtual GetGameObject as owner; if that is not a GameObject, the object
            // overload returns null.
            return this.GetGameObjectComponentByName(this.GetGameObject() as GameObject, type, componentName);
        }

        public object GetGameObjectComponent(string instanceName, string type)
        {
            // Asking for the World type returns the world directly and skips the object search.
            if (type == typeof(World).FullName) return this.GameObject.World;

            GameObject owner = this.GameObject;
            GameObject go = owner;
            // An empty name means the owner itself; otherwise the search tries FindObject on the
            // owner, then the owner's descendants by name, then all objects under the world root.
            if (instanceName != "")
            {
                go = owner.FindObject(instanceName);
                if (go == null) go = owner.GetChildByName(instanceName, true);
                if (go == null) go = this.World.Root.GetChildByName(instanceName, true);
            }

            if (go == null) return null;
            return this.GetGameObjectComponent(go, type, null);
        }

        public object GetGameObjectComponentByName(string instanceName, string type, string componentName)
        {
            if (type == typeof(World).FullName) return this.GameObject.World;

            GameObject owner = this.GetGameObject() as GameObject;
            GameObject go = owner;
            if (instanceName != "")
            {
                go = owner.FindObject(instanceName);
                if (go == null) go = owner.GetChildByName(instanceName, true);
                if (go == null) go = this.World.Root.GetChildByName(instanceName, true);
            }

            if (go == null) return null;
            return this.GetGameObjectComponentByName(go, type, componentName);
        }

        public object GetGameObjectComponent(object gameObject, string type)
        {
            if (gameObject is GameObject) return this.GetGameObjectComponent(gameObject as GameObject, type, null);
            return null;
        }

        public object GetGameObjectComponentByName(object gameObject, string type, string componentName)
        {
            if (gameObject is GameObject) return this.GetGameObjectComponent(gameObject as GameObject, type, componentName);
            return null;
        }

        private object GetGameObjectComponent(GameObject gameObject, string type, string componentName = null)
        {
            if (type == typeof(World).FullName) return gameObject.World;
            if (type == typeof(GameObject).FullName) return gameObject;

            // A component name takes priority over the type, which is then ignored.
            if (!string.IsNullOrEmpty(componentName)) return gameObject.FindComponent(componentName);
            return gameObject.Components.FirstOrDefault(c =>
            {
                // The type name is compared with the component's class and with each base class,
                // so a base type name matches the first derived component in list order.
                for (var t = c.GetType(); t != null; t = t.BaseType)
                {
                    if (t.FullName == type) return true;
                }

                return false;
            });
        }

        public virtual object GetGameObject()
        {
            return this.GameObject;
        }

        public string GetGameObjectName()
        {
            return this.GameObject.Path;
        }

        public IStateMachine GetStateMachine()
        {
            return this.stateMachine;
        }

        public Single Time
        {
            get
            {
                return (Single)this.World.TotalTime.Milliseconds;
            }
        }

        public bool IsPaused
        {
            get { return this.World.PlayMode == PlayMode.PlayingPaused; }
        }

        protected void InitLoadingCacheEvents()
        {
            // The cache is fetched from the world once and reused on later loads.
            if (sequenceCache == null)
                sequenceCache = SequenceCacheComponent.FromWorld(this.World);
        }

        public XDocument GetXML(string path, bool replaceSequenceCache = false)
        {
            // Needs sequenceCache to have been set by InitLoadingCacheEvents, through a load or
            // OnStart.
            return sequenceCache.GetXml(path, replaceSequenceCache);
        }

        public event EventHandler PropertyProviderChanged;

        public IEnumerable<string> GetPropertyNames()
        {
            if (exposedParameters.Count == 0)
            {
                return Enumerable.Empty<string>();
            }
            // Names have the form displayName.propertyName and match the keys used by the get and
            // set methods.
            return exposedParameters.Keys;
        }

        public bool ProvidesAllUnknownProperties()
        {
            return true;
        }

        public bool HasProperty(string name)
        {
            // returns true if the class of this component has no member with the same name
            PropertyReference reference = new PropertyReference(this, name);
            return reference.MemberInfo == null;
        }

        public Type GetPropertyType(string name)
        {
            if (!exposedParameters.TryGetValue(name, out ExposedParameter param))
            {
                return null;
            }
            // Block kinds that store wrapped values report the engine type that editors work with;
            // other blocks report the reflected property type.
            switch (param.block)
            {
                case ColorBlock colorBlock: return typeof(Color);
                case EnumBlock enumBlock: return Type.GetType(enumBlock.EnumType.Value);
                case GameObjectBlock gameObjectBlock: return typeof(GameObject);
                case ComponentBlock componentBlock: return typeof(Component);
                case PropertyBlock propertyBlock: return typeof(CombinedPropertyField);
                default: return param.property.PropertyType;
            }
        }
        
        public object GetPropertyValue(string name)
        {

            if (!exposedParameters.TryGetValue(name, out ExposedParameter param))
            {
                return null;
            }
            // Stored values are converted to engine types below: colours go through ARGB to
            // Color32, enum names are parsed against the block's enum type, and instance paths are
            // resolved relative to the owner.
            var value = param.property.GetValue(param.block);
            return param.block switch
            {
                ColorBlock colorBlock => Color32.FromARGB((uint)((System.Drawing.Color) value).ToArgb()).ToColor(),
                EnumBlock enumBlock => Enum.Parse(Type.GetType(enumBlock.EnumType.Value), ((EnumValueField)value).Value),
                ComponentBlock componentBlock => this.GameObject.FindComponent(((InstanceField)value).Value),
                GameObjectBlock gameObjectBlock => this.GameObject.FindObject(((InstanceField)value).Value),
                _ => value
            };
        }

        public IEnumerable<Attribute> GetPropertyAttributes(string name)
        {
            // Every exposed parameter gets the same attributes, whatever its name, so all are
            // grouped under Parameters and skipped by templates.
            yield return new CategoryAttribute("Parameters");
            yield return new TemplateIgnoreAttribute(true);
        }

        public void SetPropertyValue(string name, object value)
        {
            // Unknown names are ignored without error.
            if (!exposedParameters.TryGetValue(name, out ExposedParameter param))
            {
                return;
            }
            switch (param.block)
            {
                case ColorBlock colorBlock:
                    // This reverses the read path: the engine colour goes to Color32, its ARGB
                    // value is cast to int, and a System.Drawing colour is built from it.
                    value = System.Drawing.Color.FromArgb((int)((Color) value).ToColor32().ToARGB()); // from engine color to system color
                    break;
                case EnumBlock enumBlock:
                    value = new EnumValueField(value?.ToString());
                    break;
                case GameObjectBlock gameObjectBlock:
                    // Objects are stored as a path relative to the owning game object and
                    // components as a path relative to this component; a null or mismatched value
                    // produces a field with a null path.
                    value = new InstanceField((value as GameObject)?.GetRelativePath(this.GameObject));
                    break;
                case ComponentBlock componentBlock:
                    value = new InstanceField((value as Component)?.GetRelativePath(this));
                    break;
                case PropertyBlock propertyBlock:
                    value = new CombinedPropertyField(value?.ToString());
                    break;
                default:
                    break;
            }

            param.property.SetValue(param.block, value);
            // Marking the parameter as overridden keeps the value through the next file reload.
            param.overridenByUser = true;
        }

    }
}
