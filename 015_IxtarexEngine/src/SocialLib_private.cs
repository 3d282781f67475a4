using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Ixtarex.Templates;
using Newtonsoft.Json.Linq;
using MonoTouch;

using size_t = System.IntPtr;

namespace Ixtarex.Engine
{
	internal partial class SocialLib_private : IDisposable, INativeReference
	{
		private static SocialLib_private instance = null;

		public class Response<T>
		{
			public SnsResult Result { get; }
			public T Data { get; }

			public Response(SnsResult result = SnsResult.NotSent)
			{
				Result = result;
			}

			public Response(SnsResult result, T data)
			{
				Result = result;
				Data = data;
			}
		}
		public struct RequestCompletedArgs {
			public RequestResult Result { get; }
			public bool IsAutoRequest { get; }

			public RequestCompletedArgs(RequestResult result, bool isAutoRequest) {
				Result = result;
				IsAutoRequest = isAutoRequest;
			}
		}

		Dictionary<int, TaskCompletionSource<SnsResult>> pendingRequests = new Dictionary<int, TaskCompletionSource<SnsResult>>();
		Dictionary<int, TaskCompletionSource<string>> pendingAuthCodeRequests = new Dictionary<int, TaskCompletionSource<string>>();
		/// <summary>
		/// Turns a native request id into a task that finishes when Update reports a completion
		/// with that id or when ct is cancelled. An id of -1 means the native side did not send the
		/// request and gives NotSent at once. Adding an id that is already pending throws, because
		/// Dictionary.Add rejects duplicate keys.
		/// </summary>
		async Task<SnsResult> RequestAsync(int id, CancellationToken ct)
		{
			// Request not sent
			if (id == -1)
				return SnsResult.NotSent;

			var task = new TaskCompletionSource<SnsResult>();

			pendingRequests.Add(id, task);
			using (var cancelCallback = ct.Register(() => {
				// Cancellation resolves the task with Cancelled, not as a cancelled task, so
				// awaiting it never throws OperationCanceledException.
				task.TrySetResult(SnsResult.Cancelled);
			}))
			{
				// Hook to event
				EventHandler<RequestCompletedArgs> requestCompleted = (sender, requestResult) =>
				{
					if (!task.Task.IsCanceled && requestResult.Result.id == id)
						task.TrySetResult(requestResult.Result.result);
				};
				RequestCompleted += requestCompleted;
				try
				{
					await task.Task;
				}
				finally
				{
					RequestCompleted -= requestCompleted;
				}
			}

			// The entry is removed only after the await finishes, so Update still sees this id as
			// pending when it raises RequestCompleted and reports the completion as not automatic.
			pendingRequests.Remove(id);
			return task.Task.Result;
		}

		/// <summary>
		/// Same pattern as RequestAsync, but the task resolves to the request data string. Both -1
		/// and cancellation give an empty string, so callers cannot tell them apart from an empty
		/// code.
		/// </summary>
		async Task<string> RequestAuthCodeAsync(int id, CancellationToken ct)
		{
			// Request not sent
			if (id == -1)
				return "";

			var task = new TaskCompletionSource<string>();

			pendingAuthCodeRequests.Add(id, task);
			using (var cancelCallback = ct.Register(() => {
				task.TrySetResult("");
			}))
			{
				// Hook to event
				EventHandler<RequestCompletedArgs> requestCompleted = (sender, requestResult) =>
				{
					if (!task.Task.IsCanceled && requestResult.Result.id == id)
						task.TrySetResult(GetRequestData_private());
				};
				RequestCompleted += requestCompleted;
				try
				{
					await task.Task;
				}
				finally
				{
					RequestCompleted -= requestCompleted;
				}
			}

			pendingAuthCodeRequests.Remove(id);
			return task.Task.Result;
		}

		[MonoPInvokeCallback(typeof(OnSignInStateChangedCallback))]
		static void _LoginCallback(bool isConnected) {
			GetInstance().LoginCallback(isConnected);
		}

		void LoginCallback(bool isConnected) {

		}

		public void StopGPGames() {
			StopGPGames_private();
		}

		SocialLib_private() {
			ConstructNative(0, _LoginCallbackDelegate);
		}

		~SocialLib_private() {
			Console.WriteLine("WARNING: Object of type SocialLib_private was not disposed");
		}

		// Required since automatic code generation cannot handle delegates
		static OnSignInStateChangedCallback _LoginCallbackDelegate = new OnSignInStateChangedCallback(_LoginCallback);

		/// <summary>
		/// Lazily creates the single instance with no locking, so the first call should come from
		/// one thread. The native login callback also goes through here.
		/// </summary>
		public static SocialLib_private GetInstance() {
			if (instance == null)
				instance = new SocialLib_private();
			return instance;
		}

		public async Task<Response<string>> GetUid(Sns sns, CancellationToken ct) {
			if (!IsLoggedIn(sns))
				throw new InvalidOperationException("Cannot do that without being logged in");

			var result = await RequestAsync(GetUid_private(sns), ct);
			// A success that arrives after cancellation is still reported as NotSent, and no data
			// is read.
			if (result == SnsResult.Success && !ct.IsCancellationRequested)
				return new Response<string>(result, GetRequestData_private());
			return new Response<string>(SnsResult.NotSent);
		}

		public async Task<Response<string>> GetName(Sns sns, CancellationToken ct) {
			if (!IsLoggedIn(sns))
				throw new InvalidOperationException("Cannot do that without being logged in");

			var request = GetUserName_private(sns);
			// GetRequestData_private is read even when the result is not Success, so Data may hold
			// text left over from an earlier request.
			if (request != -1)
				return new Response<string>(await RequestAsync(request, ct), GetRequestData_private());
			return new Response<string>(SnsResult.NotSent);
		}

		public async Task<SnsResult> Init(Sns sns, bool triggerAutoLogin, CancellationToken ct) {
			var request = Init_private(sns, triggerAutoLogin);
			if (request != -1)
				return await RequestAsync(request, ct);
			return SnsResult.NotSent;
		}

		public async Task<SnsResult> Login(Sns sns, CancellationToken ct) {
			if (!IsInitialized(sns))
				throw new InvalidOperationException("SNS not initialized");
			// Login_private returns -1 while another login is in progress, and this then resolves
			// to NotSent without waiting.
			return await RequestAsync(Login_private(sns), ct);
		}

		public bool NeedsAutoLogin(Sns sns) {
			return NeedsAutoLogin_private(sns);
		}

		public async Task<SnsResult> TriggerAutoLogin(Sns sns, CancellationToken ct) {
			if (!IsInitialized(sns))
				throw new InvalidOperationException("SNS not initialized");
			return await RequestAsync(TriggerAutoLogin_private(sns), ct);
		}

		public async Task<string> GetAuthorizationCode(Sns sns, CancellationToken ct) {
			if (!IsInitialized(sns))
				throw new InvalidOperationException("SNS not initialized");

			// An empty string means the request was not sent, was cancelled, or returned no data.
			return await RequestAuthCodeAsync(GetAuthorizationCode_private(sns), ct);
		}

		public async Task<SnsResult> Logout(Sns sns, CancellationToken ct) {
			if (!IsLoggedIn(sns))
				throw new InvalidOperationException("Cannot do that without being logged in");
			return await RequestAsync(Logout_private(sns), ct);
		}

		public async Task<SnsResult> PostToWall(Sns sns, string msg, string link, string title, string picture, string desc, string actionLabel, string gameName, CancellationToken ct) {
			if (!IsLoggedIn(sns))
				throw new InvalidOperationException("Cannot do that without being logged in");

			return await RequestAsync(PostToWall_private(sns, msg, link, title, picture, desc, actionLabel, gameName), ct);
		}

		public async Task<Response<IEnumerable<SocialComponent.Friend>>> GetFriends(Sns sns, FriendType type, CancellationToken ct) {
			if (!IsLoggedIn(sns))
				throw new InvalidOperationException("Cannot do that without being logged in");

			var result = await RequestAsync(GetFriends_private(sns, type), ct);

			// ProcessFriendData is a lazy iterator: the JSON is read from native memory only when
			// the caller enumerates, so enumerating after a later request has completed parses
			// that request's data.
			return new Response<IEnumerable<SocialComponent.Friend>>(result, ProcessFriendData(sns, result));
		}

		public async Task<SnsResult> GotAchievement(Sns sns, string id, CancellationToken ct) {
			if (!IsLoggedIn(sns))
				throw new InvalidOperationException("Cannot do that without being logged in");

			return await RequestAsync(GotAchievement_private(sns, id), ct);
		}

		IEnumerable<SocialComponent.Friend> ProcessFriendData(Sns sns, SnsResult result)
		{
			if (result == SnsResult.Success)
			{
				JToken friendsJSON = null;
				try
				{
				// Malformed JSON is dropped and yields an empty sequence. A missing "data" key
				// leaves friendsJSON null and is also empty.
				friendsJSON = Json.LoadObject(GetRequestData_private())["data"];
				}
				catch (Newtonsoft.Json.JsonReaderException)
				{ }

				if (friendsJSON != null)
				{
					CredentialType credType = sns.ToCredentialType();
					foreach (var friend in friendsJSON)
					{
						// Entries lacking a name or an id are skipped, not reported as errors.
						if (friend["name"] != null && friend["id"] != null)
						{
							yield return new SocialComponent.Friend(friend["name"].ToString(), new Credential(credType, friend["id"].ToString()));
						}
					}
				}
			}
		}

		public void CancelAllRequests() {
			CancelAllRequests_private();
			// Plain requests resolve with Cancelled and auth code requests resolve with an empty
			// string.
			var requests = new List<TaskCompletionSource<SnsResult>>(pendingRequests.Values);
			var authCodeRequests = new List<TaskCompletionSource<string>>(pendingAuthCodeRequests.Values);
			pendingRequests.Clear();
			pendingAuthCodeRequests.Clear();
			foreach (var pending in requests)
				pending.TrySetResult(SnsResult.Cancelled);
			foreach (var pending in authCodeRequests)
				pending.TrySetResult("");
		}

		public event EventHandler<RequestCompletedArgs> RequestCompleted;
		void OnRequestCompleted(RequestCompletedArgs result) {
			RequestCompleted?.Invoke(this, result);
		}

		/// <summary>
		/// Polled once per frame. Each call reports at most one completed request, so several
		/// completions are delivered one frame after another.
		/// </summary>
		public void Update() {
			var result = Update_private();

			// request not completed
			if (result.id == -1)
				return;

			// Trigger callback
			var args = new RequestCompletedArgs(result, !pendingRequests.ContainsKey(result.id) && !pendingAuthCodeRequests.ContainsKey(result.id));
			OnRequestCompleted(args);
		}
	}

	internal partial class SocialLib_private : IDisposable, INativeReference
	{
		public delegate void OnSignInStateChangedCallback([MarshalAs(UnmanagedType.U1)] bool isConnected);

		// this structure is returned when the state of a request changes
		[StructLayout (LayoutKind.Sequential)]
		public struct RequestResult
		{
			/// <summary>
			/// Matches the ids returned by the request methods. -1 means no completion this poll.
			/// </summary>
			public int id;
			// distinguish between manual request and request triggered by login and logout
			[MarshalAs(UnmanagedType.U1)]
			public bool isDialogRequest;
			// timeout or success
			public SnsResult result;
			// used to distinguish between several request types (eg. login vs logout)
			public SocialRequest request;
			// Sns type (eg. GooglePlus) identify the server
			public Sns sns;
		}

		[DllImport("nativeengine", EntryPoint="SocialLib_private_Construct", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SocialLib_private_Construct(int instance, OnSignInStateChangedCallback signinCallback);

		[DllImport("nativeengine", EntryPoint="SocialLib_private_Destruct", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SocialLib_private_Destruct(IntPtr self);

		protected virtual void ConstructNative(int instance, OnSignInStateChangedCallback signinCallback)
		{
			InitSelf(SocialLib_private_Construct(instance, signinCallback));
		}

		// pending request will now complete asynchronously and trigger the RequestCompleted event

		[DllImport("nativeengine", EntryPoint="SocialLib_private_Update_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SocialLib_private_Update_private(IntPtr self, IntPtr ret);
		/// <summary>
		/// Native writes the result straight into the stack struct through the pointer.
		/// RequestResult uses sequential layout, so its field order must match the native struct.
		/// </summary>
		protected RequestResult Update_private()
		{
			RequestResult result = new RequestResult();
			unsafe
			{
				IntPtr resultPtr = new IntPtr(&result);
				SocialLib_private_Update_private(((INativeReference)this).Self, resultPtr);
			}
			return result;
		}

		// this is called when RequestCompleted event is resolved to retreive data if any was returned
		[DllImport("nativeengine", EntryPoint="SocialLib_private_GetRequestData_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SocialLib_private_GetRequestData_private(IntPtr self);
		protected string GetRequestData_private()
		{
			// The returned string is copied from native memory owned by the native object, and the
			// buffer holds only the most recent request's data.
			return Marshal.PtrToStringAnsi(SocialLib_private_GetRequestData_private(((INativeReference)this).Self));
		}

		// Init must always be done first, it loads saved tokens and prepare the native database that keeps info about logged in state
		// There are two behaviors:
		// - pass triggerAutoLogin = false, this will update logged in state and data from saved credentials but any blocking operation (for instance network) will be aborted - eg. ios
		// - pass triggerAutoLogin = true and update will return a WaitingForAutoLogin result id for the sns, meaning some action must still be completed (eg. completion handler for ios) to complete the init
		[DllImport("nativeengine", EntryPoint="SocialLib_private_Init_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_Init_private(IntPtr self, Sns sns, [MarshalAsAttribute(UnmanagedType.U1)] bool triggerAutoLogin);
		protected int Init_private(Sns sns, bool triggerAutoLogin)
		{
			return SocialLib_private_Init_private(((INativeReference)this).Self, sns, triggerAutoLogin);
		}

		// made special call passing auto login data back to the sns after an auto login trigger
		[DllImport("nativeengine", EntryPoint="SocialLib_private_TriggerAutoLogin_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_TriggerAutoLogin_private(IntPtr self, Sns sns);
		protected int TriggerAutoLogin_private(Sns sns)
		{
			return SocialLib_private_TriggerAutoLogin_private(((INativeReference)this).Self, sns);
		}

		// call before doing a login or triggering auto login. will return true on certain occasion depending on the client implementation making auto login required
		[DllImport("nativeengine", EntryPoint="SocialLib_private_NeedsAutoLogin_private", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool SocialLib_private_NeedsAutoLogin_private(IntPtr self, Sns sns);
		protected bool NeedsAutoLogin_private(Sns sns)
		{
			return SocialLib_private_NeedsAutoLogin_private(((INativeReference)this).Self, sns);
		}

		// will trigger a login and return a request id or -1 if the request was not sent - typically because there's already an ongoing login attempt. Will fail if this is called before init, check auto login conditions first by calling NeedsAutoLogin or the login sequence will start automatically. Only one login can be done at a time. Check the login state before calling this.
		[DllImport("nativeengine", EntryPoint="SocialLib_private_Login_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_Login_private(IntPtr self, Sns sns);
		protected int Login_private(Sns sns)
		{
			return SocialLib_private_Login_private(((INativeReference)this).Self, sns);
		}

		// will start the logout process. This is a local logout only that will clear all credentials but not logout from the actual web server (meaning the user can still come back without filling his credentials)
		[DllImport("nativeengine", EntryPoint="SocialLib_private_Logout_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_Logout_private(IntPtr self, Sns sns);
		protected int Logout_private(Sns sns)
		{
			return SocialLib_private_Logout_private(((INativeReference)this).Self, sns);
		}

		// Will request an authentication code from the sns server. Used to connect with external server in a trusted way
		[DllImport("nativeengine", EntryPoint="SocialLib_private_GetAuthorizationCode_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_GetAuthorizationCode_private(IntPtr self, Sns sns);
		protected int GetAuthorizationCode_private(Sns sns)
		{
			return SocialLib_private_GetAuthorizationCode_private(((INativeReference)this).Self, sns);
		}

		// get the user id (string)
		[DllImport("nativeengine", EntryPoint="SocialLib_private_GetUid_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_GetUid_private(IntPtr self, Sns sns);
		protected int GetUid_private(Sns sns)
		{
			return SocialLib_private_GetUid_private(((INativeReference)this).Self, sns);
		}

		// get the user's name (in some exceptional case might return an email instead of a real name)
		[DllImport("nativeengine", EntryPoint="SocialLib_private_GetUserName_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_GetUserName_private(IntPtr self, Sns sns);
		protected int GetUserName_private(Sns sns)
		{
			return SocialLib_private_GetUserName_private(((INativeReference)this).Self, sns);
		}

		// request a list of friends using this sns (result is returned as a jsonString through GetRequestData_private())
		[DllImport("nativeengine", EntryPoint="SocialLib_private_GetFriends_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_GetFriends_private(IntPtr self, Sns sns, FriendType friendType);
		protected int GetFriends_private(Sns sns, FriendType friendType)
		{
			return SocialLib_private_GetFriends_private(((INativeReference)this).Self, sns, friendType);
		}

		// mark achievement (string id) as reached
		[DllImport("nativeengine", EntryPoint="SocialLib_private_GotAchievement_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_GotAchievement_private(IntPtr self, Sns sns, string id);
		protected int GotAchievement_private(Sns sns, string id)
		{
			return SocialLib_private_GotAchievement_private(((INativeReference)this).Self, sns, id);
		}

		// share some content on user's wall (note: currently limited to fb)
		[DllImport("nativeengine", EntryPoint="SocialLib_private_PostToWall_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern int SocialLib_private_PostToWall_private(IntPtr self, Sns sns, string msg, string link, string title, string picture, string desc, string actionLabel, string gameName);
		protected int PostToWall_private(Sns sns, string msg, string link, string title, string picture, string desc, string actionLabel, string gameName)
		{
			return SocialLib_private_PostToWall_private(((INativeReference)this).Self, sns, msg, link, title, picture, desc, actionLabel, gameName);
		}

		// used to cancel all pending requests
		[DllImport("nativeengine", EntryPoint="SocialLib_private_CancelAllRequests_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SocialLib_private_CancelAllRequests_private(IntPtr self);
		protected void CancelAllRequests_private()
		{
			SocialLib_private_CancelAllRequests_private(((INativeReference)this).Self);
		}

		// check if the user is logged in
		[DllImport("nativeengine", EntryPoint="SocialLib_private_IsLoggedIn", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool SocialLib_private_IsLoggedIn(IntPtr self, Sns sns);
		public bool IsLoggedIn(Sns sns)
		{
			return SocialLib_private_IsLoggedIn(((INativeReference)this).Self, sns);
		}

		// check if the initialization process is complete for the sns
		[DllImport("nativeengine", EntryPoint="SocialLib_private_IsInitialized", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool SocialLib_private_IsInitialized(IntPtr self, Sns sns);
		public bool IsInitialized(Sns sns)
		{
			return SocialLib_private_IsInitialized(((INativeReference)this).Self, sns);
		}

		[DllImport("nativeengine", EntryPoint="SocialLib_private_GetAccessToken", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SocialLib_private_GetAccessToken(IntPtr self, Sns sns);
		public string GetAccessToken(Sns sns)
		{
			return Marshal.PtrToStringAnsi(SocialLib_private_GetAccessToken(((INativeReference)this).Self, sns));
		}

		[DllImport("nativeengine", EntryPoint="SocialLib_private_StopGPGames_private", CallingConvention = CallingConvention.Cdecl)]
		private static extern void SocialLib_private_StopGPGames_private(IntPtr self);
		protected void StopGPGames_private()
		{
			SocialLib_private_StopGPGames_private(((INativeReference)this).Self);
		}

		[TemplateIgnore(true)]
		IntPtr INativeReference.Self
		{
			get
			{
				// A zero handle means the object was disposed or never constructed, so every
				// native call through Self throws instead of passing a null pointer.
				if (self == IntPtr.Zero)
				{
					throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
				}
				return self;
			}
		}

		[TemplateIgnore(true)]
		protected IntPtr self;
		private bool disposed = default(bool);
		protected event Action Disposing;
		private bool autoDestroy = true;

		/// <summary>
		/// With autoDestroy false, the native object is owned elsewhere: the finalizer is
		/// suppressed and CloseHandle never destroys it.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}

		private void CloseHandle()
		{
			// The handle is zeroed after Destruct, so a second Dispose or a later finalizer does
			// not destroy it twice.
			if (self != IntPtr.Zero && autoDestroy)
			{
				SocialLib_private_Destruct(self);
				self = IntPtr.Zero;
			}
		}

		void IDisposable.Dispose()
		{
			Dispose2(true);
			// The finalizer only logs a warning, so suppressing it after an explicit dispose
			// avoids a false warning.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destroys the native object.
		/// Once this function is called, it is no longer safe to use this object!
		/// </summary>
		public void Dispose()
		{
			(this as IDisposable).Dispose();
		}

		/// <summary>
		/// disposing is true only from Dispose, so Disposing subscribers run only then, never from
		/// a finalizer. The disposed flag makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					var disposingCB = Disposing;
					if (disposingCB != null)
						disposingCB();
				}
				CloseHandle();
				disposed = true;
			}
		}
	}
}
