/*
 * Wraps native social-network functions from the NativeAtlas library (login, user info,
 * achievements, leaderboards and a wall post) in static C# methods that take an SNS value and a
 * callback. Each callback-taking wrapper first stores the caller's delegate in a matching private
 * static field, then passes the same delegate to the native import, which reports its result later
 * through that delegate. The stored reference is what keeps the delegate reachable by the garbage
 * collector after the call returns, while native code may still hold a function pointer to it. The
 * two methods with no callback, the open-URL handler and the logged-in check, return the native
 * bool directly.
 */
using System.Runtime.InteropServices;

//contains limited functionality for social integration

namespace atlas
{
    /// <summary>
    /// All members are static, so every caller shares one set of stored callbacks and there is no
    /// instance state to create or dispose.
    /// </summary>
    public class GLSocialManager
    {
        /// <summary>
        /// Members take the default values 0, 1, 2 and 3 in the order written, so their values
        /// depend on that order.
        /// </summary>
        public enum FBLikeButtonAuxPosition
        {
            FB_LIKE_BUTTON_AUX_POSITION_INLINE,
            FB_LIKE_BUTTON_AUX_POSITION_TOP, //We show the thumbs up count or people icons above the Like button
            FB_LIKE_BUTTON_AUX_POSITION_BOTTOM, //We show the thumbs up count or people icons below the Like button
            /// <summary>
            /// Its value, 3, equals the number of members before it, so adding a position anywhere
            /// but before this member breaks that count.
            /// </summary>
            FB_LIKE_BUTTON_AUX_POSITION_COUNT
        };

        /// <summary>
        /// Values run from 0 to 3 in the order written, as with the position enum above.
        /// </summary>
        public enum FBLikeButtonStyle
        {
            FB_LIKE_BUTTON_STYLE_STANDARD,
            FB_LIKE_BUTTON_STYLE_BOXCOUNT, //Provides a Like button with a count to the side. Ideal if you don't want to provide a Share button.
            FB_LIKE_BUTTON_STYLE_BUTTON, //Provides a Like option with a count projected, you need to tap it to see the share count. 
            /// <summary>
            /// Its value, 3, equals the number of styles before it.
            /// </summary>
            FB_LIKE_BUTTON_STYLE_COUNT
        };


        //generic SNS delegate
        public delegate void GLSocial_SNSLoginChangedCallback(SNS sns, bool p1, string p2);

        public delegate void GLSocial_SNSAutoLoginCallback(SNS sns, bool p1, string p2);

        // achievements delegates
        public delegate void GLSocial_SNSPostAchievementCallback(SNS sns, bool success);

        public delegate void GLSocial_SNSShowAllAchievementsCallback(SNS sns, bool success);

        public delegate void GLSocial_SNSChangeAchievementCallback(SNS sns, bool success);

        public delegate void GLSocial_SNSResetAchievementsCallback(SNS sns, bool success);

        // leaderboards delegates
        public delegate void GLSocial_SNSShowLeaderboardByIdCallback(SNS sns, bool success);

        public delegate void GLSocial_SNSPostLeaderboardScoreCallback(SNS sns, bool success);

        /// <summary>
        /// The data string is handed to the callback exactly as native code returns it, with no
        /// parsing here.
        /// </summary>
        public delegate void GLSocial_SNSGetLeaderboardsCallback(SNS sns, bool success, string data);

        //other
        public delegate void GLSocial_SNSGetAuthenticationStatusCallback(SNS sns, bool success, int status, string data);

        public delegate void GLSocial_SNSGetAccessTokenCallback(SNS sns, bool success, string accessToken);

        public delegate void GLSocial_SNSGetUserIdCallback(SNS sns, bool success, string userName, string errorMsg);

        public delegate void GLSocial_SNSGetUserNameCallback(SNS sns, bool success, string userName, string errorMsg);

        public delegate void GLSocial_SNSGetUserAvatarCallback(SNS sns, bool success, string avatarUrl, string errorMsg);

        public delegate void GLSocial_FBPostToWallCallback(SNS sns, bool success, string errorMsg);

        
        /// <summary>
        /// Every import here uses the Cdecl convention, so the native exports must be built with
        /// it, or the stack is misaligned on platforms where conventions differ.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialLogin(SNS sns, GLSocial_SNSLoginChangedCallback cb);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialLogout(SNS sns, GLSocial_SNSLoginChangedCallback cb);

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialGetAccessToken(SNS sns, GLSocial_SNSGetAccessTokenCallback cb);
       
        /// <summary>
        /// Marshals the return as a single byte, because default bool marshaling reads a four-byte
        /// value and could misread a one-byte native bool.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool ATLAS_GLSocialFBHandleOpenUrl(string url, string sourceApp);

        // User info retrieval
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialGetUserId(
            SNS sns,
            GLSocial_SNSGetUserIdCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialGetUserName(
            SNS sns,
            GLSocial_SNSGetUserNameCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialGetUserAvatar(
            SNS sns,
            GLSocial_SNSGetUserAvatarCallback cb
        );

        //called always when starting the app, to be notified from the native code of the login success (or general event for this, not just login)
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_RegisterAutoLoginCompletedCallback(
            GLSocial_SNSLoginChangedCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialPostAchievement(
            SNS sns,
            string achievementId,
            GLSocial_SNSPostAchievementCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialShowAllAchievements(
            SNS sns,
            GLSocial_SNSShowAllAchievementsCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialChangeAchievement(
            SNS sns,
            string achievementId,
            int score,
            GLSocial_SNSChangeAchievementCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialResetAchievements(
            SNS sns,
            GLSocial_SNSResetAchievementsCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialShowLeaderboardById(
            SNS sns,
            string leaderboardId,
            GLSocial_SNSShowLeaderboardByIdCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialPostLeaderboardScore(
            SNS sns,
            string leaderboardId,
            int score,
            GLSocial_SNSPostLeaderboardScoreCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialGetLeaderboards(
            SNS sns,
            GLSocial_SNSGetLeaderboardsCallback cb
        );

        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_GLSocialGetAuthenticationStatus(
            SNS sns,
            GLSocial_SNSGetAuthenticationStatusCallback cb
        );

        /// <summary>
        /// The one-byte return marshaling matches the open-URL import above.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool ATLAS_GLSocialIsLoggedIn(SNS sns);

        /// <summary>
        /// The seven strings are positional, so their order must match the native parameter order
        /// exactly; swapping two compiles but sends wrong fields.
        /// </summary>
        [DllImport("NativeAtlas", CallingConvention = CallingConvention.Cdecl)]
        private static extern ResponseValue ATLAS_FbPostToWall(
            string msg,
            string link,
            string title,
            string picture,
            string description,
            string actionLabel,
            string gameName,
            GLSocial_FBPostToWallCallback cb
        );

        //delegates from delegates, the recommended way to do interop!
        private static GLSocial_SNSLoginChangedCallback s_GLSocialLoginDelegate;
        /// <summary>
        /// Each field, like the login field above, holds only the most recent delegate passed to
        /// its wrapper, so a new call replaces the reference to the earlier one. Login and logout
        /// keep separate fields even though they share a delegate type, so a logout call does not
        /// drop the reference to a pending login callback.
        /// </summary>
        private static GLSocial_SNSLoginChangedCallback s_GLSocialLogoutDelegate;
        private static GLSocial_SNSGetAccessTokenCallback s_GLSocialGetAccessTokenDelegate;
        private static GLSocial_SNSGetUserIdCallback s_GLSocialGetUserIdDelegate;
        private static GLSocial_SNSGetUserNameCallback s_GLSocialGetUserNameDelegate;
        private static GLSocial_SNSGetUserAvatarCallback s_GLSocialGetUserAvatarDelegate;
        private static GLSocial_SNSLoginChangedCallback s_RegisterAutoLoginCompletedCallbackDelegate;
        private static GLSocial_SNSPostAchievementCallback s_GLSocialPostAchievementDelegate;
        private static GLSocial_SNSShowAllAchievementsCallback s_GLSocialShowAllAchievementsDelegate;
        private static GLSocial_SNSChangeAchievementCallback s_GLSocialChangeAchievementDelegate;
        private static GLSocial_SNSResetAchievementsCallback s_GLSocialResetAchievementsDelegate;
        private static GLSocial_SNSShowLeaderboardByIdCallback s_GLSocialShowLeaderboardByIdDelegate;
        private static GLSocial_SNSPostLeaderboardScoreCallback s_GLSocialPostLeaderboardScoreDelegate;
        private static GLSocial_SNSGetLeaderboardsCallback s_GLSocialGetLeaderboardsDelegate;
        private static GLSocial_SNSGetAuthenticationStatusCallback s_GLSocialGetAuthenticationStatusDelegate;
        private static GLSocial_FBPostToWallCallback s_FbPostToWallDelegate;

        /// <summary>
        /// Stores the delegate before the native call, so the reference already exists while native
        /// code holds the pointer and may call it after this method returns.
        /// </summary>
        public static ResponseValue GLSocialLogin(SNS sns, GLSocial_SNSLoginChangedCallback cb)
        {
            s_GLSocialLoginDelegate = cb;
            return ATLAS_GLSocialLogin(sns, cb);
        }

        /// <summary>
        /// Same pattern as login, but stored in its own field.
        /// </summary>
        public static ResponseValue GLSocialLogout(SNS sns, GLSocial_SNSLoginChangedCallback cb)
        {
            s_GLSocialLogoutDelegate = cb;
            return ATLAS_GLSocialLogout(sns, cb);
        }

        /// <summary>
        /// The token arrives only through the callback; the returned value is the native response
        /// to the request itself.
        /// </summary>
        public static ResponseValue GLSocialGetAccessToken(SNS sns, GLSocial_SNSGetAccessTokenCallback cb)
        {
            s_GLSocialGetAccessTokenDelegate = cb;
            return ATLAS_GLSocialGetAccessToken(sns, cb);
        }

        /// <summary>
        /// Takes no callback, so nothing is stored; the native bool is returned as is.
        /// </summary>
        public static bool GLSocialFBHandleOpenUrl(string url, string sourceApp)
        {
            return ATLAS_GLSocialFBHandleOpenUrl(url, sourceApp);
        }

        /// <summary>
        /// The name of the callback's first string parameter does not change its role here; it
        /// carries the id reported by native code.
        /// </summary>
        public static ResponseValue GLSocialGetUserId(SNS sns, GLSocial_SNSGetUserIdCallback cb)
        {
            s_GLSocialGetUserIdDelegate = cb;
            return ATLAS_GLSocialGetUserId(sns, cb);
        }

        public static ResponseValue GLSocialGetUserName(SNS sns, GLSocial_SNSGetUserNameCallback cb)
        {
            s_GLSocialGetUserNameDelegate = cb;
            return ATLAS_GLSocialGetUserName(sns, cb);
        }

        /// <summary>
        /// The avatar arrives as a URL string in the callback, not as image data.
        /// </summary>
        public static ResponseValue GLSocialGetUserAvatar(SNS sns, GLSocial_SNSGetUserAvatarCallback cb)
        {
            s_GLSocialGetUserAvatarDelegate = cb;
            return ATLAS_GLSocialGetUserAvatar(sns, cb);
        }

        /// <summary>
        /// Its field keeps the delegate reachable until another registration replaces it; calling
        /// this again replaces the stored reference.
        /// </summary>
        public static ResponseValue RegisterAutoLoginCompletedCallback(GLSocial_SNSLoginChangedCallback cb)
        {
            s_RegisterAutoLoginCompletedCallbackDelegate = cb;
            return ATLAS_RegisterAutoLoginCompletedCallback(cb);
        }

        /// <summary>
        /// The achievement id is forwarded unchanged, with no check for null or empty here.
        /// </summary>
        public static ResponseValue GLSocialPostAchievement(
            SNS sns,
            string achievementId,
            GLSocial_SNSPostAchievementCallback cb
        )
        {
            s_GLSocialPostAchievementDelegate = cb;
            return ATLAS_GLSocialPostAchievement(sns, achievementId, cb);
        }

        /// <summary>
        /// Only a success flag comes back through the callback; there is no data payload.
        /// </summary>
        public static ResponseValue GLSocialShowAllAchievements(SNS sns, GLSocial_SNSShowAllAchievementsCallback cb)
        {
            s_GLSocialShowAllAchievementsDelegate = cb;
            return ATLAS_GLSocialShowAllAchievements(sns, cb);
        }

        /// <summary>
        /// The score is forwarded as a plain int with no range check in this wrapper.
        /// </summary>
        public static ResponseValue GLSocialChangeAchievement(
            SNS sns,
            string achievementId,
            int score,
            GLSocial_SNSChangeAchievementCallback cb
        )
        {
            s_GLSocialChangeAchievementDelegate = cb;
            return ATLAS_GLSocialChangeAchievement(sns, achievementId, score, cb);
        }

        /// <summary>
        /// Same store-then-call order as the other achievement wrappers.
        /// </summary>
        public static ResponseValue GLSocialResetAchievements(SNS sns, GLSocial_SNSResetAchievementsCallback cb)
        {
            s_GLSocialResetAchievementsDelegate = cb;
            return ATLAS_GLSocialResetAchievements(sns, cb);
        }

        /// <summary>
        /// The leaderboard id is forwarded unchanged, as with achievement ids.
        /// </summary>
        public static ResponseValue GLSocialShowLeaderboardById(
            SNS sns,
            string leaderboardId,
            GLSocial_SNSShowLeaderboardByIdCallback cb
        )
        {
            s_GLSocialShowLeaderboardByIdDelegate = cb;

            return ATLAS_GLSocialShowLeaderboardById(sns, leaderboardId, cb);
        }

        /// <summary>
        /// Id and score go straight to native code in this order; no validation happens on the
        /// managed side.
        /// </summary>
        public static ResponseValue GLSocialPostLeaderboardScore(
            SNS sns,
            string leaderboardId,
            int score,
            GLSocial_SNSPostLeaderboardScoreCallback cb
        )
        {
            s_GLSocialPostLeaderboardScoreDelegate = cb;
            return ATLAS_GLSocialPostLeaderboardScore(sns, leaderboardId, score, cb);
        }

        /// <summary>
        /// Leaderboard data comes back as one string in the callback's third argument.
        /// </summary>
        public static ResponseValue GLSocialGetLeaderboards(SNS sns, GLSocial_SNSGetLeaderboardsCallback cb)
        {
            s_GLSocialGetLeaderboardsDelegate = cb;
            return ATLAS_GLSocialGetLeaderboards(sns, cb);
        }

        /// <summary>
        /// The callback gives both an int status and a data string alongside the success flag.
        /// </summary>
        public static ResponseValue GLSocialGetAuthenticationStatus(SNS sns, GLSocial_SNSGetAuthenticationStatusCallback cb)
        {
            s_GLSocialGetAuthenticationStatusDelegate = cb;
            return ATLAS_GLSocialGetAuthenticationStatus(sns, cb);
        }

        /// <summary>
        /// Synchronous query with no callback, so nothing is stored and the answer is known when
        /// this returns.
        /// </summary>
        public static bool GLSocialIsLoggedIn(SNS sns)
        {
            return ATLAS_GLSocialIsLoggedIn(sns);
        }

        /// <summary>
        /// All seven strings are passed through unchanged and in declaration order, so any null or
        /// empty value reaches native code as given.
        /// </summary>
        public static ResponseValue FbPostToWall(
            string msg,
            string link,
            string title,
            string picture,
            string description,
            string actionLabel,
            string gameName,
            GLSocial_FBPostToWallCallback cb
        )
        {
            // Stored in its own field, so a wall post does not replace any SNS callback reference.
            s_FbPostToWallDelegate = cb;
            return
                ATLAS_FbPostToWall(msg, link, title, picture, description, actionLabel, gameName, cb);
        }
    }
}
