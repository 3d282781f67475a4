/*
 * A value block backed by a named variable held in the script context, in the scope chosen by
 * Context (Sequence by default). Reads and writes pass through ValidateValue, which turns a value
 * of the wrong type into null when ValueType names a class. Each property setter raises OnChanged,
 * and the Changed handler re-runs Init so the label tracks VariableName. Init(IScriptContext)
 * seeds the variable from InitialValue at the start of a run.
 */
using System;

using Ixtarex.Engine;


namespace Ixtarex.Sequences
{
    [SequenceBlockAttribute("Variable", "Value")]
    public class VariableBlock : ValueBlock
    {
        public VariableBlock()
        {
			ConnectionGet = AddParameter("get", typeof(object), false);
            setConnection = AddResult("set", null);

            initialValueStr = "";
            initialValue = null;
			
			variableName = "var";
			valueType = (ClassField)"";
			context = VariableContext.Sequence;

            this.Changed += VariableBlock_Changed;
        }

        void VariableBlock_Changed(object sender, EventArgs e)
        {
            // Unsubscribing while Init runs keeps a Changed raised inside Init from running Init
            // again.
            Changed -= VariableBlock_Changed;

            Init();

            Changed += VariableBlock_Changed;
        }

        public override void Init()
        {
            base.Init();
            Text = VariableName;
        }

        public override void Init(IScriptContext context)
        {
            // Inside this method the parameter named context hides the field, so InitVariable gets
            // the script context here. The field still picks the scope inside InitVariable.
            base.Init(context);

            // Seeding happens only when the text is non-empty and processValue produced a non-null
            // value; otherwise the variable starts unset.
            if (!String.IsNullOrEmpty(initialValueStr) && initialValue != null)
            {
                InitVariable(context, initialValue);
            }
        }


        public void InitVariable(IScriptContext scriptContext, Object value)
        {
            value = ValidateValue(value);
            scriptContext.InitVariable(VariableName, value, context);
        }

        public override void Set(IScriptContext scriptContext, Object value)
        {
            value = ValidateValue(value);
            scriptContext.SetVariable(VariableName, value, context);
        }

        public override Object Get(IScriptContext scriptContext)
        {
            // An unset (null) variable falls back to the parsed initial value, so reads work even
            // before any Set.
            object ret = scriptContext.GetVariable(VariableName, context);

            if (ret == null)
                ret = initialValue;

            ret = ValidateValue(ret);
            
            return ret;
        }

        private Object ValidateValue(Object value)
        {
            // A mismatched value becomes null rather than throwing. Example: ValueType is String
            // and the value is an int, so the result is null.
            if (valueType.ClassType != null && value != null && !valueType.ClassType.IsAssignableFrom(value.GetType()))
                value = null;

            return value;
        }

        public override bool CanWrite
        {
            get { return true; }
        }

		public override string Name
		{
			get { return variableName; }
		}

		public Connection ConnectionGet { get; private set; }
				
		[BlockProperty(Order = 1)]
		public string VariableName
		{
			get { return variableName; }
			set
            {
                variableName = value;
                OnChanged();
            }
		}

        [BlockProperty(Order = 3, Exposable = true)]
        public string InitialValue
        {
            get { return initialValueStr; }
            set
            {
                initialValueStr = value;
                // Both the raw text and its processed value are kept: the text is shown and
                // stored, and the processed value seeds and backs reads.
                initialValue = processValue(value);
                OnChanged();
            }
        }

        [BlockProperty(Order = 2)]
        public ClassField ValueType
        {
            get { return valueType; }
            set
            {
                valueType = value;   
                OnChanged();
            }
        }

        [BlockProperty(Order = 4)]
        public VariableContext Context
        {
            get { return context; }
            set
            {
                context = value;
                OnChanged();
            }
        }

        #region attributes
        
        private Connection setConnection;

        private string variableName;
        private ClassField valueType;
        private string initialValueStr;
        private object initialValue;

        private VariableContext context;

        #endregion
    }
}
