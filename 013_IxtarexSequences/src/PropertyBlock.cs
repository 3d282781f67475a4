/*
 * Value block that exposes a public instance field or property of a component as a readable and
 * writable value. When Init(IScriptContext) runs, the component is found through the script owner
 * by instance and class name, and the member is looked up on its runtime type. Get and Set then
 * read and write that member, and Set first adapts floats and colors to the member's type. Editing
 * any name raises Changed, which reruns Init to refresh the block's text.
 */
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Reflection;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Property", "Value")]
    public class PropertyBlock : ValueBlock
    {
        /// <summary>
        /// The names are assigned to the fields directly, so no change events fire before the
        /// Changed handler is hooked.
        /// </summary>
        public PropertyBlock()
        {
            instanceName = "";
            className = "";
            propertyName = "";
            getConnection = AddResult("get");
            setConnection = AddParameter("set", typeof(object), true);
            this.Changed += PropertyBlock_Changed;
            this.property = null;
            this.obj = null;
        }

        /// <summary>
        /// Unhooked during Init so that a Changed raised inside it cannot call Init again
        /// recursively.
        /// </summary>
        private void PropertyBlock_Changed(object sender, EventArgs e)
        {
            this.Changed -= PropertyBlock_Changed;
            this.Init();
            this.Changed += PropertyBlock_Changed;
        }

        public override void Init()
        {
            base.Init();
            Text = FullName;
        }

        /// <summary>
        /// Without a context or script owner nothing is resolved, and Get keeps returning null.
        /// Otherwise a missing component or a missing member stops initialization with a
        /// SequenceException.
        /// </summary>
        public override void Init(IScriptContext context)
        {
            if (context == null || context.GetScriptOwner() == null)
            {
                return;
            }
            obj = context.GetScriptOwner().GetGameObjectComponent(this.InstanceName.Value, ClassName.Value);
            if (obj != null)
            {
                property = MoreReflection.GetFieldOrProperty(obj.GetType(), PropertyName.Value, BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    throw new SequenceException("Property " + FullName + " does not exist");
                }
            }
            else
            {
                throw new SequenceException("Object " + ClassName.Value + ", instance \"" + InstanceName.Value + "\", does not exist");
            }
        }

        /// <summary>
        /// Until the member is resolved, the type is reported as object.
        /// </summary>
        public override Type DataType
        {
            get
            {
                if (property != null)
                {
                    return property.FieldOrPropertyType;
                }
                return typeof(object);
            }
        }

        /// <summary>
        /// Expects Init(IScriptContext) to have resolved the member first, since this reads the
        /// member's type.
        /// </summary>
        public override void Set(IScriptContext context, object value)
        {
            object realValue = value;
            // A float written into an Int32 member is floored, so 2.7 becomes 2 and -2.3 becomes
            // -3.
            if (value is float)
            {
                if (property.FieldOrPropertyType.Name == "Int32")
                {
                    realValue = (int)Math.Floor((float)value);
                }
            }

            // A Color written into a Color32 member is converted first so the value matches the
            // member's type.
            if (realValue is Color)
            {
                Color color = (Color)realValue;

                if( property.FieldOrPropertyType == typeof(Color32) )
                {
                    realValue = color.ToColor32();
                }
            }

            property.SetValue(obj, realValue);
        }

        public override object Get(IScriptContext context)
        {
            if (property == null)
            {
                return null;
            }
            return property.GetValue(obj);
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Formatted as instance:class:property, or as class:property when no instance name is set.
        /// </summary>
        public string FullName
        {
            get
            {
                if (PropertyName == null || this.PropertyName == null)
                {
                    return "";
                }
                else if (InstanceName != null && !String.IsNullOrEmpty(InstanceName.Value))
                {
                    return InstanceName.Value + ":" + ClassName.Value + ":" + PropertyName.Value;
                }
                return ClassName.Value + ":" + PropertyName.Value;
            }
            // Three or more colon-separated parts fill instance, class and property, and any extra
            // parts are ignored. Fewer parts use the instance name this, so the value needs at
            // least one colon. The fields are written directly and raise no change events.
            set
            {
                string[] parameters = value.Split(':');
                if (parameters.Length > 2)
                {
                    this.instanceName = parameters[0];
                    this.className = parameters[1];
                    this.propertyName = parameters[2];
                }
                else
                {
                    this.instanceName = "this";
                    this.className = parameters[0];
                    this.propertyName = parameters[1];
                }
            }
        }


        public event EventHandler<EventArgs> InstanceNameChanged;
        public event EventHandler<EventArgs> TypeNameChanged;
        public event EventHandler<EventArgs> PropertyNameChanged;

        /// <summary>
        /// Each name setter ends here: the specific event fires, then OnChanged, which reruns Init
        /// through PropertyBlock_Changed.
        /// </summary>
        protected virtual void OnInstanceNameChanged()
        {
            if (InstanceNameChanged != null)
            {
                InstanceNameChanged(this, EventArgs.Empty);
            }
            this.OnChanged();
        }
        protected virtual void OnTypeNameChanged()
        {
            if (TypeNameChanged != null)
            {
                TypeNameChanged(this, EventArgs.Empty);
            }
            this.OnChanged();
        }
        protected virtual void OnPropertyNameChanged()
        {
            if (PropertyNameChanged != null)
            {
                PropertyNameChanged(this, EventArgs.Empty);
            }
            this.OnChanged();
        }

        /// <summary>
        /// Combined form of all three names; it is not serialized and is hidden from the grid but
        /// can be exposed. The setter relies on GetPropertyFields returning at least three parts,
        /// with the instance first.
        /// </summary>
        [BlockProperty(Serializable=false, Exposable=true, HideInPropertyGrid=true)]
        public CombinedPropertyField Value
        {
            get
            {
                return instanceName + ":" + className + "." + propertyName;
            }
            set
            {
                string[] valueParameters = CombinedPropertyField.GetPropertyFields(value.Value);
                this.instanceName = valueParameters[0];
                this.className = valueParameters[1];
                this.propertyName = valueParameters[2];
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

        [BlockProperty(Order = 2)]
        public ClassField ClassName
        {
            get { return className; }
            set
            {
                className = value;
                OnTypeNameChanged();
            }
        }

        [BlockProperty(Order = 3)]
        public PropertyField PropertyName
        {
            get { return propertyName; }
            set
            {
                propertyName = value;
                OnPropertyNameChanged();
            }
        }

        [BlockProperty]
        public override string Name
        {
            get
            {
                return this.name;
            }
            // Renaming also raises OnChanged, so Init runs again.
            set
            {
                this.name = value;
                OnChanged();
            }
        }

        public Connection GetConnection
        {
            get
            {
                return this.getConnection;
            }
        }

        public Connection SetConnection
        {
            get
            {
                return this.setConnection;
            }
        }

        private InstanceField instanceName;
        private ClassField className;
        private PropertyField propertyName;
        private Connection getConnection;
        private Connection setConnection;
        /// <summary>
        /// The resolved component that Get and Set read and write the member on.
        /// </summary>
        private object obj;
        private FieldOrPropertyInfo property;
    }
}
