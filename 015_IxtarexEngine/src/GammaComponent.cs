/*
 * Gamma post-process pass using the Gamma.bdae effect. It is enabled only when SourceColorSpace is
 * Linear, and skipped otherwise.
 */
using Ixtarex.Logs;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
	[Component("Graphics/Post Process/Gamma", false)]
	public class GammaComponent : PostProcessComponent, IGammaHandler
	{
		public GammaComponent() : base(@"PostProcess/Gamma.bdae", false)
		{

		}

		public override bool PostProcessEnabled => SourceColorSpace == SourceColorSpace.Linear;
		public SourceColorSpace SourceColorSpace { get; set; }
	}
}
