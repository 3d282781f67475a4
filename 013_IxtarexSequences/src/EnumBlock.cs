/*
 * Value block that yields one member of an enum chosen by type name and member name. Changing
 * either property raises the change notification, whose handler re-runs Init. Init resolves the
 * type through SequenceReflection and parses the stored member name when every part of it exists;
 * otherwise it falls back to the enum's first value and rewrites EnumValue to match. Get returns
 * the cached value, or null when no enum type resolves.
 */
using System;
using System.Linq;

using Ixtarex.Util;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Enum", "Value")]
	public class EnumBlock : ValueBlock
	{
		#region private fields

		private EnumTypeField enumType;
		private EnumValueField enumValue;

		private Connection getConnection;
		
		private Object objectValue;

		#endregion

		public EnumBlock()
		{
			enumType = new EnumTypeField("");
			enumValue = (EnumValueField)"";

			getConnection = AddResult("get", null);

			Changed += PropertyBlock_Changed;
		}

		/// <summary>
		/// Accepts a flags-style value by splitting it on ", " and requiring every part to be a
		/// declared name; for example, "Read, Write" passes for an enum that declares both.
		/// </summary>
		private bool HasValidValue(Type type)
		{
			var enumValues = type.GetEnumNames().ToDictionary(e => e, e => e);

			String[] flagValues = enumValue.Value.Split(new[] { ", " }, StringSplitOptions.None);
			Boolean containsAllFlags = true;

			foreach (String flag in flagValues)
			{
				if (!enumValues.ContainsKey(flag))
				{
					containsAllFlags = false;
					break;
				}
			}

			return containsAllFlags;
		}

		public override void Init()
		{
			base.Init();

			objectValue = null;

			if (enumType != null && !String.IsNullOrEmpty(enumType.Value))
			{
				Type type = SequenceReflection.Instance.GetType(enumType.Value);
				if (type != null && type.IsEnum())
				{
					if (enumValue != null && HasValidValue(type))
					{
						// the saved value could be wrong - i.e. GenericState or maybe the enum
						// has been changed (value added or so)
						objectValue = Enum.Parse(type, enumValue.Value);
					}

					if (objectValue == null)
					{
						// in this case we set the first value
						// this happens when the editor was not properly initialized
						objectValue = Enum.GetValues(type).GetValue(0);
						// Replaces the field directly rather than through the EnumValue setter, so
						// no further change notification fires from inside Init.
						enumValue = new EnumValueField(objectValue.ToString());
					}
				}
			}

			if (objectValue != null)
			{
				Text = objectValue.ToString();
			}
			else
			{
				Text = "?";
			}
		}

		/// <summary>
		/// Reports the enum type once a value has resolved, and Object otherwise.
		/// </summary>
		public override Type DataType
		{
			get
			{
				if (objectValue == null)
				{
					return typeof(Object);
				}
				return objectValue.GetType();
			}
		}

		public override object Get(IScriptContext context)
		{
			return objectValue;
		}

		public event EventHandler<EventArgs> TypeNameChanged;

		protected virtual void OnTypeNameChanged()
		{
			if (TypeNameChanged != null)
			{
				TypeNameChanged(this, EventArgs.Empty);
			}
			OnChanged();
		}

		private void PropertyBlock_Changed(object sender, EventArgs e)
		{
			Changed -= PropertyBlock_Changed;

			Init();

			Changed += PropertyBlock_Changed;
		}

        [BlockProperty()]
		public EnumTypeField EnumType
		{
			get
			{
				return enumType;
			}
			set
			{
				enumType = value;
				OnTypeNameChanged();
			}
		}

        [BlockProperty(Exposable=true)]
        public EnumValueField EnumValue
		{
			get
			{
				return enumValue;
			}
			set
			{
				enumValue = value;
				OnChanged();
			}
		}

		public Connection GetConnection
		{
			get
			{
				return getConnection;
			}
		}

		[BlockProperty()]
		public override String Name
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
	}
}
