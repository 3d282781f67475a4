/*
 * Post-process pass built on the Gamma.bdae effect, with no settings of its own.
 */
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
	public class GammaPostProcess : BasePostProcess
	{
		public GammaPostProcess() : base(@"PostProcess/Gamma.bdae", false)
		{
		}
	}
}
