/*
 * Lists the outcomes an inspector can return: accept, retry, abort or throw.
 */
namespace EngineOnline.OnlinePlatform
{
	public enum InspectionResult
	{
		Ok,
		Retry,
		Abort,
		ThrowException
	}
}
