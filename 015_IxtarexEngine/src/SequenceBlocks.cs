using System;
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
	/// <summary>
	/// A value block naming a game object by its path from the sequence owner's object; it gives
	/// that object, looked up each time it is read.
	/// </summary>
	[SequenceBlock("GameObject", "Value")]
	public class GameObjectBlock : ValueBlock
	{
		private InstanceField value = "";

		public GameObjectBlock()
		{
			AddResult("get");
		}

		public override void Init()
		{
			base.Init();
			Text = value.Value;
		}

		public override Type DataType => typeof(GameObject);

		public override object Get(IScriptContext context)
		{
			var owner = context?.GetScriptOwner()?.GetGameObject() as GameObject;
			return owner?.FindObject(value.Value);
		}

		[BlockProperty(Exposable = true)]
		public InstanceField Value
		{
			get { return value; }
			set
			{
				this.value = value ?? "";
				OnChanged();
			}
		}

		[BlockProperty]
		public override string Name
		{
			get { return name; }
			set
			{
				name = value;
				OnChanged();
			}
		}
	}

	/// <summary>
	/// A value block naming a component by its path from the sequence owner's object; it gives that
	/// component, looked up each time it is read.
	/// </summary>
	[SequenceBlock("Component", "Value")]
	public class ComponentBlock : ValueBlock
	{
		private InstanceField value = "";

		public ComponentBlock()
		{
			AddResult("get");
		}

		public override void Init()
		{
			base.Init();
			Text = value.Value;
		}

		public override Type DataType => typeof(Component);

		public override object Get(IScriptContext context)
		{
			var owner = context?.GetScriptOwner()?.GetGameObject() as GameObject;
			return owner?.FindComponent(value.Value);
		}

		[BlockProperty(Exposable = true)]
		public InstanceField Value
		{
			get { return value; }
			set
			{
				this.value = value ?? "";
				OnChanged();
			}
		}

		[BlockProperty]
		public override string Name
		{
			get { return name; }
			set
			{
				name = value;
				OnChanged();
			}
		}
	}
}
