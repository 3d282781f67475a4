/*
 * Result holders for clan operations. One carries a precondition outcome with name, category and
 * description, one carries a fetched clan with a shared failed default, and one carries a social
 * request object.
 */
namespace Ixtarex.Engine
{
	public class PreConditionsResult
	{
		public ClanOperationResult Result { get; set; }
		public string Name { get; set; }
		public string Category { get; set; }
		public string Description { get; set; }
	}

	public class GetClanResult
	{
		public ClanOperationResult Result { get; internal set; }
		public EngineOnline.OnlinePlatform.Clan Clan { get; internal set; }
		/// <summary>
		/// A single shared instance reporting Failed with no clan.
		/// </summary>
		public static GetClanResult Default = new GetClanResult
		{
			Result = ClanOperationResult.Failed,
			Clan = null
		};
	}

	public class ClanRequestResult
	{
		public ClanOperationResult Result { get; internal set; }
		public EngineOnline.OnlinePlatform.SocialRequestObject Request { get; internal set; }
	}
}
