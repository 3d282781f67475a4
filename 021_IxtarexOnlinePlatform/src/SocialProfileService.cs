/*
 * Reads a social profile for a given credential, and sends name, language, country and status-line
 * updates, each through a SocialProfileApi request on the session. LeaveAllGroups builds on
 * GetSocialProfile by passing each group name in the fetched profile to ClanService.LeaveClan, one
 * at a time. Read and update failures are logged rather than thrown, while a failing LeaveClan
 * call propagates and stops the loop.
 */
using System;
using Ixtarex.Logs;
using Ixtarex.Collections;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Threading;
namespace Ixtarex.OnlinePlatform
{
    public class SocialProfileService : Service
    {
        public async Task<SocialProfile> GetSocialProfile(CancellationToken ct, Credential credential)
        {
            Log.Debug(string.Format("SocialProfileService.GetSocialProfile(credential:{0})", credential), "SocialProfileService");
			SocialProfile socialProfile = null;
			// The request is disposed when this block ends, after the reply has been parsed or the
			// error has been logged.
			using (var request = SocialProfileApi.GetSocialProfile(Session, credential))
			{
                try
                {
					var response = await Session.JsonRequest(request, ct);
					// A reply that is not a JSON object gives null without any log entry.
					socialProfile = (response.Token as JObject)?.ToObject<SocialProfile>();
                }
                catch(Exception e)
                {
					// Catching Exception also covers cancellation, so a cancelled call returns
					// null instead of throwing.
					Log.Error(string.Format("SocialProfileService.GetSocialProfile(credential:{0})", credential), "SocialProfileService", null, e);
                    return null;
                }
			}

			return socialProfile;
        }

		public async Task UpdateSocialProfile(CancellationToken ct, string name = null, string language = null, string country = null)
		{
			Log.Debug("SocialProfileService.UpdateSocialProfile(name:" + name + ", language:" + language + ", country:" + country + ")", "SocialProfileService");
            using (var request = SocialProfileApi.UpdateSocialProfile(Session, name, language, country))
			{
				try
				{
					// Only the send is awaited and the reply body is not read; a failure is logged
					// and then dropped.
					await Session.Federation.SendRequest(request, ct);
				}
				catch (Exception e)
				{
					Log.Error("SocialProfileService.UpdateSocialProfile(name:" + name + ", language:" + language + ", country:" + country + ")", "SocialProfileService", null, e);
				}
			}
		}

		public async Task UpdateStatusLine(CancellationToken ct, string statusLine = null)
		{
			Log.Debug("SocialProfileService.UpdateStatusLine(statusLine:" + statusLine + ")", "SocialProfileService");
			using (var request = SocialProfileApi.UpdateStatusLine(Session, statusLine))
			{
				try
				{
					await Session.Federation.SendRequest(request, ct);
				}
				catch (Exception e)
				{
					Log.Error("SocialProfileService.UpdateStatusLine(statusLine:" + statusLine + ")", "SocialProfileService", null, e);
				}
			}
		}

		public async Task LeaveAllGroups(CancellationToken ct, Credential credential)
		{
			var socialProfile = await GetSocialProfile(ct, credential);
			// A null profile, from a failed or non-object reply, means no groups are left.
			if (socialProfile != null)
			{
				// Groups defaults to an empty list, so a profile without groups skips the loop;
				// each LeaveClan call finishes before the next one starts.
				foreach (var group in socialProfile.Groups)
				{
					await Session.GetService<ClanService>().LeaveClan(group, ct);
				}
			}
		}
    }
}
