/*
 * Lets a sequence call a method picked by class and method name, and turns that method's signature
 * into block connections. Init resolves the class and method, then rebuilds the connections: one
 * parameter per value argument, an event output per EventOut argument (plus a companion result for
 * EventOut<T>), and a result for a non-void return. Init(IScriptContext) and Run resolve the
 * target instance, and ExecuteMethod fills an argument array from the connections by parameter
 * name and invokes the method. Editing the class, method or instance name raises Changed, which
 * calls Init again so the connections follow the new signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	// this block allows us to call a public method from any class
	[SequenceBlock("Method", "Action")]
	public class MethodBlock : ActionBlock
	{
		/// <summary>
		/// The names are assigned to the fields directly rather than through the properties, so no
		/// change events fire here. The Changed handler is hooked only after the fixed connections
		/// exist.
		/// </summary>
		public MethodBlock()
		{
			instanceName = "";
			methodName = "";
			className = "";

			inConnection = AddInput("in");
			outConnection = AddOutput("out");
			instanceConnection = AddInstance("instance", true);
			useInstanceConnection = true;
			resultConnection = AddResult("result");
            Changed += MethodBlock_Changed;

			methodDefaultValues = new Dictionary<string, object>();
		}

		// Initializes all the connections depending on the parameters of the method called.
		public override void Init()
		{
			base.Init();

			// these will be destroyed and created again if a method/class is picked when editing the block in the Property Grid
			List<Connection> connections = new List<Connection> { InfoConnection, inConnection, outConnection };
			SetMethodPropertiesFromPropertyGrid();
			
			// Without both a class and a method, only the info, in and out connections remain, and
			// the instance connection is dropped too.
			if (classType == null || method == null)
			{
				RefreshConnections(connections);
				return;
			}

			if (useInstanceConnection)
			{
				connections.Add(instanceConnection);
			}
			// Maps each EventOut<T> output built below to its companion result, keyed for now by
			// the objects created here.
			Dictionary<Connection, Connection> eventOutToResultConnection = new Dictionary<Connection, Connection>();

			if (method != null)
			{
                // Cleared so that default values from a previously picked method do not linger.
                methodDefaultValues.Clear();

                // add the method parameters connections
                foreach (ParameterInfo paramInfo in method.GetParameters())
				{
					Connection paramConnection = null;
					// EventOut and EventOut<T> arguments are not values the block supplies; they
					// become event outputs that the called method fires.
					if (paramInfo.ParameterType == typeof(EventOut) ||
						(MoreReflection.IsGenericType(paramInfo.ParameterType) && paramInfo.ParameterType.GetGenericTypeDefinition() == typeof(EventOut<>)))
					{
						paramConnection = new Connection(paramInfo.Name, this, ConnectionType.EventOutput, paramInfo.ParameterType, false);
						connections.Add(paramConnection);
						Type[] genericArguments = paramInfo.ParameterType.GetGenericArguments();
						if (genericArguments.Length == 1)
						{
                            // The companion result is named after the parameter and the type
                            // argument, so parameter done of EventOut<Int32> gives done_Int32. It
                            // carries the value passed to Trigger.
                            Connection eventResultConnection = new Connection(paramInfo.Name + "_" + genericArguments[0].Name, this, ConnectionType.Result, genericArguments[0], false);
							eventOutToResultConnection.Add(paramConnection, eventResultConnection);
							connections.Add(eventResultConnection);
						}
						else if (genericArguments.Length > 1)
						{
							throw new SequenceException("EventOut<> cannot have more than 1 generic type");
						}
					}
					else
					{
						// Every other argument becomes a parameter connection, optional when the
						// method declares a default.
						paramConnection = new Connection(paramInfo.Name, this, ConnectionType.Parameter, paramInfo.ParameterType, paramInfo.IsOptional);
						connections.Add(paramConnection);
					}
					// Defaults are keyed by connection name, which equals the parameter name, so
					// ExecuteMethod can fall back to them when an input yields null.
					if (paramInfo.IsOptional)
					{
						methodDefaultValues.Add(paramConnection.Name, paramInfo.DefaultValue);
					}
				}
				// A non-void return adds a result connection named result.
				if (method.ReturnType != typeof(void))
				{
					connections.Add(new Connection("result", this, ConnectionType.Result, method.ReturnType, false));
				}
			}

			RefreshConnections(connections);

			// ExecuteMethod looks up keys using the connection objects held in Connections, so the
			// map is rebuilt by name to hold those objects rather than the ones created above.
			eventOutResultConn = new Dictionary<Connection, Connection>();

            foreach(var connection in eventOutToResultConnection)
            {
                
                Connection src = Connections.FirstOrDefault(c => c.Name == connection.Key.Name);
					
				Connection dest = null;

				if (connection.Value != null)	
				{

					dest = Connections.FirstOrDefault(c => c.Name == connection.Value.Name);

                }

				eventOutResultConn.Add(src, dest);
            }

            // This is a lazy query, evaluated again each time ExecuteMethod enumerates it, so it
            // follows the current Connections.
            parameterConnections = Connections.Where(c => c.Type == ConnectionType.Parameter);
			// The argument array holds one slot for every value parameter and every event output.
			// ExecuteMethod places each one at the position the method declares it.
			numParametersMethodCalled = parameterConnections.Count() + Connections.Count(c => c.Type == ConnectionType.EventOutput);
			// The first Result connection that is not an EventOut<T> companion becomes the block's
			// result.
			Connection fromConnectionsResultConnection = Connections.FirstOrDefault(c => c.Type == ConnectionType.Result && !eventOutResultConn.ContainsValue(c));
			if (fromConnectionsResultConnection != null && fromConnectionsResultConnection != resultConnection)
			{
				resultConnection = fromConnectionsResultConnection;
			}
		}

		// Resolves instance and throws exceptions in case class or method don't exist.
		// Will check if the script calling this block is owned by a gameObject and will pickup a result or instance from that gameObject.
		public override void Init(IScriptContext context)
		{
			// Without a context or script owner there is nothing to resolve against, so validation
			// is skipped entirely.
			if (context == null || context.GetScriptOwner() == null)
			{
				return;
			}
			if (classType == null)
			{
				throw new SequenceException(this, "Class " + ClassName + " doesn't exist");
			}
			if (method == null)
			{
				throw new SequenceException(this, "Method " + MethodName + " doesn't exist in " + classType.FullName);
			}
			ResolveInstance(context);
        }

		/// <summary>
		/// Picks the target object. When instance input is in use, a wired or public instance
		/// connection wins; otherwise the component named by InstanceName is taken from the script
		/// owner. A connected value of the class type is used directly, and any other value is
		/// passed to GetGameObjectComponent to find that class's component. A null connected value
		/// leaves instance as it was. Returns whether an instance is now set.
		/// </summary>
		protected virtual bool ResolveInstance(IScriptContext context)
		{
			if ((instanceConnection.Connected || instanceConnection.IsPublic) && useInstanceConnection)
			{

                object connectedValue = instanceConnection.GetValue(context);
				if (connectedValue != null)
				{
					if (classType.IsAssignableFrom(connectedValue.GetType()))
					{
						instance = connectedValue;
					}
					else
					{
						instance = context.GetScriptOwner().GetGameObjectComponent(connectedValue, classType.FullName);
					}
				}
			}
			else
			{
				instance = context.GetScriptOwner().GetGameObjectComponent(InstanceName.Value, classType.FullName);
            }
			return instance != null;
        }
		/// <summary>
		/// Matches by connection name, which for generated connections is the method parameter
		/// name.
		/// </summary>
		public Connection FindParameter(string name)
        {
			return Connections.FirstOrDefault(c => c.Name == name);
        }

		public Connection AddParameter(string name)
		{
			return AddConnection(name, ConnectionType.Parameter);
		}

		/// <summary>
		/// Shape of EventOutFunction, which each EventOut stores as its handler.
		/// </summary>
		public delegate void EventOutDelegate(EventTriggeredEventHandler EventTriggered, Connection eventOutConnection, object resultObject = null, Connection resultConnection = null);

		/// <summary>
		/// Raises the given event on behalf of this block with the firing output connection. When a
		/// result connection is given, it also passes a one-entry map from that connection to the
		/// value. Does nothing when there are no subscribers.
		/// </summary>
		public void EventOutFunction(EventTriggeredEventHandler EventTriggered, Connection eventOutConnection, object resultObject = null, Connection resultConnection = null)
		{
			if (EventTriggered != null)
			{
				Dictionary<Connection, object> resultsConnections = new Dictionary<Connection, object>();
				if (resultConnection != null)
				{
					resultsConnections.Add(resultConnection, resultObject);
				}
				EventTriggered(this, new EventTriggeredEventArgs(eventOutConnection, null, resultsConnections));
			}
		}

		/// <summary>
		/// Passed into the called method in place of an EventOut argument; calling Trigger fires
		/// this block's matching event output. Its constructor must match the two-element array
		/// ExecuteMethod gives Activator.CreateInstance.
		/// </summary>
		public class EventOut
		{
			protected EventOutDelegate handler;

			public event EventTriggeredEventHandler EventTriggered;

			protected Connection eventOutConnection;

			public EventOut(MethodBlock methodBlock, Connection eventOutConnection)
			{
				handler = methodBlock.EventOutFunction;
                this.eventOutConnection = eventOutConnection;
			}

			public void Trigger(object parameter, Connection resultConnection)
			{
				handler(EventTriggered, eventOutConnection, parameter, resultConnection);
			}

			public virtual void Trigger()
			{
                handler(EventTriggered, eventOutConnection);
			}

			public EventTriggeredEventHandler GetEvent()
			{
				return EventTriggered;
			}
		}
		/// <summary>
		/// Typed variant whose Trigger also sends the value to the companion result connection. Its
		/// three-argument constructor matches the array ExecuteMethod builds when the map holds a
		/// companion.
		/// </summary>
		public class EventOut<T> : EventOut
		{
			Connection resultConnection;
			public EventOut(MethodBlock methodBlock, Connection eventOutConnection, Connection resultConnection) : base(methodBlock, eventOutConnection)
			{
				this.resultConnection = resultConnection;
			}

			public void Trigger(T parameter)
            {
				base.Trigger(parameter, resultConnection);
			}
		}

		/// <summary>
		/// The out connection is set whether or not the method ran; a missing instance is only
		/// logged.
		/// </summary>
		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			if (!ResolveInstance(context))
			{
				Log.AddEntry(LogLevel.Error, "Instance " + InstanceName.Value + " doesn't exist in " + classType.FullName);
			}
			else
			{
				ExecuteMethod(context);
			}
			result.Set(outConnection, BehaviorTreeFlowResult.Undefined, true, false);
		}

		// Sets the classType and method in case the user picked a method.
		private void SetMethodPropertiesFromPropertyGrid()
		{
			// Both are reset before the lookup, so an empty class name leaves no stale type or
			// method behind. The method is looked up only when a method name field exists.
			classType = null;
			method = null;
            if (ClassName != null && !string.IsNullOrEmpty(ClassName.Value))
            {
				classType = SequenceReflection.Instance.GetType(ClassName.Value);
				if (MethodName != null)
				{
					method = SequenceReflection.Instance.GetMethod(ClassName.Value, MethodName.Value);
				}
			}
		}

        // Executes the method
        private void ExecuteMethod(IScriptContext context)
		{
			// The array has one slot per value parameter and event output, filled by position
			// before the method is invoked on the resolved instance.
			object[] methodParameters = new object[numParametersMethodCalled];

			int paramIndex = 0;
			// Read parameters connections
			foreach (Connection connection in parameterConnections)
			{
				// Each value lands at the index of the method parameter with the same name, so
				// connection order does not matter.
				paramIndex = Array.FindIndex(method.GetParameters(), p => p.Name == connection.Name);
				object param = connection.GetValue(context);

				// A null input falls back to the parameter's default. For a non-optional
				// parameter, TryGetValue leaves null in the slot.
				if (param == null)
				{
					methodDefaultValues.TryGetValue(connection.Name, out methodParameters[paramIndex]);
				}
				else
				{
					methodParameters[paramIndex] = param;
				}
				paramIndex++;
			}

			// create all the events eventOut connections can trigger
			foreach (Connection eventOutConn in Connections.Where(c => c.Type == ConnectionType.EventOutput))
			{
				EventOut eventOut = null;
				paramIndex = Array.FindIndex(method.GetParameters(), p => p.Name == eventOutConn.Name);
                // An event output without a companion result uses the two-argument constructor.
                // A generic one is given its result connection from the map.
                if (!eventOutResultConn.ContainsKey(eventOutConn))
				{
					// The created type is the connection's data type, which is the parameter's
					// declared EventOut or EventOut<T>.
					eventOut = Activator.CreateInstance(eventOutConn.DataType, new object[] { this, eventOutConn }) as EventOut;
				}
				else
				{
					eventOut = Activator.CreateInstance(eventOutConn.DataType, new object[] { this, eventOutConn, eventOutResultConn[eventOutConn] }) as EventOut;
				}
				
				methodParameters[paramIndex] = eventOut;
				// Only a wired or public output forwards its trigger to the script context;
				// otherwise Trigger finds no subscriber and raises nothing.
				if (eventOutConn.Connected || eventOutConn.IsPublic)
				{
					eventOut.EventTriggered += context.scriptContext_EventTriggered;
				}
				paramIndex++;
			}

			object methodResult = method.Invoke(instance, methodParameters);
			// The return value, which is null for a void method, is written to the result
			// connection when there is one.
			if (resultConnection != null)
			{
				resultConnection.SetValue(methodResult, context);
			}
		}

		public override string Text
		{
			get
			{
				return GetNameWithoutPath(instanceName.Value) + "." + methodName.Value + "()";
			}
		}

		public event EventHandler<EventArgs> ClassNameChanged;
		public event EventHandler<EventArgs> MethodNameChanged;
		public event EventHandler<EventArgs> InstanceNameChanged;

		/// <summary>
		/// Each name setter ends here: the specific event fires first, then OnChanged, which
		/// through MethodBlock_Changed runs Init and rebuilds the connections.
		/// </summary>
		protected virtual void OnClassNameChanged()
		{
			if (ClassNameChanged != null)
			{
				ClassNameChanged(this, EventArgs.Empty);
			}
			this.OnChanged();
		}
		protected virtual void OnMethodNameChanged()
		{
			if (MethodNameChanged != null)
			{
				MethodNameChanged(this, EventArgs.Empty);
			}
			this.OnChanged();
		}
		protected virtual void OnInstanceNameChanged()
		{
			if (InstanceNameChanged != null)
			{
				InstanceNameChanged(this, EventArgs.Empty);
			}
			this.OnChanged();
		}

		[BlockProperty(Order = 2)]
		public ClassField ClassName
		{
			get { return className; }
			set
			{
				className = value;
				OnClassNameChanged();
			}
		}


		[BlockProperty(Order = 3)]
		public MethodField MethodName
		{
			get { return methodName; }
			set
			{
				methodName = value;
				OnMethodNameChanged();
			}
		}

		[BlockProperty(Order = 1)]
		public InstanceField InstanceName
		{
			get { return instanceName; }
			set
			{
				instanceName = value;
				OnInstanceNameChanged();
			}
		}

		

		public Connection InConnection
		{
			get { return inConnection; }
		}
		public Connection OutConnection
		{
			get { return outConnection; }
		}
		public Connection InstanceConnection
		{
			get { return instanceConnection; }
		}
        /// <summary>
        /// Unhooked while Init runs, so that a Changed raised during Init does not call Init again
        /// recursively.
        /// </summary>
        private void MethodBlock_Changed(object sender, EventArgs e)
        {
            Changed -= MethodBlock_Changed;
            Init();
            Changed += MethodBlock_Changed;

        }

        private ClassField className;
		private MethodField methodName;
		private InstanceField instanceName;
		private IEnumerable<Connection> parameterConnections;
		
		private Connection inConnection;
		private Connection outConnection;
		private Connection instanceConnection;

		private Connection resultConnection;

		/// <summary>
		/// Decides whether the instance connection is added to the block and consulted by
		/// ResolveInstance.
		/// </summary>
		protected bool useInstanceConnection;
		/// <summary>
		/// Default values of optional parameters, keyed by parameter name and refilled on each Init
		/// that finds a method.
		/// </summary>
		Dictionary<string, object> methodDefaultValues;

		/// <summary>
		/// Length of the argument array: value parameters plus event outputs.
		/// </summary>
		int numParametersMethodCalled;

		/// <summary>
		/// Maps each event output to its companion result; only EventOut&lt;T&gt; outputs appear.
		/// </summary>
		private Dictionary<Connection, Connection> eventOutResultConn;

		protected object instance;
		private MethodInfo method;
        protected Type classType;
	}
}
