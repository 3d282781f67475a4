/*
 * A sequence action block that plays a named clip on a CinematicComponent and can report when that
 * clip finishes. GetCinematicComponent finds the component in one of three ways: from the
 * connected instance input, from the InstanceName and ClassName properties, or, when there is no
 * context, by searching the world tree by name. That last search also supplies the ClipName choice
 * list. Run sets looping, starts the clip and leaves the out flow Running. If endOfClip is
 * connected, Run subscribes Cinematic_Stop, which unsubscribes itself and raises EventTriggered
 * only when the clip actually reached its end. Init routes EventTriggered to the script context,
 * and OnStop drops the stop subscription.
 */
using System.Linq;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    [SequenceBlock("Cinematic", "Action")]
    public class CinematicBlock : ActionBlock
    {
        /// <summary>
        /// Context saved by the last Run that found a component; Cinematic_Stop needs it to write
        /// outInstance, because the stop event arrives outside any Run call.
        /// </summary>
        private IScriptContext eventContext;
        /// <summary>
        /// Cached lookup result. Init and Clip_Values overwrite it, and Run refreshes it when it is
        /// null or when the instance comes from the input port.
        /// </summary>
        protected CinematicComponent cinematicComponent = null;

        public event EventHandler<EventArgs> ClassNameChanged;

        public event EventHandler<EventArgs> InstanceNameChanged;

        public event EventTriggeredEventHandler EventTriggered;

        #region Props

        /// <summary>
        /// Defaults to CinematicComponent's full type name, which is passed as the component class
        /// when looking up by InstanceName.
        /// </summary>
        protected ClassField className = (ClassField)typeof(CinematicComponent).FullName;
        [BlockProperty]
        public ClassField ClassName
        {
            get { return this.className; }
            // Every assignment raises ClassNameChanged and then OnChanged, even when the value is
            // unchanged.
            protected set
            {
                this.className = value;
                this.OnClassNameChanged();
            }
        }

        protected InstanceField instanceName = (InstanceField)"";
        [BlockProperty]
        public InstanceField InstanceName
        {
            get { return this.instanceName; }
            protected set
            {
                this.instanceName = value;
                this.OnInstanceNameChanged();
            }
        }

        [Choice("Clip_Values")]
        [BlockProperty]
        public string ClipName { get; set; } = "";

        [BlockProperty]
        public bool Loop { get; set; }

        /// <summary>
        /// Backs the ClipName choice list by mapping each clip name to itself. It searches by
        /// InstanceName with no context, so a wired instance input is ignored here. Reading it also
        /// replaces the cached component. Two clips with the same name make ToDictionary throw.
        /// </summary>
        protected Dictionary<string, object> Clip_Values
        {
            get
            {
                this.cinematicComponent = this.GetCinematicComponent(null);
                if (this.cinematicComponent == null)
                    return new Dictionary<string, object>();
                return this.cinematicComponent.Cinematic.Clips.ToDictionary<Clip, string, object>(x => x.Name, x => x.Name);
            }
        }
        #endregion

        public Sequences.Connection InConnection { get; private set; }

        public Sequences.Connection InputInstanceConnection { get; private set; }

        public Sequences.Connection OutConnection { get; private set; }

        public Sequences.Connection EndOfClipConnection { get; private set; }

        public Sequences.Connection OutInstanceConnection { get; private set; }

        #region Constructor

        /// <summary>
        /// Ports: flow in and out, an instance input, an endOfClip event output and an outInstance
        /// result.
        /// </summary>
        public CinematicBlock()
        {
            InConnection = AddInput("in");
            InputInstanceConnection = AddInstance("inInstance", true);
            OutConnection = AddOutput("out");
            EndOfClipConnection = AddEventOutput("endOfClip");
            OutInstanceConnection = AddResult("outInstance");
        }

        #endregion

        #region Block impl

        public override void Init(IScriptContext context)
        {
            base.Init(context);

            // EventTriggered raised from Cinematic_Stop reaches the context through this handler.
            this.EventTriggered += context.scriptContext_EventTriggered;
            this.cinematicComponent = GetCinematicComponent(context);
        }

        public override void Run(Sequences.Connection input, IScriptContext context, RunResult result)
        {
            // An input-supplied instance may change between runs, so it is looked up each time; a
            // name-based lookup from Init is reused.
            if (cinematicComponent == null || InputInstanceConnection.Connected)
                this.cinematicComponent = GetCinematicComponent(context);

            if (cinematicComponent != null)
            {
                this.eventContext = context;

                // One subscription is added per Run. Cinematic_Stop removes one on the next stop,
                // and OnStop removes one.
                if (EndOfClipConnection.Connected)
                    cinematicComponent.CinematicStop += Cinematic_Stop;

                cinematicComponent.Loop = Loop;
                cinematicComponent.Play(ClipName);
            }

            // Passes the input value through unchanged, even when no component was found.
            if (OutInstanceConnection.Connected == true)
            {
                OutInstanceConnection.SetValue(InputInstanceConnection.GetValue(context), context);
            }

            // Flow stays Running on "out"; the end of the clip is reported through the separate
            // event output.
            result.Set(OutConnection, BehaviorTreeFlowResult.Running);
        }

        public override void OnStop(IScriptContext context)
        {
            base.OnStop(context);

            if (cinematicComponent != null)
                cinematicComponent.CinematicStop -= Cinematic_Stop;
        }
        #endregion

        private void Cinematic_Stop(object sender, EventArgs e)
        {
            CinematicComponent cinematicComponent = sender as CinematicComponent;
            // Removed before checking the cause, so a stop partway through the clip also ends this
            // listening; only a new Run subscribes again.
            cinematicComponent.CinematicStop -= Cinematic_Stop;

            // Check if we reached end of clip
            if (cinematicComponent.TimeRatio >= 1 && cinematicComponent.CurrentClip == ClipName)
            {
                // Reached only when TimeRatio is at least 1 and the playing clip is still this
                // block's ClipName. In that case outInstance receives the component's GameObject
                // instead of the input value.
                if (OutInstanceConnection.Connected == true)
                {
                    OutInstanceConnection.SetValue(cinematicComponent.GameObject, eventContext);
                }

                // The trigger names EndOfClipConnection as the port to fire and carries no output
                // values.
                EventTriggered?.Invoke(this, new EventTriggeredEventArgs(EndOfClipConnection, null, new Dictionary<Sequences.Connection, object>()));
            }
        }

        // Prio: context defined at runtime. Then passed instance. Then bare instance name.
        private CinematicComponent GetCinematicComponent(IScriptContext context = null)
        {
            object instance = null;

            // With no context, the whole world tree is searched recursively for objects named
            // InstanceName, and the first one carrying a CinematicComponent wins. If Instance,
            // World or Root is null, the whole chain yields null.
            if (context == null)
            {
                instance = GameApplication.Instance?.World?.Root?.GetChildrenByName(InstanceName.Value, recursive: true)
                            .Select(o => o.GetComponent<CinematicComponent>()).FirstOrDefault(c => c != null);
            }
            else if (InputInstanceConnection.Connected)
            {
                var cinematicComponentValue = InputInstanceConnection.GetValue(context);
                // A null input value leaves the result null; there is no fallback to InstanceName.
                if (cinematicComponentValue != null)
                    instance = context.GetScriptOwner().GetGameObjectComponent(cinematicComponentValue, typeof(CinematicComponent).FullName);
            }
            else
                instance = context.GetScriptOwner().GetGameObjectComponent(InstanceName.Value, ClassName.Value);

            // Anything that is not a CinematicComponent, including a missing result, becomes null.
            return instance as CinematicComponent;
        }

        protected virtual void OnInstanceNameChanged()
        {
            InstanceNameChanged?.Invoke(this, EventArgs.Empty);
            OnChanged();
        }

        protected virtual void OnClassNameChanged()
        {
            ClassNameChanged?.Invoke(this, EventArgs.Empty);
            OnChanged();
        }

        public override string Text
        {
            get
            {
                return string.Format("Cinematic [{0}]", instanceName);
            }
        }
    }
}
