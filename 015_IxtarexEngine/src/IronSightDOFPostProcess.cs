/*
 * Post-process component over the IronSightDOF.bdae effect. It starts with Intensity 1 and
 * MaxDistance 0.5.
 */
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
	[Component("Graphics/Post Process/IronSightDOF", false)]
	public class IronSightDOFPostProcess : PostProcessComponent
	{
		public IronSightDOFPostProcess() : base(@"PostProcess/IronSightDOF.bdae", true)
		{
			Intensity = 1f;
			MaxDistance = 0.5f;
		}

		/// <summary>
		/// Material parameter names must match the effect's "Intensity" and "MaxDistance".
		/// </summary>
		protected override void UpdateMaterialParameters(Material material)
		{
			material.GetParameter("Intensity").SetValue(Intensity);
			material.GetParameter("MaxDistance").SetValue(MaxDistance);
		}

		public float Intensity { get; set; }
		public float MaxDistance { get; set; }
	}
}
