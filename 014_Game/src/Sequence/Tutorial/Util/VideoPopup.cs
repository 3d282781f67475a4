/*
 * Plays a video file through Utils and holds the sequence until it ends. The first Run starts
 * playback, stores the task and reports pending. Later runs fire out once the task is completed,
 * cancelled or faulted, and otherwise leave the result untouched.
 */
using System.Threading.Tasks;
using Game.Tutorial;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Util
{
	[SequenceBlock("Video", "Tutorial/Utils")]
	public class VideoPopup : UtilBlock
	{
		protected TaskCompletionSource<bool> completion = null;

		[BlockProperty]
		public string Filename { get; set; }

		public VideoPopup() {}

		public override void Init()
		{
			base.Init();
		}

		public override void Run(Connection input, IScriptContext context, RunResult r)
		{
			if (completion == null)
			{
				completion = Utils?.PlayVideo(Filename);
				Flow.ProgressionTracking__dbg(ProgressionState.Pending, Sequence, this);
				r.setPending();
			}
			else if (completion.Task.IsCompleted || completion.Task.IsCanceled || completion.Task.IsFaulted)
			{
				Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
				r.Set(outConnection, BehaviorTreeFlowResult.Success);
			}
		}
	}
}
