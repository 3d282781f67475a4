/*
 * Script block that subscribes to a .NET event chosen by class and event name and turns each
 * firing into a flow signal. Init runs again whenever one of its properties changes; it resolves
 * the sender type and EventInfo through SequenceReflection and creates a result connection for
 * each public property of the handler's EventArgs type. Init with a context builds the handler
 * delegate and resolves the sender object, and Bind attaches the handler and Unbind detaches it,
 * so both come after that Init. When the event fires, the bound property values are read from its
 * arguments and passed, with the out and Time connections, to EventTriggered subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Event")]
	public class EventBlock : ScriptBlock
	{
        #region private fields

        private EventField  eventName;

        private ClassField  senderClassName;
        private InstanceField   senderInstanceName;
        private String          senderComponentName;

        /// <summary>
        /// Maps each generated result connection to the EventArgs property it reads when the event
        /// fires; Init rebuilds it on every successful resolution.
        /// </summary>
        private Dictionary<Connection, FieldOrPropertyInfo> propertyBindings;
		#endregion

        // runtime fields
        private EventInfo eventInfo;
        
        public object Sender { get; private set; }

        /// <summary>
        /// Guards against attaching or detaching the handler twice.
        /// </summary>
        private bool isBound;

        /// <summary>
        /// Created in the context Init; removal must receive this same delegate, because events
        /// match handlers by delegate equality.
        /// </summary>
        private Delegate handler;

        protected Type senderType;

        public EventBlock()
        {
            eventName = (EventField)"";
            senderClassName = (ClassField)"";
            senderInstanceName = (InstanceField)"";
            senderComponentName = "";

            isBound = false;
            
            // Starts empty so that the States getter can join it before any value is set.
            StatesList = new List<string>();

            InstanceConnection = AddInstance("instance", true);
            OutConnection = AddOutput("out");
            TimeConnection = AddParameter("Time", typeof(float), true);

            Changed += EventBlock_Changed;
        }

        public override void Init()
        {
            // These connections are kept in every case; connections for the event's arguments are
            // appended to this list below.
            List<Connection> oldConnections = new List<Connection>()
            {
                    InfoConnection,
                    OutConnection,
					TimeConnection,
                    InstanceConnection
            };
            SetEventPropertiesFromPropertyGrid();

            if (senderType == null || eventInfo == null)
            {
                // SenderType will not be set while we are in the workbench until
                // the user selects a classname & eventname
                RefreshConnections(oldConnections);
                return;
            }
            // Cache the types for this connection
            List<FieldOrPropertyInfo> propertyInfos = new List<FieldOrPropertyInfo>();

            // Reads the delegate's Invoke signature to learn the handler's parameter types.
            ParameterInfo[] parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
            // Event handlers should have exactly 2 args always, first as object
            if (parameters.Length == 2 && parameters[0].ParameterType == typeof(object) && typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType))
            {
                Type argsType = parameters[1].ParameterType;
                // Only properties become connections; public fields of the arguments type are
                // skipped.
                foreach (var fieldOrProperty in MoreReflection.GetFieldsOrProperties(argsType, BindingFlags.Public | BindingFlags.Instance))
                {
                    if (fieldOrProperty.IsProperty)
                    {
                        Connection newConnection = new Connection(fieldOrProperty.Name, this, ConnectionType.Result, fieldOrProperty.FieldOrPropertyType);
                        oldConnections.Add(newConnection);
                        propertyInfos.Add(fieldOrProperty);
                    }
                }
                RefreshConnections(oldConnections);
                propertyBindings = new Dictionary<Connection, FieldOrPropertyInfo>();
                foreach (FieldOrPropertyInfo outProperty in propertyInfos)
                {
                    // Find the matching connection by name. We don't use indexes as
                    // unused connections might get hidden
                    Connection connection = Connections.FirstOrDefault(c => c.Name == outProperty.Name);
                    propertyBindings.Add(connection, outProperty);
                }
            }
            else
            {
                // Handler types not shaped as (object, an EventArgs type) throw here, for example
                // Action<int> or a handler whose first parameter is typed as the sender class.
                throw new SequenceException("Event type not supported.");
            }
        }
        
        public override void Init(IScriptContext context)
        {
            // Returns silently when there is no context, script owner or resolved event, leaving
            // handler and Sender as they were.
            if (context == null || senderType == null || eventInfo == null || context.GetScriptOwner() == null)
            {
                return;
            }

            // Create an event handler delegate that calls our method:
            MethodInfo onTriggeredMethod = GetType().GetMethod("event_Triggered", BindingFlags.Instance | BindingFlags.NonPublic);
            // The event's handler type must accept event_Triggered's (object, EventArgs)
            // signature; contravariance lets the EventArgs parameter accept any derived arguments
            // type.
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onTriggeredMethod);

            // getting the sender should be called here, not anywhere else
            Sender = ResolveSender(context);
        }

        /// <summary>
        /// Attaches the handler only once. Static events accept a null Sender, while an instance
        /// event without a resolved sender only logs a warning and stays unbound, so a later call
        /// can retry.
        /// </summary>
        public void Bind(IScriptContext context)
        {
            if (!isBound)
            {
                if (eventInfo != null)
                {
                    if (!eventInfo.GetAddMethod().IsStatic && Sender == null)
                    {
                        Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"Non static event {eventName} requires a SenderInstance", "Sequence", ((Block)this, context.GetScriptOwner().GetSequence()));
                        return;
                    }

                    // Requires the context Init to have run first, because that is where handler
                    // is created.
                    eventInfo.AddEventHandler(Sender, handler);

                    isBound = true;
                }
                else
                {
                    Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Error, "Event " + eventName + " in " + senderClassName + " does not exist");
                }
            }
        }

        /// <summary>
        /// Detaches with the same Sender and handler used to bind, so Sender must not be
        /// re-resolved between Bind and Unbind.
        /// </summary>
        public void Unbind()
        {
            if (isBound)
            {
                eventInfo.RemoveEventHandler(Sender, handler);
                isBound = false;
            }
        }

        /// <summary>
        /// Uses the instance connection when it is wired or public, tolerating a null value there;
        /// otherwise it looks up a component by instance name, sender type and component name.
        /// </summary>
        protected virtual object ResolveSender(IScriptContext context)
        {
            if (InstanceConnection.Connected || InstanceConnection.IsPublic)
            {
                return ResolveInstanceConnection(context, false);
            }
            return context.GetScriptOwner().GetGameObjectComponentByName(SenderInstanceName.Value, senderType.FullName, SenderComponentName);
        }

        protected void event_Triggered(Object sender, EventArgs e)
        {
            if (EventTriggered != null)
            {
                // Reads every bound property from the arguments when the event fires; the keys are
                // the generated connections, so each output lines up with its result connection.
                Dictionary<Connection, Object> outputs = propertyBindings.ToDictionary(b => b.Key, v => v.Value.GetValue(e));
                EventTriggered(this, new EventTriggeredEventArgs(OutConnection, TimeConnection, outputs));
            }
        }

        private Object ResolveInstanceConnection(IScriptContext context, bool throwException = true)
        {
            object sender_obj = null;
            object retrievedInstanceFromConnection = InstanceConnection.GetValue(context);
            if (retrievedInstanceFromConnection != null)
            {
                // An instance of the sender type is used directly; any other object is treated as
                // a holder, and a component of the named class is looked up on it.
                if (senderType.IsAssignableFrom(retrievedInstanceFromConnection.GetType()))
                {
                    sender_obj = retrievedInstanceFromConnection;
                }
                else
                {
                    sender_obj = context.GetScriptOwner().GetGameObjectComponentByName(retrievedInstanceFromConnection, senderClassName.Value, SenderComponentName);
                }
            }
            else
            {
                String msg = "Object " + senderClassName.Value + ", instance \"" + senderInstanceName.Value + "\", does not exist";
                // With throwException false, which is what ResolveSender passes, a missing
                // instance simply yields null.
                if (throwException)
                {
                    throw new SequenceException(msg);
                }
            }
            return sender_obj;
        }

        /// <summary>
        /// Clears the cached type and event first, so clearing either name leaves both null and
        /// Init takes its early exit.
        /// </summary>
        private void SetEventPropertiesFromPropertyGrid()
        {
            senderType = null;
            eventInfo = null;
            if (EventName != null)
            {
                // Update states list as we have an event. This is going to be
                // removed once we have a proper UI for this
                if (States.Contains(','))
                {
                    // Round-trips States through its setter, which splits and trims the list again
                    // and raises StatesChanged; detaching the handler first keeps that
                    // notification from starting a nested Init.
                    Changed -= EventBlock_Changed;
                    States = States;
                    Changed += EventBlock_Changed;
                }
                Text = EventName.Value;
                if (SenderClassName != null && SenderClassName.Value != "")
                {
                    senderType = SequenceReflection.Instance.GetType(SenderClassName.Value);
                    eventInfo = SequenceReflection.Instance.GetEvent(SenderClassName.Value, EventName.Value);
                }
            }

        }

        /// <summary>
        /// Detaching around Init keeps changes raised during it, such as the States reassignment,
        /// from re-entering Init.
        /// </summary>
        private void EventBlock_Changed(object sender, EventArgs e)
        {
            Changed -= EventBlock_Changed;

            Init();

            Changed += EventBlock_Changed;
        }

        #region Event handlers

        public event EventHandler<EventArgs> EventNameChanged;
        public event EventHandler<EventArgs> SenderClassNameChanged;
        public event EventHandler<EventArgs> SenderInstanceNameChanged;
        public event EventHandler<EventArgs> SenderComponentNameChanged;
        public event EventHandler<EventArgs> StatesChanged;

        protected virtual void OnEventNameChanged()
        {
            if (EventNameChanged != null)
            {
                EventNameChanged(this, EventArgs.Empty);
            }
            OnChanged();
        }

        protected virtual void OnSenderClassNameChanged()
        {
            if (SenderClassNameChanged != null)
            {
                SenderClassNameChanged(this, EventArgs.Empty);
            }
            OnChanged();
        }
        protected virtual void OnSenderInstanceNameChanged()
        {
            if (SenderInstanceNameChanged != null)
            {
                SenderInstanceNameChanged(this, EventArgs.Empty);
            }
            OnChanged();
        }
        protected virtual void OnSenderComponentNameChanged()
        {
            if (SenderComponentNameChanged != null)
            {
                SenderComponentNameChanged(this, EventArgs.Empty);
            }
            OnChanged();
        }


        protected virtual void OnStatesChanged()
        {
            if (StatesChanged != null)
            {
                StatesChanged(this, EventArgs.Empty);
            }
            OnChanged();
        }

        public event EventTriggeredEventHandler EventTriggered;

        #endregion

        [BlockProperty(Order = 3)]
        public EventField EventName
        {
            get
            {
                return eventName;
            }
            set
            {
                eventName = value;
                OnEventNameChanged();
            }
        }

        [BlockProperty(Order = 2)]
        public ClassField SenderClassName
        {
            get
            {
                return senderClassName;
            }
            set
            {
                senderClassName = value;
                OnSenderClassNameChanged();
            }
        }

        [BlockProperty(Order = 1)]
        public InstanceField SenderInstanceName
        {
            get
            {
                return senderInstanceName;
            }
            set
            {
                senderInstanceName = value;
                OnSenderInstanceNameChanged();
            }
        }

        [BlockProperty(Order = 5)]
        public String SenderComponentName
        {
            get
            {
                return senderComponentName;
            }
            set
            {
                senderComponentName = value;
                OnSenderComponentNameChanged();
            }
        }

        [BlockProperty(Order = 4)]
        public String States
        {
            get
            {
                return string.Join(", ", StatesList.ToArray());
            }
            set
            {
                // Splitting on commas and trimming turns "a,b , c" into a, b and c; an empty
                // string yields one empty entry, and a null value throws.
                StatesList = value.Split(',').Select(s => s.Trim()).ToList();
                OnStatesChanged();
            }
        }

        public List<String> StatesList { get; set; }

        public Connection InstanceConnection
        {
            get;
            private set;
        }

        public Connection OutConnection
        {
            get;
            private set;
        }
        public Connection TimeConnection
        {
            get;
            private set;
        }
    }
}
