/*
 * Reads a public instance field or property from an object found at run time and writes it to the
 * "value" result. That object is the instance input when it is linked or public. Otherwise the
 * script owner supplies the ClassName component of the object named InstanceName. Init(context)
 * resolves ClassName to classType and tries to resolve the object without throwing. Run resolves
 * again when nothing is cached or the instance input is in use, and throws if the object or member
 * is missing.
 */
using System;
using System.Reflection;

using Ixtarex.Util;
namespace Ixtarex.Sequences
{
    //! @class GetPropertyBlock
    //! @brief Sequence node for getting property
    [SequenceBlock("Get property", "Action")]
    public class GetPropertyBlock : ActionBlock
    {
        private InstanceField instanceName;
        private ClassField className;
        private PropertyField propertyName;

        public event EventHandler<EventArgs> InstanceNameChanged;
        public event EventHandler<EventArgs> TypeNameChanged;
        public event EventHandler<EventArgs> PropertyNameChanged;

        /// <summary>
        /// The cached target object and member. ResolveProperty fills them, and Run reuses them
        /// while the instance input is neither linked nor public.
        /// </summary>
        protected object obj;

        protected FieldOrPropertyInfo property;

        protected Type classType;

        public Connection InConnection { get; private set; }
        public Connection InstanceConnection { get; private set; }
        public Connection OutConnection { get; private set; }

        public Connection ResultConnection { get; private set; }

        public GetPropertyBlock() :
            base()
        {
            // These string assignments rely on implicit conversions from string to the field
            // types.
            instanceName = "";
            className = "";
            propertyName = "";

            this.InConnection = this.AddInput("in");
            this.InstanceConnection = this.AddInstance("instance", true);
            this.OutConnection = this.AddOutput("out");

            this.ResultConnection = this.AddResult("value", typeof(object));

            Changed += PropertyBlock_Changed;
            obj = null;
            property = null;
        }

        /// <summary>
        /// Unsubscribes while Init runs, so that any Changed raised from inside Init does not call
        /// this handler again recursively.
        /// </summary>
        private void PropertyBlock_Changed(object sender, EventArgs e)
        {
            this.Changed -= PropertyBlock_Changed;
            Init();
            this.Changed += PropertyBlock_Changed;
        }

        public override void Init(IScriptContext context)
        {
            if (context == null || context.GetScriptOwner() == null)
                return;

            // Cleared first, so that an empty ClassName leaves no type from an earlier Init.
            this.classType = null;

            if (string.IsNullOrEmpty(ClassName.Value))
                return;

            classType = SequenceReflection.Instance.GetType(ClassName.Value);

            if (classType == null)
                throw new SequenceException(this, "Class " + ClassName + " doesn't exist", null);

            // throwException is false here, so a missing object or member at init is tolerated and
            // only surfaces when Run resolves again.
            ResolveProperty(context, false);
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // A linked or public instance input can carry a different object on each run, so it is
            // re-resolved every time; otherwise the cached obj and property are reused.
            if (this.obj == null || this.property == null || this.InstanceConnection.Connected || InstanceConnection.IsPublic)
            {
                ResolveProperty(context);
            }

            if (this.obj != null)
            {
                object o = this.property.GetValue(obj);

                this.ResultConnection.SetValue(o, context);

                result.Set(OutConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
            }
            else
            {
                result.setPending();
            }
        }

        public override string Text
        {
            get
            {
                // Displayed as "<instance>.<property> [get]", with the instance name passed
                // through GetNameWithoutPath.
                return GetNameWithoutPath(instanceName.Value) + "." + propertyName.Value + " [get]";
            }
        }

        protected virtual void ResolveProperty(IScriptContext context, bool throwException = true)
        {
            if (InstanceConnection.Connected || InstanceConnection.IsPublic)
            {
                object instance = InstanceConnection.GetValue(context);
                if (instance != null)
                {
                    // The instance is used directly only when it is already of type classType.
                    // Otherwise, including when classType is null because Init did not set it, the
                    // owner is asked for the ClassName component of that instance.
                    if (classType != null && classType.IsAssignableFrom(instance.GetType()))
                    {
                        obj = instance;
                    }
                    else
                    {
                        obj = context.GetScriptOwner().GetGameObjectComponent(instance, ClassName.Value);
                    }
                }
            }
            else
            {
                obj = context.GetScriptOwner().GetGameObjectComponent(InstanceName.Value, ClassName.Value);
            }

            if (obj != null)
            {
                // Looked up on the runtime type of obj, not on classType, so members declared only
                // on a subtype are found.
                property = MoreReflection.GetFieldOrProperty(obj.GetType(), PropertyName.Value, BindingFlags.Instance | BindingFlags.Public);

                if (throwException && property == null)
                {
                    throw new SequenceException("Property " + className.Value + "." + propertyName.Value + ", instance \"" + InstanceName.Value + "\", does not exist");
                }
            }
            else if (throwException)
            {
                throw new SequenceException("Object " + ClassName.Value + ", instance \"" + InstanceName.Value + "\", does not exist");
            }
        }

        protected virtual void OnInstanceNameChanged()
        {
            if (InstanceNameChanged != null) InstanceNameChanged(this, EventArgs.Empty);
            OnChanged();
        }

        protected virtual void OnTypeNameChanged()
        {
            if (TypeNameChanged != null) TypeNameChanged(this, EventArgs.Empty);
            OnChanged();
        }

        protected virtual void OnPropertyNameChanged()
        {
            if (PropertyNameChanged != null) PropertyNameChanged(this, EventArgs.Empty);
            OnChanged();
        }

        [BlockProperty(Order = 1)]
        public InstanceField InstanceName
        {
            get
            {
                return instanceName;
            }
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
    }
}
