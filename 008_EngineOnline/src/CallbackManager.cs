/*
 * Turns native callback-style requests into tasks. For each kind of request, a registration method
 * puts a TaskCompletionSource, and usually a CancellationToken, into a slot for that kind on the
 * lazily created singleton, then returns a static delegate to pass to native code. When native
 * code calls that delegate, the matching static handler takes the pending source from the
 * singleton, empties the slot and completes the task with a result, an exception or a
 * cancellation. While a slot is still filled, its registration method returns null instead of a
 * delegate, so callers must be ready for null. A token is read only when the native reply arrives.
 */
using System;
using EngineOnline.Engine;
using System.Threading.Tasks;
using atlas;
using static EngineOnline.OnlinePlatform.Leaderboard;
using Newtonsoft.Json.Linq;
using Ixtarex.Util;
using System.Threading;

namespace EngineOnline
{
    public class CallbackManager
    {        
        /// <summary>
        /// Created on the first GetInstance call, whether that comes from a registration method or
        /// from a native handler, and reused after that.
        /// </summary>
        static CallbackManager _instance;
        public static CallbackManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CallbackManager();
            }
            return _instance;
        }

        /// <summary>
        /// The delegate is kept in a static field so it stays reachable, and is not collected,
        /// while native code may still call it. Every *_ref field below is kept static for the same
        /// reason.
        /// </summary>
        static Gaia.Gaia_PostLeaderboardEntryCallback post_leaderboard_ref = post_leaderboard_func;
        /// <summary>
        /// Holds the default token until the first successful PostLeaderboardCallback call, and is
        /// overwritten by each later one.
        /// </summary>
        CancellationToken lb_post_ct;
        TaskCompletionSource<bool> lb_post_cs;


        /// <summary>
        /// Mono AOT lets native code call only static methods marked with this attribute. That is
        /// why each handler is static and reaches its pending state through GetInstance.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(Gaia.Gaia_PostLeaderboardEntryCallback))]
        static void post_leaderboard_func(int gaiaResponse, string response)
        {
            var cs = GetInstance().lb_post_cs;
            GetInstance().lb_post_cs = null;

            // When cancelled, the task ends cancelled and nothing is thrown back into native code.
            if (GetInstance().lb_post_ct.IsCancellationRequested)
            {
                cs.TrySetCanceled(GetInstance().lb_post_ct);
                return;
            }

            // A failed post completes with false.
            cs.TrySetResult(gaiaResponse == (int)Gaia.ResponseCode.Response_Ok);
        }

        /// <summary>
        /// Returns null and leaves the pending request alone while a post is waiting; otherwise
        /// stores cs and ct and returns the shared static delegate. Example: two calls before any
        /// native reply give the delegate first and null second.
        /// </summary>
        public Gaia.Gaia_PostLeaderboardEntryCallback PostLeaderboardCallback(CancellationToken ct, TaskCompletionSource<bool> cs)
        {
            if(lb_post_cs != null)
            {
                return null;
            }

            // The slot stays filled until native code calls the returned delegate; during that
            // time every further post registration gets null.
            lb_post_cs = cs;
            lb_post_ct = ct;
            return post_leaderboard_ref;
        }


        static Gaia.Gaia_GetLeaderboardCallback leaderboard_data_ref = leaderboard_data_func;
        CancellationToken lb_data_ct;
        TaskCompletionSource<LeaderboardData> lb_data_cs;

        [MonoTouch.MonoPInvokeCallback(typeof(Gaia.Gaia_GetLeaderboardCallback))]
        static void leaderboard_data_func(int gaiaResponse, string response)
        {
            var cs = GetInstance().lb_data_cs;
            GetInstance().lb_data_cs = null;

            // Cancellation is checked before the response code, so a cancelled request never
            // reaches the JSON parsing below.
            if (GetInstance().lb_data_ct.IsCancellationRequested)
            {
                cs.TrySetCanceled(GetInstance().lb_data_ct);
                return;
            }

            // A failed fetch faults the task, and the native response text is appended to the message.
            if (gaiaResponse != (int)Gaia.ResponseCode.Response_Ok)
            {
                cs.TrySetException(new Exception("Could not get leaderboard : " + response));
                return;
            }

            // Only the first element of the returned JSON array is used; an empty array gives an
            // empty leaderboard. A non-object element throws here.
            JArray json = JArray.Parse(response);
            cs.TrySetResult(json.Count > 0 ? new LeaderboardData((JObject)json[0]) : new LeaderboardData());
        }

        /// <summary>
        /// Same one-pending rule as PostLeaderboardCallback, applied to leaderboard reads.
        /// </summary>
        public Gaia.Gaia_GetLeaderboardCallback LeaderboardDataCallback(CancellationToken ct, TaskCompletionSource<LeaderboardData> cs)
        {
            if (lb_data_cs != null)
            {
                return null;
            }

            lb_data_cs = cs;
            lb_data_ct = ct;
            return leaderboard_data_ref;
        }

        static GLSocialManager.GLSocial_SNSGetUserNameCallback get_username_ref = get_username_func;
        CancellationToken username_ct;
        TaskCompletionSource<string> username_cs;

        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSGetUserNameCallback))]
        static void get_username_func(SNS sns, bool success, string userName, string errorMsg)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().username_cs;
                // A user name reply that arrives with no pending request is ignored.
                if (cs != null)
                {
                    GetInstance().username_cs = null;
                    // Cancellation beats the native outcome: once the token is signalled, even a
                    // successful reply ends in a cancelled task.
                    if (GetInstance().username_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().username_ct);
                        return;
                    }

                    if (success)
                    {
                        // The user name is passed on exactly as received, with no checks.
                        cs.TrySetResult(userName);
                    }
                    else
                    {
                        // Unlike the user id handler, this exception message includes the native
                        // error text.
                        cs.TrySetException(new Exception("Could not get SNS Name : " + errorMsg));
                    }
                }
            }
        }

        public GLSocialManager.GLSocial_SNSGetUserNameCallback GetUserNameCallback(CancellationToken ct, TaskCompletionSource<string> cs)
        {
            if(username_cs != null)
            {
                return null;
            }

            username_cs = cs;
            username_ct = ct;
            return get_username_ref;
        }

        static GLSocialManager.GLSocial_SNSGetAccessTokenCallback access_token_ref = access_token_func;
        TaskCompletionSource<string> access_token_cs;

        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSGetAccessTokenCallback))]
        static void access_token_func(SNS sns, bool success, string msg)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().access_token_cs;
                if (cs != null)
                {
                    GetInstance().access_token_cs = null;
                    // Completes with the message text whatever the success flag says. No token is
                    // kept for this kind of request, so it never ends cancelled.
                    cs.TrySetResult(msg);
                }
            }
        }

        /// <summary>
        /// Takes no token; otherwise follows the same one-pending rule as the other registration
        /// methods.
        /// </summary>
        public GLSocialManager.GLSocial_SNSGetAccessTokenCallback GetAccessTokenCallback(TaskCompletionSource<string> cs)
        {
            if (access_token_cs != null)
            {
                return null;
            }

            access_token_cs = cs;

            return access_token_ref;
        }

        static GLSocialManager.GLSocial_SNSLoginChangedCallback social_login_ref = social_login_func;
        CancellationToken social_login_ct;
        TaskCompletionSource<SnsResult> social_login_cs;

        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSLoginChangedCallback))]
        static void social_login_func(SNS sns, bool connected, string errorMsg)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().social_login_cs;
                // A login-changed notification that arrives with no pending login request is
                // ignored.
                if (cs != null)
                {
                    GetInstance().social_login_cs = null;
                    if (GetInstance().social_login_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().social_login_ct);
                        return;
                    }

                    SnsResult ret = SnsResult.Failed;
                    if (!connected)
                    {
                        cs.SetException(new Exception(errorMsg));
                    }
                    else
                    {
                        ret = SnsResult.Ok;
                    }

                    cs.TrySetResult(ret);
                }

            }
        }

        /// <summary>
        /// Returns null while a login request is pending; otherwise stores cs and ct and returns
        /// the login delegate.
        /// </summary>
        public GLSocialManager.GLSocial_SNSLoginChangedCallback SocialLoginCallback(CancellationToken ct, TaskCompletionSource<SnsResult> cs)
        {
            if (social_login_cs != null)
            {
                return null;
            }

            social_login_cs = cs;
            social_login_ct = ct;
            return social_login_ref;
        }


        /// <summary>
        /// Uses the same delegate type as login but has its own static instance and its own slot,
        /// so a login and a logout can be pending at the same time.
        /// </summary>
        static GLSocialManager.GLSocial_SNSLoginChangedCallback social_logout_ref = social_logout_func;
        CancellationToken social_logout_ct;
        TaskCompletionSource<SnsResult> social_logout_cs;

        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSLoginChangedCallback))]
        static void social_logout_func(SNS sns, bool connected, string errorMsg)
        {
                var cs = GetInstance().social_logout_cs;
                GetInstance().social_logout_cs = null;
                if (GetInstance().social_logout_ct.IsCancellationRequested)
                {
                    cs.TrySetCanceled(GetInstance().social_logout_ct);
                    return;
                }

                // For logout, being disconnected is the success case: connected false gives Ok and
                // connected true gives Failed.
                if (!connected)
                {
                    cs.TrySetResult(SnsResult.Ok);
                }
                else
                {
                    cs.TrySetResult(SnsResult.Failed);
                }
        }

        public GLSocialManager.GLSocial_SNSLoginChangedCallback SocialLogoutCallback(CancellationToken ct, TaskCompletionSource<SnsResult> cs)
        {
            if (social_logout_cs != null)
            {
                return null;
            }

            social_logout_cs = cs;
            social_logout_ct = ct;
            return social_logout_ref;
        }



        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSGetUserIdCallback))]
        static void userid_func(SNS sns, bool success, string userId, string errorMsg)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().userid_cs;
                if (cs != null)
                {
                    GetInstance().userid_cs = null;
                    // The slot is emptied before cancellation is checked, so a cancelled request
                    // still frees the slot for the next GetUserIdCallback.
                    if (GetInstance().userid_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().userid_ct);
                        return;
                    }
                    if (success)
                    {
                        cs.TrySetResult(userId);
                    }
                    else
                    {
                        // The native errorMsg is not used here; the exception always carries the
                        // same fixed text.
                        cs.TrySetException(new Exception("GetUserId failed in SocialComponent"));
                    }
                }
            }
        }

        /// <summary>
        /// This field is declared after userid_func. Static field initialisers may name a method
        /// declared anywhere in the class, so the order has no effect.
        /// </summary>
        static GLSocialManager.GLSocial_SNSGetUserIdCallback userid_ref = userid_func;
        TaskCompletionSource<string> userid_cs;
        CancellationToken userid_ct;
        public GLSocialManager.GLSocial_SNSGetUserIdCallback GetUserIdCallback(CancellationToken ct, TaskCompletionSource<string> cs)
        {
            if (userid_cs != null)
            {
                return null;
            }

            userid_cs = cs;
            userid_ct = ct;
            return userid_ref;
        }


        /// <summary>
        /// Completes with the access token, or faults when the response code is an error. No
        /// cancellation check is made.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(Gaia.Gaia_AuthorizeCallback))]
        static void authorize_func(int responseCode, string accessToken)
        {
            var cs = GetInstance().authorize_cs;
            // Cleared before completion, so the task's continuations can authorize again.
            GetInstance().authorize_cs = null;
            if (responseCode != (int)Gaia.ResponseCode.Response_Ok)
            {
                // The numeric code is added to the message; for example, a code of 3 gives
                // "Authorize failed with response code 3".
                cs.TrySetException(new Exception("Authorize failed with response code " + responseCode));
                return;
            }

            // The token text is handed over unchanged.
            cs.TrySetResult(accessToken);
        }

        static Gaia.Gaia_AuthorizeCallback authorize_ref = authorize_func;
        CancellationTokenSource authorize_cts;
        TaskCompletionSource<string> authorize_cs;
        /// <summary>
        /// Stores cs and cts and returns the shared delegate, or returns null while an authorize
        /// call is still pending.
        /// </summary>
        public Gaia.Gaia_AuthorizeCallback AuthorizeCallback(CancellationTokenSource cts, TaskCompletionSource<string> cs)
        {
            if (authorize_cs != null)
            {
                return null;
            }

            authorize_cs = cs;
            authorize_cts = cts;
            return authorize_ref;
        }




        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSPostAchievementCallback))]
        static void social_postAchievement_func(SNS sns, bool success)
        {
            if (GetInstance() != null)
            {
                // Takes the achievement-post source; a reply with no pending request is ignored.
                var cs = GetInstance().social_postAchievement_cs;
                if (cs != null)
                {
                    GetInstance().social_postAchievement_cs = null;
                    if (GetInstance().social_postAchievement_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().social_postAchievement_ct);
                        return;
                    }

                    // Maps the native flag straight to the result: success true gives Ok and false
                    // gives Failed. A failure never faults the task.
                    SnsResult ret = SnsResult.Failed;
                    if (!success)
                    {
                        ret = SnsResult.Failed;
                    }
                    else
                    {
                        ret = SnsResult.Ok;
                    }

                    cs.TrySetResult(ret);
                }

            }
        }

        static GLSocialManager.GLSocial_SNSPostAchievementCallback social_postAchievement_ref = social_postAchievement_func;
        CancellationToken social_postAchievement_ct;
        TaskCompletionSource<SnsResult> social_postAchievement_cs;

        public GLSocialManager.GLSocial_SNSPostAchievementCallback SocialPostAchievementCallback(CancellationToken ct, TaskCompletionSource<SnsResult> cs)
        {
            if (social_login_cs != null)
            {
                return null;
            }

            // Overwrites the achievement slot with cs and ct, then hands out the shared delegate.
            social_postAchievement_cs = cs;
            social_postAchievement_ct = ct;
            return social_postAchievement_ref;
        }


        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSPostLeaderboardScoreCallback))]
        static void social_postLeaderboard_func(SNS sns, bool success)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().social_postLeaderboard_cs;
                if (cs != null)
                {
                    GetInstance().social_postLeaderboard_cs = null;
                    if (GetInstance().social_postLeaderboard_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().social_postLeaderboard_ct);
                        return;
                    }

                    // Same mapping as the achievement handler: the success flag alone picks Ok or
                    // Failed.
                    SnsResult ret = SnsResult.Failed;
                    if (!success)
                    {
                        ret = SnsResult.Failed;
                    }
                    else
                    {
                        ret = SnsResult.Ok;
                    }

                    cs.TrySetResult(ret);
                }

            }
        }

        static GLSocialManager.GLSocial_SNSPostLeaderboardScoreCallback social_postLeaderboard_ref = social_postLeaderboard_func;
        CancellationToken social_postLeaderboard_ct;
        TaskCompletionSource<SnsResult> social_postLeaderboard_cs;

        public GLSocialManager.GLSocial_SNSPostLeaderboardScoreCallback SocialPostLeaderboardCallback(CancellationToken ct, TaskCompletionSource<SnsResult> cs)
        {
            if (social_login_cs != null)
            {
                return null;
            }

            social_postLeaderboard_cs = cs;
            social_postLeaderboard_ct = ct;
            return social_postLeaderboard_ref;
        }

        /// <summary>
        /// Registered through SocialShowAchievementCallback; it completes the task held in
        /// social_getAchievement_cs.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSShowAllAchievementsCallback))]
        static void social_getLeaderboard_func(SNS sns, bool success)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().social_getAchievement_cs;
                if (cs != null)
                {
                    GetInstance().social_getAchievement_cs = null;
                    if (GetInstance().social_getAchievement_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().social_getAchievement_ct);
                        return;
                    }

                    SnsResult ret = SnsResult.Failed;
                    if (!success)
                    {
                        ret = SnsResult.Failed;
                    }
                    else
                    {
                        ret = SnsResult.Ok;
                    }

                    cs.TrySetResult(ret);
                }

            }
        }

        static GLSocialManager.GLSocial_SNSShowAllAchievementsCallback social_getLeaderboard_ref = social_getLeaderboard_func;
        CancellationToken social_getAchievement_ct;
        TaskCompletionSource<SnsResult> social_getAchievement_cs;

        public GLSocialManager.GLSocial_SNSShowAllAchievementsCallback SocialShowAchievementCallback(CancellationToken ct, TaskCompletionSource<SnsResult> cs)
        {
            if (social_login_cs != null)
            {
                return null;
            }

            social_getAchievement_cs = cs;
            social_getAchievement_ct = ct;
            return social_getLeaderboard_ref;
        }

        /// <summary>
        /// Completes the task registered by SocialShowLeaderboardbyIDCallback, with Ok or Failed
        /// taken from the success flag, unless its token was cancelled first.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSShowLeaderboardByIdCallback))]
        static void social_getLeaderboardbyID_func(SNS sns, bool success)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().social_getLeaderboardbyID_cs;
                if (cs != null)
                {
                    GetInstance().social_getLeaderboardbyID_cs = null;
                    if (GetInstance().social_getLeaderboardbyID_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().social_getLeaderboardbyID_ct);
                        return;
                    }

                    SnsResult ret = SnsResult.Failed;
                    if (!success)
                    {
                        ret = SnsResult.Failed;
                    }
                    else
                    {
                        ret = SnsResult.Ok;
                    }

                    cs.TrySetResult(ret);
                }

            }
        }

        static GLSocialManager.GLSocial_SNSShowLeaderboardByIdCallback social_getLeaderboardbyID_ref = social_getLeaderboardbyID_func;
        CancellationToken social_getLeaderboardbyID_ct;
        TaskCompletionSource<SnsResult> social_getLeaderboardbyID_cs;
        public GLSocialManager.GLSocial_SNSShowLeaderboardByIdCallback SocialShowLeaderboardbyIDCallback(CancellationToken ct, TaskCompletionSource<SnsResult> cs)
        {
            if (social_login_cs != null)
            {
                return null;
            }

            social_getLeaderboardbyID_cs = cs;
            social_getLeaderboardbyID_ct = ct;
            return social_getLeaderboardbyID_ref;
        }

        [MonoTouch.MonoPInvokeCallback(typeof(GLSocialManager.GLSocial_SNSGetLeaderboardsCallback))]
        static void social_getLeaderboards_func(SNS sns, bool success, string data)
        {
            if (GetInstance() != null)
            {
                var cs = GetInstance().social_getLeaderboards_cs;
                if (cs != null)
                {
                    GetInstance().social_getLeaderboards_cs = null;
                    // Cancellation is checked before success, so a cancelled request finishes
                    // cancelled even when data arrived.
                    if (GetInstance().social_getLeaderboards_ct.IsCancellationRequested)
                    {
                        cs.TrySetCanceled(GetInstance().social_getLeaderboards_ct);
                        return;
                    }

                    // On failure the native data is dropped and the task completes with an empty
                    // string instead of faulting. On success it completes with the data exactly as
                    // received.
                    string ret = "";
                    if (success)
                    {
                        ret = data;
                    }

                    cs.TrySetResult(ret);
                }

            }
        }

        static GLSocialManager.GLSocial_SNSGetLeaderboardsCallback social_getLeaderboards_ref = social_getLeaderboards_func;
        CancellationToken social_getLeaderboards_ct;
        TaskCompletionSource<string> social_getLeaderboards_cs;

        /// <summary>
        /// Pairs with social_getLeaderboards_func, so the task's result is the raw data string
        /// rather than an SnsResult.
        /// </summary>
        public GLSocialManager.GLSocial_SNSGetLeaderboardsCallback SocialShowLeaderboardsCallback(CancellationToken ct, TaskCompletionSource<string> cs)
        {
            if (social_login_cs != null)
            {
                return null;
            }

            social_getLeaderboards_cs = cs;
            social_getLeaderboards_ct = ct;
            return social_getLeaderboards_ref;
        }
    }
}
