/*
 * Base of all sequence blocks. Each block owns an ordered list of connections, beginning with an
 * info connection "_info", and a name-keyed dictionary of properties. At construction, public
 * members tagged BlockProperty are found by reflection once per concrete type and cached. Each
 * block then gets its own SequenceProperty objects bound to itself. Subclasses add connections and
 * properties through protected helpers that call OnChanged, which is empty here and serves as the
 * override hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixtarex.Util;
using System.Reflection;
using System.Collections.Concurrent;

namespace Ixtarex.Sequences
{
	public abstract class Block
	{
		/// <summary>
		/// Kept in insertion order, so lookups that return the first match depend on the order
		/// connections were added.
		/// </summary>
		private List<Connection> connections;
		private Dictionary<string, SequenceProperty> properties;

		public bool DisableOnChangeEvent;

		public Block()
		{
			connections = new List<Connection>();

			// This runs in the base constructor, before any subclass constructor body, so
			// reflected properties already exist when subclasses add their own.
			CreateStaticProperties();

			DisableOnChangeEvent = false;

			InfoConnection = new Connection("_info", this, ConnectionType.Info);
			connections.Add(InfoConnection);
		}

		public virtual string Text { get; set; }

		/// <summary>
		/// Returns the live list, so edits made through it bypass OnChanged and
		/// OnConnectionRemoved.
		/// </summary>
		public List<Connection> ConnectionsList
		{
			get
			{
				return connections;
			}
		}

		public IEnumerable<Connection> Connections
		{
			get
			{
				return connections;
			}
		}

		public IEnumerable<SequenceProperty> Properties
		{
			get
			{
				return properties.Values;
			}
		}

		public IReadOnlyDictionary<string, SequenceProperty> PropertiesByName
		{
			get
			{
				return properties;
			}
		}

		public SerialHints SerialHints { get; set; }

		// A class can override this method to set up its properties, connections and styles.
		public virtual void Init()
		{
		}

		public virtual void OnStop(IScriptContext context)
		{
		}

		public virtual void PostLoad()
		{
		}

		public event System.EventHandler Changed;

		/// <summary>
		/// The Add helpers, RefreshConnections and the Name setter call this. Overriding it is the
		/// way to react to structural or name changes.
		/// </summary>
		public virtual void OnChanged()
		{
		}

		protected virtual void OnConnectionRemoved(Connection connection)
		{
		}

		void styles_Changed(object sender, EventArgs e)
		{
			OnChanged();
		}

		public event EventHandler<ConnectionEventArgs> ConnectionRemoved;

		/// <summary>
		/// Attribute data for one member, shared by every instance of a type through the cache. It
		/// holds no per-block state.
		/// </summary>
		private class PropertyTypeInfo
		{
			public FieldOrPropertyInfo Property { get; set; }

			public string PropertyName { get; set; }

			public string PropertyDesc { get; set; }

			public Type PropertyType { get; set; }

			public int PropertyOrder { get; set; }

			public bool Serializable { get; set; }

			public bool HideInPropertyGrid { get; set; }
		}

		/// <summary>
		/// Keyed by the runtime type, so each subclass gets its own entry, including inherited
		/// tagged members.
		/// </summary>
		private static ConcurrentDictionary<Type, List<PropertyTypeInfo>> staticPropertiesCache = new ConcurrentDictionary<Type, List<PropertyTypeInfo>>();

		private void CreateStaticProperties()
		{
			List<PropertyTypeInfo> propertiesInfo;

			// If two threads build the first instance of a type at once, both may scan it. TryAdd
			// keeps one list, and the other thread uses its own equal copy.
			if (!staticPropertiesCache.TryGetValue(GetType(), out propertiesInfo))
			{
				propertiesInfo = new List<PropertyTypeInfo>();

				foreach (var prop in GetType().GetFieldsOrProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					var attr = prop.GetCustomAttribute<BlockPropertyAttribute>();

					if (attr != null)
					{
						// The attribute's Name wins over the member name. An explicit empty Name
						// leaves the member out.
						string name = attr.Name != null ? attr.Name : prop.Name;

						if (!string.IsNullOrEmpty(name))
						{
							propertiesInfo.Add(new PropertyTypeInfo()
							{
								Property = prop,
								PropertyName = name,
								PropertyType = prop.FieldOrPropertyType,
								PropertyDesc = attr.Description,
								PropertyOrder = attr.Order,
								Serializable = attr.Serializable,
								HideInPropertyGrid = attr.HideInPropertyGrid
							});
						}
					}
				}

				staticPropertiesCache.TryAdd(GetType(), propertiesInfo);
			}

			// Dictionary.Add throws if two members resolve to the same name, for example two
			// members both tagged Name = "Value".
			properties = new Dictionary<string, SequenceProperty>(propertiesInfo.Count);

			for (int i = 0; i < propertiesInfo.Count; ++i)
			{
				var propInfo = propertiesInfo[i];

				var property = new SequenceProperty(propInfo.Property, propInfo.PropertyName, propInfo.PropertyType,
					this, propInfo.PropertyDesc, propInfo.PropertyOrder, propInfo.Serializable, propInfo.HideInPropertyGrid);

				properties.Add(propInfo.PropertyName, property);
			}
		}

		/// <summary>
		/// For example, "Behaviour Tree/Actions/Echo" gives "Echo", and a name without '/' is
		/// returned unchanged.
		/// </summary>
		protected string GetNameWithoutPath(string name)
		{
			int lastIndex = name.LastIndexOf("/");
			if (lastIndex != -1)
				name = name.Substring(lastIndex + 1);

			return name;
		}

		protected Connection CreateConnection(string name, ConnectionType type, Type dataType = null, bool optional = false)
		{
			return new Connection(name, this, type, dataType, optional);
		}

		protected Connection AddExistingConnection(Connection connection)
		{
			connections.Add(connection);
			OnChanged();
			return connection;
		}

		protected Connection AddConnection(string name, ConnectionType type, Type dataType = null, bool optional = false)
		{
			return AddExistingConnection(new Connection(name, this, type, dataType, optional));
		}

		/// <summary>
		/// Unlike the Add helpers, this does not call OnChanged. It only calls the
		/// OnConnectionRemoved hook, even when the connection was not in the list.
		/// </summary>
		protected void RemoveConnection(Connection connection)
		{
			connections.Remove(connection);

			OnConnectionRemoved(connection);
		}

		protected Connection AddInput(string name)
		{
			return AddConnection(name, ConnectionType.Input);
		}

		protected Connection AddFlowInput(string name)
		{
			return AddConnection(name, ConnectionType.FlowInput);
		}

		protected Connection AddOutput(string name)
		{
			return AddConnection(name, ConnectionType.Output);
		}

		protected Connection AddFlowOutput(string name)
		{
			return AddConnection(name, ConnectionType.FlowOutput);
		}

		protected Connection AddEventOutput(string name)
		{
			return AddConnection(name, ConnectionType.EventOutput);
		}

		protected Connection AddInstance(string name, bool optional = true)
		{
			return AddConnection(name, ConnectionType.Instance, null, optional);
		}

		protected Connection AddParameter(string name, Type type, bool optional = false)
		{
			return AddConnection(name, ConnectionType.Parameter, type, optional);
		}

		protected Connection AddResult(string name, Type type = null)
		{
			return AddConnection(name, ConnectionType.Result, type);
		}

		/// <summary>
		/// Adding a name that is already registered throws, whether it came from reflection or an
		/// earlier AddProperty.
		/// </summary>
		protected SequenceProperty<T> AddProperty<T>(string name, Connection parameterConnection)
		{
			var property = new SequenceProperty<T>(name, parameterConnection, this);
			properties.Add(name, property);
			OnChanged();
			return property;
		}

		/// <summary>
		/// By default a Parameter connection typed T with the same name is created first, so the
		/// property can be fed from a link.
		/// </summary>
		protected SequenceProperty<T> AddProperty<T>(string name, bool createConnection = true, bool optional = false, string description = "", int order = -1)
		{
			var parameterConnection = createConnection ? AddParameter(name, typeof(T), optional) : null;
			var property = new SequenceProperty<T>(name, parameterConnection, this, description, order);
			properties.Add(name, property);
			OnChanged();
			return property;
		}

		protected SequenceProperty AddProperty(Type type, string name, Connection parameterConnection)
		{
			var property = new SequenceProperty(type, name, parameterConnection);
			properties.Add(name, property);
			OnChanged();
			return property;
		}

		protected SequenceProperty AddProperty(Type type, string name, bool createConnection = true, bool optional = false, string description = "", int order = -1)
		{
			var parameterConnection = createConnection ? AddParameter(name, type, optional) : null;
			var property = new SequenceProperty(type, name, parameterConnection, null, description, order);
			properties.Add(name, property);
			OnChanged();
			return property;
		}

		/// <summary>
		/// Returns null for an unknown name.
		/// </summary>
		public SequenceProperty GetProperty(string name)
		{
			return properties.GetValueOrDefault(name);
		}

		/// <summary>
		/// Types are matched by bitwise AND, so a combined mask matches any of its flags. With
		/// getFreeConnection, connections that are Connected or IsPublic are skipped. Returns the
		/// first match, or null.
		/// </summary>
		public Connection GetConnectionByType(ConnectionType connectionType, bool getFreeConnection = false)
		{
			return ConnectionsList.Find(delegate (Connection co) { return (co.Type & connectionType) != 0 && (getFreeConnection ? !co.Connected && !co.IsPublic : true); });
		}

		public IEnumerable<Connection> GetConnectionsByType(ConnectionType connectionType)
		{
			return ConnectionsList.FindAll(delegate (Connection co) { return (co.Type & connectionType) != 0; });
		}

		/// <summary>
		/// Linear search that returns the first connection with that exact name, or null.
		/// </summary>
		public Connection GetConnection(string name)
		{
			foreach (Connection connection in connections)
				if (connection.Name == name)
					return connection;

			return null;
		}

		/// <summary>
		/// Flattens the links of every output connection lazily, so it reflects the list at
		/// enumeration time.
		/// </summary>
		public IEnumerable<Link> GetAllOutputLinks()
		{
			return connections.Where(c => c.IsOutput).SelectMany(c => c.Links);
		}

		/// <summary>
		/// Adopts the caller's list as the new connection list. Same-named existing connections
		/// replace their entries, so their links are kept, and existing connections missing from
		/// the new list are removed. Example: existing [_info, a, b] and new [a', c] give [a, c],
		/// with b and _info removed.
		/// </summary>
		protected void RefreshConnections(List<Connection> connectionsList)
		{
			for (int i = 0; i < connectionsList.Count; i++)
			{
				var con = connections.FirstOrDefault(c => c.Name == connectionsList[i].Name);

				if (con != null)
				{
					connectionsList[i] = con;
				}
			}

			foreach (var connection in connections.ToList())
			{
				if (!connectionsList.Any(c => c.Name == connection.Name))
				{
					RemoveConnection(connection);
				}
			}

			connections = connectionsList;
			OnChanged();
		}

		/// <summary>
		/// Matches Parameter exactly, unlike the bitwise test in GetConnectionsByType.
		/// </summary>
		public IEnumerable<Connection> GetParameterConnections()
		{
			return Connections.Where(c => c.Type == ConnectionType.Parameter);
		}

		public virtual string Name
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
				OnChanged();
			}
		}

		public Connection InfoConnection { get; private set; }

		public bool NeedsResize;

		protected string name;
	}
}
