/*
 * Carries clan alerts over the clan's group wall. SendNotification packs the type, receiver and
 * sender into ClanWallPostExtraFields, serializes them to JSON and posts that as the wall message.
 * GetLastAlerts reads the newest three posts and parses each message back into those fields. Both
 * methods do nothing when the session has no WallService or the clan has no Id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
	public partial class Clan
	{
		/// <param name="receiver">Nullable</param>
		/// <param name="sender">Recommended setting to your own member</param>
		public async Task SendNotification(CancellationToken ct, ClanNotifictionType type, ClanMember receiver, ClanMember sender)
		{			
			var gameExtraField = new ClanWallPostExtraFields
			{
				Type = type,
				Receiver = receiver,
				TriggeredBy = sender ?? GetMember(Session?.Credential)
			};
			var wall = Session?.GetService<WallService>();

			// With no sender nothing is posted; the error is only logged.
			if (gameExtraField.TriggeredBy == null)
			{
				Log.Error("Empty sender was provided in SendNotification", "Clan.Alerts");
			}
			else if (wall != null && !string.IsNullOrEmpty(this.Id))
			{
				await wall.PostOnWall(ct, WallObjectType.Groups, Id, JsonConvert.SerializeObject(gameExtraField), "en", WallActivityType.GamePost);
			}
		}

		/// <summary>
		/// Retrieves the 3 last alerts
		/// </summary>
		public async Task<List<ClanWallPost>> GetLastAlerts(CancellationToken ct)
		{
			var clanWalls = new List<ClanWallPost>();
			var wall = Session?.GetService<WallService>();

			if (wall != null && !string.IsNullOrEmpty(this.Id))
			{
				List<Wall> walls = await wall.ViewWall(ct, WallObjectType.Groups, this.Id, limit: 3);

				foreach (var wallPost in walls)
				{
					ClanWallPostExtraFields gameExtraFields = null;
					try
					{
						gameExtraFields = JsonConvert.DeserializeObject<ClanWallPostExtraFields>(wallPost.Message);
						// A post without a valid sender gets one built from the parsed TriggeredBy
						// member.
						if (wallPost.Sender == null || !wallPost.Sender.Credential.IsValid)
						{
							if (gameExtraFields.TriggeredBy != null)
							{
								wallPost.Sender = new ChatUser()
								{
									Credential = gameExtraFields.TriggeredBy.Credential,
									Nickname = gameExtraFields.TriggeredBy.Name,
									AvatarUrl = gameExtraFields.TriggeredBy.AvatarUrl
								};
							}
						}
					}
					catch
					{
					}

					// Posts whose message fails to parse are still kept, with ExtraFields left
					// null.
					clanWalls.Add(new ClanWallPost() { OriginalPost = wallPost, ExtraFields = gameExtraFields });
				}
			}

			return clanWalls;
		}
	}
}
