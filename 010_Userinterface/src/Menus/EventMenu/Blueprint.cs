/*
 * Hosts one MediumBlueprint child sized from two settable dimensions. Assigning either width or
 * height removes the old child and adds a freshly built one.
 */
using Game;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Menus.EventMenu
{
    public class Blueprint : ContainerControl, IFastAccess
    {
		public MediumBlueprint MediumBlueprint;

		[System.ComponentModel.Category("Properties")]
		public float BlueprintWidth { get { return _width; } set { _width = value; RefreshBlueprint();  } }
		[System.ComponentModel.Category("Properties")]
		public float BlueprintHeight { get { return _height; } set { _height = value; RefreshBlueprint();  } }

		private float _width = 150;
		private float _height = 140;


		/// <summary>
		/// Only the setters call this, so the 150 by 140 defaults never produce a child on their
		/// own; until a setter runs, MediumBlueprint stays null.
		/// </summary>
		void RefreshBlueprint()
		{
			if (MediumBlueprint != null)
			{                
				RemoveChild(MediumBlueprint);
			}
			MediumBlueprint = new MediumBlueprint(_width, _height);

			AddChild(MediumBlueprint);
		}
	}
}
