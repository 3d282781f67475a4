/*
 * Posts messages to a wall and reads wall entries back, each through a WallApi request sent on the
 * session and disposed afterwards. ViewWall deserializes the reply into a list of Wall objects. It
 * logs any failure under the class and calling-method name, then rethrows it.
 */
using Ixtarex.Logs;
using System.Collections.Generic;
using Ixtarex.Util;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Ixtarex.OnlinePlatform
{
    public class WallService : Service
    {
        public async Task PostOnWall (CancellationToken ct, WallObjectType wallObjectType, string id, string message, string language, WallActivityType activityType, bool alertKairos = true)
        {
            using (var request = WallApi.PostOnWall(Session, wallObjectType, id, message, language, activityType, alertKairos))
            {
                await Session.Federation.SendRequest(request, ct);
            }
        }

        public async Task<List<Wall>> ViewWall (CancellationToken ct, WallObjectType wallObjectType, string id, WallSortType sortType = null, string language = null, int limit = 50)
        {
            List<Wall> wall = new List<Wall>();
            using (var request = WallApi.ViewWall(Session, wallObjectType, id, sortType, language, limit))
            {
                try
                {
                    var response = await Session.ObjectRequest<List<Wall>>(request, ct);
                    // The reply's value replaces the initial empty list exactly as given.
                    wall = response.Value;
                }
                catch(System.Exception e)
                {
                    // GetCaller called here returns "ViewWall", so for this class the log source
                    // reads "WallService.ViewWall"; the bare throw then rethrows with the original
                    // stack.
                    Log.ErrorWhen(true, this.GetType().Name + "." + GetCaller(), this.GetType().Name, e);
                    throw;
                }
            }
            return wall;
        }

        /// <summary>
        /// When the argument is left out, C# fills memberName with the name of the calling member.
        /// </summary>
        public string GetCaller([CallerMemberName] string memberName = "")
        {
            return memberName;
        }
    }
}
