/*
 * Posts to and reads from a wall through WallApi requests sent on the session. Posting sends the
 * request and ignores the response. Viewing converts the reply into a list of Wall entries; on any
 * failure it logs the error tagged with the class and method name, then rethrows it.
 */
namespace EngineOnline.OnlinePlatform
{
    using Ixtarex;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    public class WallService : Service
    {
        public async Task PostOnWall(CancellationToken ct,
        WallObjectType wallObjectType,
        string id,
        string message,
        string language,
        WallActivityType activityType,
        bool alertKairos = true)
        {
            using (var request = WallApi.PostOnWall(Session,
                wallObjectType,
                id,
                message,
                language,
                activityType,
                alertKairos
                ))
            {
                // Only completion is awaited; the response is not inspected.
                await Session.Federation.SendRequest(request, ct);
                return;
            }
        }

        /// <summary>
        /// limit defaults to 50 entries; an omitted sortType or language reaches WallApi as null.
        /// </summary>
        public async Task<List<Wall>> ViewWall(CancellationToken ct,
            WallObjectType wallObjectType,
            string id,
            WallSortType sortType = null,
            string language = null,
            int limit = 50
            )
        {
            var wall = new List<Wall>();
            using (var request = WallApi.ViewWall(Session,
                wallObjectType,
                id,
                sortType,
                language,
                limit))
            {
                try
                {
                    var wallResponse = await Session.
                        ObjectRequest<List<Wall>>(request, ct);
                    wall = wallResponse.Value;
                }
                catch (System.Exception enn)
                {
                    // GetCaller(nameof(ViewWall)) simply returns its argument, giving a tag of
                    // "WallService.ViewWall"; the exception is logged and then rethrown unchanged,
                    // so the empty default list is never returned on failure.
                    Log.ErrorWhen(true, $"{GetType().Name}.{GetCaller(nameof(ViewWall))}", GetType().Name, enn);
                    throw;
                }
            }
            return wall;
        }
        /// <summary>
        /// Without an argument, CallerMemberName fills in the name of the calling method; an
        /// explicit argument is returned as is.
        /// </summary>
        public string GetCaller([CallerMemberName] string memberName = "")
        {
            return memberName;
        }
    }
}
