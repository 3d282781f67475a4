/*
 * A menu building that holds an editor-assignable material and announces itself through events. It
 * raises OnTycoonNameComponentAdded after base activation and OnTycoonNameComponentRemoved after
 * base deactivation, passing itself to listeners.
 */
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;
using Ixtarex.Sequences;
using System.ComponentModel;
using Game.Components.Gameplay.Utils;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Data;
using Game.Utils.Extensions;

namespace Game.Components.Gameplay.Buildings
{
	[Scriptable]
	[Aspect.Id(0xf4d71d1), Component("Buildings/", false)]
	public class TycoonNameComponent : MenuComponent
	{
		public TycoonNameComponent() : base(Building.EType.Menu)
		{
		}

		private MaterialComponent _tycoonNameMaterial;
		[Browsable(true)]
		public MaterialComponent TycoonNameMaterial
		{
			get { return _tycoonNameMaterial; }
			set { _tycoonNameMaterial = value; }
		}

		/// <summary>
		/// These events are static, so one subscription hears about every instance, and the
		/// argument tells listeners which one fired.
		/// </summary>
		public static event Action<TycoonNameComponent> OnTycoonNameComponentAdded;
		public static event Action<TycoonNameComponent> OnTycoonNameComponentRemoved;

		public override void OnActivate()
		{
			base.OnActivate();
			OnTycoonNameComponentAdded?.Invoke(this);
		}
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			OnTycoonNameComponentRemoved?.Invoke(this);
		}
	}
}
