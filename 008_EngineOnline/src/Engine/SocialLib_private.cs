/*
 * Turns social network requests into awaitable tasks through one shared instance. Each request
 * method takes the next id from lastRequestId and waits in RequestAsync or RequestAuthCodeAsync.
 * That wait ends when a RequestCompleted event carries its id, when the caller's token cancels, or
 * when CancelAllRequests completes every pending task. User name and access token lookups instead
 * call GLSocialManager directly, and CallbackManager completes their tasks. Most operations first
 * check the atlas login state and throw InvalidOperationException when the user is not logged in.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using atlas;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;


namespace EngineOnline.Engine;


internal class SocialLib_private
{
    /// <summary>
    /// Created on the first GetInstance call and reused afterwards.
    /// </summary>
    static SocialLib_private? instance;

    // Notify SocialLib returned a result
    public event EventHandler<RequestCompletedArgs>? RequestCompleted;

    // we clean our wrapper internal pending request when other SNS is in action
    // since they don't handle it well when user access both SNS
    Dictionary<int, TaskCompletionSource<SnsResult>> pendingRequests = new ();
    /// <summary>
    /// Kept apart from pendingRequests because these requests complete with a string code rather
    /// than an SnsResult.
    /// </summary>
    Dictionary<int, TaskCompletionSource<string>> pendingAuthCodeRequests = new ();
    // No native request id is given here, so each request takes the next id of its own.
    int lastRequestId;

    /// <summary>
    /// Private, so GetInstance is the only way to obtain the object.
    /// </summary>
    SocialLib_private()
    {
    }

    public static SocialLib_private GetInstance()
    {
        if (instance == null)
        {
            instance = new SocialLib_private();
        }

        return instance;
    }

    // Create a basic request
    async Task<SnsResult> RequestAsync(int id, CancellationToken ct)
    {
        // An id of -1 returns NotSent without registering anything. Ids from ++lastRequestId start
        // at 1.
        if (id == -1)
            return SnsResult.NotSent;

        var tcs = new TaskCompletionSource<SnsResult>();
        // Add throws if the id is already pending. Ids come from an incrementing counter, so a
        // repeat id is not expected.
        this.pendingRequests.Add(id, tcs);
        // Cancellation completes the task with Cancelled instead of throwing. The registration is
        // disposed when the method returns.
        using var cancelCallback = ct.Register(() => tcs.TrySetResult(SnsResult.Cancelled));
        
        // Subscribe to SocialLib result event
        var onRequestResult = new EventHandler<RequestCompletedArgs>((sender, requestResult) =>
        {
            // Should no longer be set beyond this point
            if (!tcs.Task.IsCanceled)
            {
                // Every pending request's handler sees every completion. For example, with ids 3
                // and 4 waiting, a result carrying id 4 completes only request 4.
                if (requestResult.Result.id == id)
                {
                    tcs.TrySetResult(requestResult.Result.result);
                }
            }
        });
        this.RequestCompleted += onRequestResult;
 
        // wait for result
        try
        {
            await tcs.Task;
        }
        finally
        {
            // Removing the handler in finally keeps completed requests from staying subscribed to
            // later results.
            this.RequestCompleted -= onRequestResult;
        }
        
        // Cleanup pending request dictionary
        this.pendingRequests.Remove(id);
        
        // The task has already completed here, so Result returns without blocking.
        return tcs.Task.Result;
    }

    /// <summary>
    /// Same wait as RequestAsync, but for a string result. Cancellation and CancelAllRequests
    /// complete it with an empty string.
    /// </summary>
    async Task<string> RequestAuthCodeAsync(int id, CancellationToken ct)
    {
        if (id == -1)
            return "";

        var tcs = new TaskCompletionSource<string>();
        this.pendingAuthCodeRequests.Add(id, tcs);
        using var cancelCallback = ct.Register(() => tcs.TrySetResult(""));
        
        // Subscribe to SocialLib result event
        var onRequestResult = new EventHandler<RequestCompletedArgs>((sender, requestResult) =>
        {
            // Should no longer be set beyond this point
            if (!tcs.Task.IsCanceled)
            {
                if (requestResult.Result.id == id)
                {
                }
            }
        });
        this.RequestCompleted += onRequestResult;
 
        // wait for result
        try
        {
            await tcs.Task;
        }
        finally
        {
            this.RequestCompleted -= onRequestResult;
        }
        
        // Cleanup pending request dictionary
        this.pendingAuthCodeRequests.Remove(id);
        
        return tcs.Task.Result;
    }

    /// <summary>
    /// Static entry point that forwards to the shared instance.
    /// </summary>
    static void _LoginCallback(bool isConnected)
    {
        GetInstance().LoginCallback(isConnected);
    }

    private void LoginCallback(bool isConnected)
    {

    }

    public void StopGPGames()
    {
    }


    Task<string> Atlas_Name_Callback(SnsBridge sns, CancellationToken ct)
    {
        var tcs = new TaskCompletionSource<string>();
        // CallbackManager receives the token and the completion source, and completes the returned
        // task.
        GLSocialManager.GLSocialGetUserName(sns.ToAtlas(), CallbackManager.GetInstance().GetUserNameCallback(ct, tcs));
        return tcs.Task;
    }

    Task<string> Atlas_AccessToken_Callback(SnsBridge sns, CancellationToken ct)
    {
        var tcs = new TaskCompletionSource<string>();
        // A null callback means an earlier token request is still running. Only one may be
        // outstanding at a time.
        var callback = CallbackManager.GetInstance().GetAccessTokenCallback(tcs);

        if (callback == null)
        {
            throw new InvalidOperationException("Cannot Get Access Token since previous call didn't finish and Atlas doesn't support concurrent call");
        }

        // fetching an invalid access token can be long, adding a 2s timeout to avoid long frozen process
        var tokenCancelToken = new CancellationTokenSource(2000);
        // After 2000 ms the callback is invoked with a failure flag and an empty token, so the
        // returned task completes even if the native side never answers.
        tokenCancelToken.Token.Register(()=>
        {
            callback(sns.ToAtlas(), false, "");
        });
        
        GLSocialManager.GLSocialGetAccessToken(sns.ToAtlas(), callback);

        return tcs.Task;
    }

    public async Task<string> GetAccessToken(SnsBridge sns, CancellationToken ct)
    {
        // Requires an active atlas login for this network and throws otherwise.
        if(!GLSocialManager.GLSocialIsLoggedIn(sns.ToAtlas()))
        {
            throw new InvalidOperationException("Cannot do that without being logged in");
        }

        return await Atlas_AccessToken_Callback(sns, ct);
    }

    public async Task<string> GetName(SnsBridge sns, CancellationToken ct)
    {
        if(!GLSocialManager.GLSocialIsLoggedIn(sns.ToAtlas()))
        {
            throw new InvalidOperationException("Cannot do that without being logged in");
        }

        return await Atlas_Name_Callback(sns, ct);
    }

    public async Task<SnsResult> Login(SnsBridge sns, CancellationToken ct)
    {
        // Each call takes a fresh id, so concurrent logins wait on separate entries.
        return await RequestAsync(++lastRequestId, ct);
    }

    /// <summary>
    /// Returns true for every network.
    /// </summary>
    public bool NeedsAutoLogin(SnsBridge sns)
    {
        return true;
    }

    public async Task<SnsResult> TriggerAutoLogin(SnsBridge sns, CancellationToken ct)
    {
        return await RequestAsync(++lastRequestId, ct);
    }

    public async Task<string> GetAuthorizationCode(SnsBridge sns, CancellationToken ct)
    {
        return await RequestAuthCodeAsync(++lastRequestId, ct);
    }

    public async Task<SnsResult> Logout(SnsBridge sns, CancellationToken ct)
    {
        if(!GLSocialManager.GLSocialIsLoggedIn(sns.ToAtlas()))
        {
            throw new InvalidOperationException("Cannot do that without being logged in");
        }

        return await RequestAsync(++lastRequestId, ct);
    }

    public async Task<SnsResult> PostToWall(SnsBridge sns, string msg, string link, string title, string picture, string desc, string actionLabel, string gameName, CancellationToken ct)
    {
        if(!GLSocialManager.GLSocialIsLoggedIn(sns.ToAtlas()))
        {
            throw new InvalidOperationException("Cannot do that without being logged in");
        }

        return await RequestAsync(++lastRequestId, ct);
    }

    public async Task<Response<IEnumerable<SocialComponent.Friend>>> GetFriends(SnsBridge sns, FriendType type, CancellationToken ct)
    {
        if (!GLSocialManager.GLSocialIsLoggedIn(sns.ToAtlas()))
        {
            throw new InvalidOperationException("Cannot do that without being logged in");
        }

        var result = await RequestAsync(++lastRequestId, ct);
        // ProcessFriendData is an iterator. Its body runs only when the caller enumerates Data,
        // not when this method returns.
        return new(result, ProcessFriendData(sns, result));
    }

    public async Task<SnsResult> GotAchievement(SnsBridge sns, string id, CancellationToken ct)
    {
        if (!GLSocialManager.GLSocialIsLoggedIn(sns.ToAtlas()))
        {
            throw new InvalidOperationException("Cannot do that without being logged in");
        }

        return await RequestAsync(++lastRequestId, ct);
    }

    private IEnumerable<SocialComponent.Friend> ProcessFriendData(SnsBridge sns, SnsResult result)
    {
        // Any result other than Ok yields an empty sequence.
        if (result == SnsResult.Ok)
        {
            JToken? data = null;
            // A JSON parse failure leaves data null, which also yields no friends.
            try
            {
                data = Json.LoadObject("")["data"];
            }
            catch (Newtonsoft.Json.JsonReaderException e)
            {
            }

            if (data != null)
            {
                CredentialType credentialType = sns.ToCredentialType();
                foreach (var friend in data)
                {
                    // Entries lacking a name or an id are skipped rather than failing the whole
                    // list.
                    if (friend["name"] != null && friend["id"] != null)
                    {
                        yield return new SocialComponent.Friend(friend["name"]!.ToString(),
                            new Credential(credentialType, friend["id"]!.ToString()));
                    }
                }
            }
        }
    }

    public void CancelAllRequests()
    {
        // Completes waiting tasks as Cancelled and auth code requests with an empty code. The
        // tables are copied and cleared first, as a resumed request removes its own entry.
        var requests = new List<TaskCompletionSource<SnsResult>>(this.pendingRequests.Values);
        var authCodeRequests = new List<TaskCompletionSource<string>>(this.pendingAuthCodeRequests.Values);
        this.pendingRequests.Clear();
        this.pendingAuthCodeRequests.Clear();
        // TrySetResult leaves an already completed task unchanged, so requests that finished in
        // the meantime are not altered.
        foreach (var pendingRequest in requests)
        {
            pendingRequest.TrySetResult(SnsResult.Cancelled);
        }
        foreach (var pendingRequest in authCodeRequests)
        {
            pendingRequest.TrySetResult("");
        }
    }

    void OnRequestCompleted(RequestCompletedArgs result)
    {
        // Every waiting request's handler receives this and checks the id itself.
        this.RequestCompleted?.Invoke(this, result);
    }

    public void Update()
    {
    }

    /// <summary>
    /// Pairs a request result with optional data. With the one-argument constructor, Data stays at
    /// its default.
    /// </summary>
    public class Response <T>
    {
        public SnsResult Result { get; }
        public T? Data { get; }

        public Response(SnsResult result = SnsResult.NotSent)
        {
            this.Result = result;
        }

        public Response(SnsResult result, T? data)
        {
            this.Result = result;
            this.Data = data;
        }
    }

    /// <summary>
    /// Carries a native request result together with whether the request was automatic.
    /// </summary>
    public struct RequestCompletedArgs
    {
        public Sociallib_RequestResult Result { get; }

        public bool IsAutoRequest { get; }

        public RequestCompletedArgs(Sociallib_RequestResult result, bool isAutoRequest)
        {
            this.Result = result;
            this.IsAutoRequest = isAutoRequest;
        }
    }
}
