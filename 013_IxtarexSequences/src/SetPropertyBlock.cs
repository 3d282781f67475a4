/*
 * Action block that writes its value input into a public field or property of an object when run.
 * The target comes from the object connection, else the instance connection, else the instance
 * name looked up through the script owner. It is resolved lazily in Run rather than at
 * initialization. When no object is found, the run is left pending and resolution is retried on
 * the next run.
 */
using System;
using System.Reflection;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Util;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Set property", "Action")]
    public class SetPropertyBlock : ActionBlock
    {
        public SetPropertyBlock()
            : base()
        {
            instanceName = "";
            className = "";
            propertyName = "";

            this.InConnection = AddInput("in");
            this.InstanceConnection = AddInstance("instance", true);
            this.OutConnection = AddOutput("out");
            this.ValueConnection = AddParameter("value", typeof(object));
            this.ObjectConnection = AddParameter("object", typeof(object), true);
        }

        /// <summary>
        /// Only validates the class name: an empty name leaves classType null and an unknown one
        /// throws. Clearing hasTriedToResolve makes the next Run resolve again.
        /// </summary>
        public override void Init(IScriptContext context)
        {
            base.Init(context);
            hasTriedToResolve = false;
            classType = null;
            if (String.IsNullOrEmpty(ClassName.Value))
            {
                return;
            }
            classType = SequenceReflection.Instance.GetType(ClassName.Value);
            if( classType == null)
            {
                throw new SequenceException(this, "Class " + ClassName + " doesn't exist");
            }
       }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // Resolves on the first run while no object is known, and on every run while the
            // instance connection is wired or public, so a changed instance is picked up. With
            // only the object connection wired, the object found first is reused. Resolution here
            // never throws.
            if ((!hasTriedToResolve && obj == null) || InstanceConnection.Connected || InstanceConnection.IsPublic)
            {
                hasTriedToResolve = true;
                ResolveProperty(context, false);
            }
            if (obj != null)
            {
                object value = ValueConnection.GetValue(context);
                // Floats bound for Int32 members are floored, so 2.7 becomes 2.
                if (value is float && this.property.FieldOrPropertyType.Name == "Int32")
                {
                    value = (int)Math.Floor((float)value);
                }

                // A Color bound for a Color32 member is converted so the value matches the member
                // type.
                if (value is Color)
                {
                    Color color = (Color)value;

                    if (property.FieldOrPropertyType == typeof(Color32))
                    {
                        value = color.ToColor32();
                    }
                }
                property.SetValue(obj, value);

                result.Set(OutConnection, BehaviorTreeFlowResult.Undefined);
            }
            else
            {
                // Clearing the flag lets the next run try to resolve again; meanwhile the flow
                // stays pending instead of continuing on out.
                hasTriedToResolve = false;
                result.setPending();
            }
        }

        public override string Text
        {
            get
            {
                return GetNameWithoutPath(instanceName.Value) + "." + propertyName.Value + " [set]";
            }
        }

        /// <summary>
        /// Sets obj and property. A wired or public object connection is used as is. An instance
        /// value of classType is used directly, and any other value is passed to
        /// GetGameObjectComponent to find the class's component. With neither connection in use,
        /// the instance name is looked up. A null instance value leaves obj unchanged. With
        /// throwException true, a missing object or member throws; Run passes false.
        /// </summary>
        protected virtual void ResolveProperty(IScriptContext context, bool throwException = true)
        {
            if (ObjectConnection.Connected || ObjectConnection.IsPublic)
            {
                obj = ObjectConnection.GetValue(context);
            }
            else if (InstanceConnection.Connected || InstanceConnection.IsPublic)
            {
                object value = InstanceConnection.GetValue(context);
                if (value != null)
                {
                    if (classType != null && classType.IsAssignableFrom(value.GetType()))
                    {
                        obj = value;
                    }
                    else
                    {
                        obj = context.GetScriptOwner().GetGameObjectComponent(value, ClassName.Value);
                    }
                }
            }
            else
            {
                obj = context.GetScriptOwner().GetGameObjectComponent(this.InstanceName.Value, ClassName.Value);
            }
            if (obj != null)
            {
                property = MoreReflection.GetFieldOrProperty(obj.GetType(), PropertyName.Value, BindingFlags.Public | BindingFlags.Instance);
                if (throwException && property == null)
                {
                    throw new SequenceException("Property " + className.Value + "." + propertyName.Value + ", instance \"" + InstanceName.Value + "\", does not exist");
                }
                // Once the object is known, the value input takes the member's type.
                this.ValueConnection.DataType = property.FieldOrPropertyType;
            }
            else
            {
                string errorString = "Object " + ClassName.Value + ", instance \"" + InstanceName.Value + "\", does not exist";
                if (throwException)
                {
                    throw new SequenceException(errorString);
                }
            }
        }


        public event EventHandler<EventArgs> InstanceNameChanged;
        public event EventHandler<EventArgs> TypeNameChanged;
        public event EventHandler<EventArgs> PropertyNameChanged;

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

        /// <summary>
        /// Set when a resolve attempt starts; cleared by Init(IScriptContext) and after a run that
        /// finds no object.
        /// </summary>
        bool hasTriedToResolve;
        InstanceField instanceName;
        ClassField className;
        PropertyField propertyName;
        protected object obj;
        protected FieldOrPropertyInfo property;
        Type classType;


        public Connection InConnection
        {
            get; private set;
        }

        public Connection InstanceConnection
        {
            get; private set;
        }
        public Connection OutConnection
        {
            get; private set;
        }
        public Connection ValueConnection
        {
            get; private set;
        }

        public Connection ObjectConnection
        {
            get; private set;
        }

    }
}
