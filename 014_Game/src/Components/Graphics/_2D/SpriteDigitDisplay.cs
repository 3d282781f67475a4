/*
 * Shows a digit by enabling one of the object's first ten children, optionally with an eleventh
 * child that stands for the unlit state. The setters do not update anything, so RefreshVisual must
 * be called after changing DigitToDisplay or IsUnlit.
 */
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;

namespace Game.Components.Graphics._2D
{
	[KeepInHeadlessMode(false)]
	public class SpriteDigitDisplay : Component
	{
		[Range(0, 9)][TemplateIgnore(true)]
		public int DigitToDisplay { get; set; } = 0;

		public bool IsUnlit { get; set; } = false;
		public bool SupportsUnlit => this.UnlitGO != null;
		private List<GameObject> Digits;
		private GameObject UnlitGO = null;
		protected override void OnCreate()
		{
			base.OnCreate();
			// With eleven or more children, the eleventh is the unlit object. With fewer than ten,
			// Digits stays null and RefreshVisual returns early.
			if (GameObject.ChildrenCount >= 11)
			{
				Digits = GameObject.Children.Take(11).ToList();
				UnlitGO = Digits[10];
				Digits.RemoveLast();
			}
			else if (GameObject.ChildrenCount == 10)
			{
				Digits = GameObject.Children.Take(10).ToList();
			}
		}

		[Verb]
		public void RefreshVisual()
		{
			if (Digits == null) return;
			int index = 0;
			foreach (var digit in Digits)
			{
				// Child order is digit value. For example, DigitToDisplay 3 enables only the
				// fourth child. When IsUnlit is set, every digit is disabled.
				digit.Enabled = (!IsUnlit) && (index == this.DigitToDisplay);
				++index;
			}

			if(UnlitGO != null)
			{
				UnlitGO.Enabled = IsUnlit;
			}
		}
	}
}
