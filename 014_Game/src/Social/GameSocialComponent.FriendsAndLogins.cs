/*
 * Runs the game's friend actions and its social-network sign-ins on top of the base social
 * component. Each public friend method awaits a request on Friends, stores the returned friend
 * data in Friends, then runs a matching callback. That callback notifies the other player with a
 * "Name;fedId" message, updates the local player's NewFriends and HiddenFriends sets, and raises
 * OnFriendsRefreshed or OnError; the same callback is also handed to the Friends call as a
 * delegate. Login and logout for Facebook, Apple, Google Play Games and Microsoft run
 * fire-and-forget and end in a per-provider callback that reports connection state and resets
 * snsLogged. The remaining helpers look players up by alias and list connections or pending
 * requests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using static EngineOnline.OnlinePlatform.SocialApi;
using Ixtarex.Aspects;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Util;
using Portal.Common;
using Game.Components.PlayerProfile;
using Game.Components;
using Game.Components.Settings;

namespace Game.Social
{

	public partial class GameSocialComponent : SocialComponent, IFastAccess
	{
		/// <summary>
		/// Raises OnFriendsRefreshed before checking the status, so listeners refresh on failure
		/// too. On success the target gets a message such as "NewFriendRequest;&lt;own fedId&gt;"
		/// plus a push keyed NEW_FRIEND_REQUEST. When LocalPlayerFedId has no value, concatenating
		/// null leaves just "NewFriendRequest;".
		/// </summary>
		private void SendFriendRequestCallback(SocialRequestResponse response, string friend)
		{
			this.OnFriendsRefreshed?.Invoke();
			if (response.Status == RequestResponse.RequestStatus.Success)
			{
				string notificationName = Notification.NewFriendRequest.ToString();
				string separator = ";";
				Credential? localPlayerFedId = (base.World.GetClient() as GameClientComponent).LocalPlayerFedId;
				SendMessage((Credential)friend, notificationName + separator + (localPlayerFedId.HasValue ? (string)localPlayerFedId.Value : null));
				// The ?. means no push is sent when the world has no GameNotificationComponent;
				// the in-game message above is still sent.
				GameDll.World.GetGlobalComponent<GameNotificationComponent>()?.SendPushNotification((Credential)friend, base.Session, "notifications", "NEW_FRIEND_REQUEST");
				LastNotification = Notification.FriendRequestSent;
			}
			else
			{
				// Only SubStatus is passed on, so the shown error depends on it alone and not on
				// the overall status.
				InvokeSocialRequestError(response.SubStatus);
			}
		}

		/// <summary>
		/// Handles accept, reject and ignore. Unlike the send and cancel callbacks, the refresh
		/// event fires after the per-operation work. Only accept changes local player data and
		/// sends a push; reject and ignore send only the in-game message. Any other operation value
		/// sends nothing.
		/// </summary>
		private void AnswerFriendRequestCallback(SocialRequestResponse response, string friend, RequestOperation op)
		{
			if (response.Status == RequestResponse.RequestStatus.Success)
			{
				switch (op)
				{
				case RequestOperation.accept:
				{
					// An accepted requester is marked as a new friend and taken out of the hidden
					// set, so it shows as visible.
					base.World.GetPlayer().NewFriends.Add(friend);
					base.World.GetPlayer().HiddenFriends.Remove(friend);
					string notificationName = Notification.FriendRequestAccepted.ToString();
					string separator = ";";
					Credential? localPlayerFedId = (base.World.GetClient() as GameClientComponent).LocalPlayerFedId;
					SendMessage((Credential)friend, notificationName + separator + (localPlayerFedId.HasValue ? (string)localPlayerFedId.Value : null));
					GameDll.World.GetGlobalComponent<GameNotificationComponent>()?.SendPushNotification((Credential)friend, base.Session, "notifications", "FRIEND_REQUEST_ACCEPTED");
					break;
				}
				case RequestOperation.reject:
				{
					string notificationName = Notification.FriendRequestRejected.ToString();
					string separator = ";";
					Credential? localPlayerFedId = (base.World.GetClient() as GameClientComponent).LocalPlayerFedId;
					SendMessage((Credential)friend, notificationName + separator + (localPlayerFedId.HasValue ? (string)localPlayerFedId.Value : null));
					break;
				}
				case RequestOperation.ignore:
				{
					string notificationName = Notification.FriendRequestIgnored.ToString();
					string separator = ";";
					Credential? localPlayerFedId = (base.World.GetClient() as GameClientComponent).LocalPlayerFedId;
					SendMessage((Credential)friend, notificationName + separator + (localPlayerFedId.HasValue ? (string)localPlayerFedId.Value : null));
					break;
				}
				}
			}
			this.OnFriendsRefreshed?.Invoke();
			// Any status other than Success, including a failed accept, reports an error after the
			// refresh event.
			if (response.Status != RequestResponse.RequestStatus.Success)
			{
				InvokeSocialRequestError(response.SubStatus);
			}
		}

		/// <summary>
		/// Refreshes first, then on success sends "FriendRequestCancelled;&lt;own fedId&gt;" to the
		/// other party. It does not touch NewFriends or HiddenFriends and sends no push.
		/// </summary>
		private void CancelFriendRequestCallback(SocialRequestResponse response, string friend)
		{
			this.OnFriendsRefreshed?.Invoke();
			if (response.Status == RequestResponse.RequestStatus.Success)
			{
				string notificationName = Notification.FriendRequestCancelled.ToString();
				string separator = ";";
				Credential? localPlayerFedId = (base.World.GetClient() as GameClientComponent).LocalPlayerFedId;
				SendMessage((Credential)friend, notificationName + separator + (localPlayerFedId.HasValue ? (string)localPlayerFedId.Value : null));
			}
			else
			{
				InvokeSocialRequestError(response.SubStatus);
			}
		}

		/// <summary>
		/// On success notifies the removed friend, drops them from both NewFriends and
		/// HiddenFriends, and records FriendDeleted. OnFriendsRefreshed fires last on both success
		/// and failure.
		/// </summary>
		private void DeleteFriendCallback(SocialRequestResponse response, string friend)
		{
			if (response.Status == RequestResponse.RequestStatus.Success)
			{
				string notificationName = Notification.FriendDeleted.ToString();
				string separator = ";";
				Credential? localPlayerFedId = (base.World.GetClient() as GameClientComponent).LocalPlayerFedId;
				SendMessage((Credential)friend, notificationName + separator + (localPlayerFedId.HasValue ? (string)localPlayerFedId.Value : null));
				base.World.GetPlayer().NewFriends.Remove(friend);
				base.World.GetPlayer().HiddenFriends.Remove(friend);
				LastNotification = Notification.FriendDeleted;
			}
			else
			{
				InvokeSocialRequestError(response.SubStatus);
			}
			this.OnFriendsRefreshed?.Invoke();
		}

		private void FindFriendCallback(PlayerInfoListResponse response)
		{
			if (response.Status == RequestResponse.RequestStatus.Success)
			{
				// Only the first PlayerInfo entry reaches OnFriendFound; any further matches are
				// ignored.
				this.OnFriendFound?.Invoke(response.PlayerInfo[0]);
			}
			else
			{
				InvokeSocialRequestError(response.SubStatus);
			}
		}

		/// <summary>
		/// Turns a SocialRequestStatus into a "menu." localization key for OnError. Friend, clan,
		/// leaderboard and connectivity codes share this one table. Any status not listed, such as
		/// the Error that GetFriendsTask sets, falls to "menu.ERROR_UNEXPECTED".
		/// </summary>
		private void InvokeSocialRequestError(SocialRequestStatus status)
		{
			string errorKey;
			switch (status)
			{
			case SocialRequestStatus.NotFound:
				errorKey = "menu.ERROR_FRIEND_NOT_FOUND";
				break;
			case SocialRequestStatus.CantBefriendOneself:
				errorKey = "menu.ERROR_CANT_BEFRIEND_YOURSELF";
				break;
			case SocialRequestStatus.TooManyFriends:
				errorKey = "menu.ERROR_TOO_MANY_FRIENDS";
				break;
			case SocialRequestStatus.AlreadyFriend:
				errorKey = "menu.ERROR_ALREADY_FRIENDS";
				break;
			case SocialRequestStatus.RequestAlreadySent:
				errorKey = "menu.ERROR_FRIEND_REQUEST_ALREADY_SENT";
				break;
			case SocialRequestStatus.RequestAlreadyReceived:
				errorKey = "menu.ERROR_FRIEND_REQUEST_ALREADY_RECEIVED";
				break;
			case SocialRequestStatus.ClanNameRejected:
				errorKey = "menu.ERROR_CLAN_NAME_REJECTED";
				break;
			case SocialRequestStatus.ClanWithSameNameExists:
				errorKey = "menu.ERROR_CLAN_WITH_SAME_NAME_EXISTS";
				break;
			case SocialRequestStatus.ClanIsFull:
				errorKey = "menu.ERROR_CLAN_IS_FULL";
				break;
			case SocialRequestStatus.AlreadyInAClan:
				errorKey = "menu.ERROR_ALREADY_IN_A_CLAN";
				break;
			case SocialRequestStatus.LeaderboardNotFound:
				errorKey = "menu.ERROR_LEADERBOARD_NOT_FOUND";
				break;
			case SocialRequestStatus.NoConnections:
				errorKey = "menu.ERROR_NO_INTERNET";
				break;
			default:
				errorKey = "menu.ERROR_UNEXPECTED";
				break;
			}
			// Listeners receive the key, not translated text, and nothing happens if no one
			// subscribes.
			this.OnError?.Invoke(errorKey);
		}

		private void FbResponseCallback(SnsResult result)
		{
			// Reports whether Facebook is connected now, not whether this call worked; a login
			// attempt made while already connected still reports true.
			this.OnFbConnectionResponse?.Invoke(ConnectedToFacebook());
			// Only Ok (zero) counts as a non-error. Login and Logout
			// return Failed when the account is already in, or already out of, the
			// requested state, so those cases raise a game error too.
			if (result != 0 && result != SnsResult.Ok && result != SnsResult.Ok)
			{
				base.World?.GetGlobalComponent<GameComponent>()?.RaiseGameError(new SocialConnectionGameError());
			}
			snsLogged = SnsBridge.Undefined;
			// Forces a friend refresh after every Facebook login or logout response, delivered
			// through RefreshFriendsCallback. The task is not awaited, so a refresh failure does
			// not reach this method.
			MoreAsync.FireAndForgetTask(Friends.Refresh(base.World.CancellationToken, this, RefreshFriendsCallback, true, true));
		}

		/// <summary>
		/// Returns at once; the outcome arrives only through FbResponseCallback.
		/// </summary>
		public void LoginToFacebook()
		{
			MoreAsync.FireAndForgetTask(Login(SnsBridge.Facebook, base.World.CancellationToken, FbResponseCallback));
		}

		public void LogoutFromFacebook()
		{
			MoreAsync.FireAndForgetTask(Logout(SnsBridge.Facebook, base.World.CancellationToken, FbResponseCallback));
		}

		public bool ConnectedToFacebook()
		{
			return IsLoggedIn(SnsBridge.Facebook);
		}
		
		/// <summary>
		/// Raises OnFbConnectionResponse, the same event as the Facebook path, so a listener cannot
		/// tell which provider answered. Errors and the forced friend refresh follow the Facebook
		/// rules.
		/// </summary>
		private void AppleSignInResponseCallback(SnsResult result)
		{
			this.OnFbConnectionResponse?.Invoke(ConnectedToAppleSignIn());
			if (result != 0 && result != SnsResult.Ok && result != SnsResult.Ok)
			{
				base.World?.GetGlobalComponent<GameComponent>()?.RaiseGameError(new SocialConnectionGameError());
			}
			snsLogged = SnsBridge.Undefined;
			MoreAsync.FireAndForgetTask(Friends.Refresh(base.World.CancellationToken, this, RefreshFriendsCallback, true, true));
		}

		public void LoginToAppleSignIn()
		{
			MoreAsync.FireAndForgetTask(Login(SnsBridge.AppleSignIn, base.World.CancellationToken, AppleSignInResponseCallback));
		}

		public void LogoutFromAppleSignIn()
		{
			MoreAsync.FireAndForgetTask(Logout(SnsBridge.AppleSignIn, base.World.CancellationToken, AppleSignInResponseCallback));
		}

		public bool ConnectedToAppleSignIn()
		{
			return IsLoggedIn(SnsBridge.AppleSignIn);
		}


		/// <summary>
		/// Raises no error on failure. It saves the current connection state as IsTriggerAutoLogin
		/// and writes it to disk at once, so a failed login turns auto-login off and a success
		/// turns it on.
		/// </summary>
		private void GooglePlayGamesResponseCallback(SnsResult result)
		{
			bool isConnected = ConnectedToGooglePlayGames();
			this.OnGameAPIConnectionResponse?.Invoke(isConnected);
			snsLogged = SnsBridge.Undefined;
			GreaseSettingsComponent component = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
			component.SavedSettings.IsTriggerAutoLogin = isConnected;
			component.SaveToFile();
			if (isConnected)
			{
				// Achievements are activated only after a response that leaves Google Play Games
				// connected.
				_ActivateGoogleAchievements();
			}
		}

		public void LoginToGooglePlayGames()
		{
			MoreAsync.FireAndForgetTask(Login(SnsBridge.GameAPI, base.World.CancellationToken, GooglePlayGamesResponseCallback));
		}

		public void LogoutFromGooglePlayGames()
		{
			MoreAsync.FireAndForgetTask(Logout(SnsBridge.GameAPI, base.World.CancellationToken, GooglePlayGamesResponseCallback));
		}

		public bool ConnectedToGooglePlayGames()
		{
			return IsLoggedIn(SnsBridge.GameAPI);
		}

		/// <summary>
		/// Reports through OnMSGraphConnectionResponse and, unlike the Facebook and Apple paths,
		/// starts no friend refresh.
		/// </summary>
		private void MsResponseCallback(SnsResult result)
		{
			bool isLoggedIn = this.IsLoggedInMs();
			this.OnMSGraphConnectionResponse?.Invoke(isLoggedIn);
			// Any result but Ok shows the unexpected-error message.
			if (result != 0 && result != SnsResult.Ok)
			{
				this.OnError?.Invoke("menu.ERROR_UNEXPECTED");
			}
			snsLogged = SnsBridge.Undefined;
		}

		public void LoginToMicrosoft()
		{
			MoreAsync.FireAndForgetTask(Login(SnsBridge.MicrosoftGraph, base.World.CancellationToken, MsResponseCallback));
		}

		public void LogoutFromMicrosoft()
		{
			MoreAsync.FireAndForgetTask(Logout(SnsBridge.MicrosoftGraph, base.World.CancellationToken, MsResponseCallback));
		}

		public bool IsLoggedInMs()
		{
			return IsLoggedIn(SnsBridge.MicrosoftGraph);
		}
		
		/// <summary>
		/// Not awaited; the result surfaces through FindFriendCallback as OnFriendFound or OnError.
		/// </summary>
		public void FindFriendToInvite(string alias)
		{
			MoreAsync.FireAndForgetTask(FindFriendToInviteTask(base.World.CancellationToken, alias, FindFriendCallback));
		}

		/// <summary>
		/// Does nothing while a cached alias exists, unless force is set. Otherwise it asks the
		/// session for an alias within two seconds. A timeout, cancellation or any other exception
		/// leaves alias empty, and the profile's alias is then used through the SafeLoader
		/// delegate.
		/// </summary>
		private async Task RefreshCachedAlias(CancellationToken ct, bool force = false)
		{
			if (string.IsNullOrEmpty(_alias) || force)
			{
				string alias = string.Empty;
				// The linked source cancels when either the world token or the two-second timer
				// fires, and it is disposed before the fallback runs.
				using (CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
				{
					TimeSpan createAliasTimeout = TimeSpan.FromSeconds(2.0);
					cts.CancelAfter(createAliasTimeout);
					try
					{
						alias = await base.Session.CreateAlias(cts.Token);
					}
					catch (OperationCanceledException)
					{
					}
					catch (Exception)
					{
					}
				}
				if (string.IsNullOrEmpty(alias))
				{
					PlayerProfileComponent.SafeLoader.OnClientLoad(delegate(PlayerProfileComponent ppc)
					{
						CachedAlias = ppc.Alias;
					}, null);
				}
				else
				{
					CachedAlias = alias;
				}
			}
		}

		public async Task<FriendRequestResponse> RefreshFriends(bool force = false)
		{
			FriendRequestResponse response = await RefreshFriendsRequest(force);
			// The component's Friends is replaced with the object carried back in the response.
			Friends = response.Friends;
			return response;
		}

		private async Task<FriendRequestResponse> RefreshFriendsRequest(bool force)
		{
			// force is passed through, and the final true is fixed for every caller of this
			// method.
			SocialRequestResponse requestResponse = await Friends.Refresh(base.World.CancellationToken, this, RefreshFriendsCallback, force, true);
			return new FriendRequestResponse(requestResponse, Friends);
		}

		/// <summary>
		/// The (object, string) signature matches an event-handler shape. It sends
		/// "MessageToOldProfile;&lt;own fedId&gt;" to the given fedId and records it as
		/// LastNotification.
		/// </summary>
		private void SendMessageToOldProfile(object sender, string fedId)
		{
			string notificationName = Notification.MessageToOldProfile.ToString();
			string separator = ";";
			Credential? localPlayerFedId = (base.World.GetClient() as GameClientComponent).LocalPlayerFedId;
			SendMessage((Credential)fedId, notificationName + separator + (localPlayerFedId.HasValue ? (string)localPlayerFedId.Value : null));
			LastNotification = Notification.MessageToOldProfile;
		}

		/// <summary>
		/// A null response means the cooldown blocked the request. The caller then gets null,
		/// Friends is left as it was, no callback runs and only OnTimeError was raised. On success
		/// a refusal timestamp is stored for fedId, which starts the cooldown that
		/// SendFriendRequestImpl checks.
		/// </summary>
		public async Task<FriendRequestResponse> SendFriendRequest(string fedId)
		{
			FriendRequestResponse response = await SendFriendRequestImpl(fedId);
			if (response != null)
			{
				Friends = response.Friends;
				SendFriendRequestCallback(response.RequestResponse, fedId);
				if (response.RequestResponse.IsSuccessful)
				{
					base.World.GetPlayer().AddFriendRefusal(fedId, ServerTime.Now);
				}
			}
			return response;
		}

		private async Task<FriendRequestResponse> SendFriendRequestImpl(string fedId)
		{
			// These two checks use local Friends data and return before any server call, with only
			// SubStatus set on a new response.
			if (Friends.IsInGameFriend(fedId))
			{
				FriendRequestResponse friendRequestResponse = new FriendRequestResponse();
				friendRequestResponse.RequestResponse.SubStatus = SocialRequestStatus.AlreadyFriend;
				return friendRequestResponse;
			}
			if (Friends.IsSentRequest(fedId))
			{
				FriendRequestResponse friendRequestResponse = new FriendRequestResponse();
				friendRequestResponse.RequestResponse.SubStatus = SocialRequestStatus.RequestAlreadySent;
				return friendRequestResponse;
			}
			DateTime lastFriendRefusal = base.World.GetPlayer().LastFriendRefusal(fedId);
			// The cooldown is measured from the last stored refusal time. For example, if
			// COOLDOWN_AFTER_IGNORE were 24 hours and that time was 10 hours ago, the request
			// stops here and OnTimeError gets a remaining 14 hours.
			if (ServerTime.Now - lastFriendRefusal < COOLDOWN_AFTER_IGNORE)
			{
				OnTimeError?.Invoke("menu.ERROR_FRIEND_REQUEST_COOLDOWN", lastFriendRefusal + COOLDOWN_AFTER_IGNORE - ServerTime.Now);
				return null;
			}
			SocialRequestResponse requestResponse = await Friends.SendFriendRequest(base.World.CancellationToken, this, fedId, delegate(SocialRequestResponse callbackResponse)
			{
				SendFriendRequestCallback(callbackResponse, fedId);
			});
			FriendRequestResponse response = new FriendRequestResponse(requestResponse, Friends);
			if (response.RequestResponse.IsSuccessful)
			{
				base.World.GetPlayer().AddFriendRefusal(fedId, ServerTime.Now);
			}
			return response;
		}

		public async Task<FriendRequestResponse> AnswerFriendRequest(SocialRequestObject request, RequestOperation op)
		{
			FriendRequestResponse response = await AnswerFriendRequestImpl(request, op);
			Friends = response.Friends;
			// The requester's FedId is the other party here, so the notification goes back to
			// whoever sent the request.
			AnswerFriendRequestCallback(response.RequestResponse, request.Requester.FedId, op);
			return response;
		}

		private async Task<FriendRequestResponse> AnswerFriendRequestImpl(SocialRequestObject request, RequestOperation op)
		{
			SocialRequestResponse requestResponse = await Friends.AnswerFriendRequest(base.World.CancellationToken, this, request.Id, op, delegate(SocialRequestResponse callbackResponse)
			{
				AnswerFriendRequestCallback(callbackResponse, request.Requester.FedId, op);
			});
			return new FriendRequestResponse(requestResponse, Friends);
		}

		public async Task<FriendRequestResponse> CancelFriendRequest(SocialRequestObject request)
		{
			FriendRequestResponse response = await CancelFriendRequestImpl(request);
			Friends = response.Friends;
			// For a cancel, the Connector's FedId is the one notified.
			CancelFriendRequestCallback(response.RequestResponse, request.Connector.FedId);
			return response;
		}

		private async Task<FriendRequestResponse> CancelFriendRequestImpl(SocialRequestObject request)
		{
			SocialRequestResponse requestResponse = await Friends.CancelFriendRequest(base.World.CancellationToken, this, request.Id, delegate(SocialRequestResponse callbackResponse)
			{
				CancelFriendRequestCallback(callbackResponse, request.Connector.FedId);
			});
			return new FriendRequestResponse(requestResponse, Friends);
		}

		public async Task<FriendRequestResponse> DeleteFriend(Credential targetCredential)
		{
			FriendRequestResponse response = await DeleteFriendRequest(targetCredential);
			Friends = response.Friends;
			// The credential is converted to its string form because the callback and the player
			// sets work with strings.
			DeleteFriendCallback(response.RequestResponse, (string)targetCredential);
			return response;
		}

		private async Task<FriendRequestResponse> DeleteFriendRequest(Credential targetCredential)
		{
			SocialRequestResponse requestResponse = await Friends.DeleteFriend(base.World.CancellationToken, this, targetCredential, delegate(SocialRequestResponse callbackResponse)
			{
				DeleteFriendCallback(callbackResponse, (string)targetCredential);
			});
			return new FriendRequestResponse(requestResponse, Friends);
		}

		public void SendMessage(Credential targetCredential, string message)
		{
			// Fire-and-forget: the caller gets no result, and a send failure does not reach
			// OnError.
			MoreAsync.FireAndForgetTask(SendMessageTask(base.World.CancellationToken, targetCredential, message));
		}

		public void SendMessages(IEnumerable<Credential> targetsCredential, string message)
		{
			// Each target gets its own unawaited send task, so sends can finish in any order.
			foreach (Credential target in targetsCredential)
			{
				SendMessage(target, message);
			}
		}

		public void SendMessages(IEnumerable<string> targetsCredential, string message)
		{
			foreach (string target in targetsCredential)
			{
				SendMessage((Credential)target, message);
			}
		}

		private async Task<SnsResult> PostGoogleAchivevement(string achievementID)
		{
			// Returns Failed without calling the platform when Google Play Games is not logged in,
			// and also when the post throws.
			SnsResult result = SnsResult.Failed;
			if (IsLoggedIn(SnsBridge.GameAPI))
			{
				try
				{
					result = await PostAchievement(SnsBridge.GameAPI, base.World.CancellationToken, achievementID);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// async void with every exception swallowed. It returns silently when not logged in, and
		/// the fetched result is not used here.
		/// </summary>
		public async void ShowAchievement()
		{
			SnsResult result = SnsResult.Failed;
			if (!IsLoggedIn(SnsBridge.GameAPI))
			{
				return;
			}
			try
			{
				result = await GetAchievements(SnsBridge.GameAPI, base.World.CancellationToken);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Calls the base login only when not already logged in; otherwise the callback receives
		/// Failed. A thrown exception also ends as Failed, and the callback is invoked on every
		/// path.
		/// </summary>
		public async Task Login(SnsBridge sns, CancellationToken ct, Action<SnsResult> callback)
		{
			SnsResult result = SnsResult.Failed;
			if (!IsLoggedIn(sns))
			{
				try
				{
					result = await base.Login(sns, ct);
				}
				catch (Exception)
				{
				}
			}
			callback?.Invoke(result);
		}

		public async Task Logout(SnsBridge sns, CancellationToken ct, Action<SnsResult> callback)
		{
			SnsResult result = SnsResult.Failed;
			if (IsLoggedIn(sns))
			{
				try
				{
					// The base logout takes false as its third argument for every provider
					// sign-out made through this method.
					result = await base.Logout(sns, ct, false);
				}
				catch (Exception)
				{
				}
			}
			callback?.Invoke(result);
		}

		/// <summary>
		/// Asks the portal for the account behind a credential. When FedID is non-empty, every
		/// returned credential string becomes a Credential, paired with FedID as the primary id.
		/// For example, FedID "A" with credentials ["x","y"] gives AccountInfo([x,y], A). A null
		/// response or empty FedID yields the default AccountInfo.
		/// </summary>
		protected override async Task<AccountInfo> GetUserAccountInfo(Credential credential, CancellationToken ct, CancellationTokenSource cts)
		{
			PortalClientComponent portalHost = base.World.WorldComponents.GetComponent<PortalClientComponent>();
			GetAccountInfoResponse response = await portalHost.Profile.GetAccountInfoAsync(new GetAccountInfoRequest
			{
				Credential = (string)credential
			}, ct);
			AccountInfo accountInfo;
			if (!string.IsNullOrEmpty(response?.FedID))
			{
				IReadOnlyList<Credential> credentials = (from cStr in response.Credentials
					select new Credential(cStr)).ToList();
				accountInfo = new AccountInfo(credentials, (Credential)response.FedID);
			}
			else
			{
				accountInfo = new AccountInfo();
			}
			return accountInfo;
		}



		/// <summary>
		/// The same response goes to the optional callback and back to the caller.
		/// </summary>
		public async Task<PlayerInfoListResponse> FindFriendToInviteTask(CancellationToken ct, string alias, Action<PlayerInfoListResponse> callback = null)
		{
			PlayerInfoListResponse response = await FindFriendToInviteRequest(ct, alias);
			callback?.Invoke(response);
			return response;
		}

		private async Task<PlayerInfoListResponse> FindFriendToInviteRequest(CancellationToken ct, string alias)
		{
			// Starts as Failure, so every early return below reports failure with a specific
			// SubStatus.
			PlayerInfoListResponse response = new PlayerInfoListResponse();
			response.Status = RequestResponse.RequestStatus.Failure;
			string currentAlias = await GetAliasAsync(ct);
			// Self-lookup is caught by an exact, case-sensitive string match against the player's
			// own alias.
			if (alias == currentAlias)
			{
				response.SubStatus = SocialRequestStatus.CantBefriendOneself;
				return response;
			}
			// A null credential marks "not resolved", and LookupAlias failing or returning it both
			// give NotFound.
			Credential fedId = (Credential)(string)null;
			try
			{
				fedId = await base.Session.LookupAlias(alias, ct);
			}
			catch (Exception)
			{
				response.SubStatus = SocialRequestStatus.NotFound;
				return response;
			}
			if ((string)fedId == null)
			{
				response.SubStatus = SocialRequestStatus.NotFound;
				return response;
			}
			// The response is replaced by the player-info result, so from here Status comes from
			// GetPlayersInfoTask.
			response = await GetPlayersInfoTask(ct, fedId.FormattedCredential);
			// An empty or missing list sets SubStatus to NotFound, while Status stays whatever
			// GetPlayersInfoTask returned.
			if (response.Status != RequestResponse.RequestStatus.Success || response.PlayerInfo == null || response.PlayerInfo.Count == 0)
			{
				response.SubStatus = SocialRequestStatus.NotFound;
				return response;
			}
			return response;
		}

		/// <summary>
		/// Lists connections of the given type, "friend" by default; null filters are passed
		/// through unchanged. Any exception yields Failure with SubStatus Error, which the error
		/// table maps to the unexpected-error key.
		/// </summary>
		public async Task<SocialConnectionListResponse> GetFriendsTask(CancellationToken ct, string connectionType = "friend", TimeSpan? timeSinceLastLogin = null, uint? limit = null, bool? online = null)
		{
			SocialConnectionListResponse response = new SocialConnectionListResponse();
			response.Status = RequestResponse.RequestStatus.Failure;
			try
			{
				response.Connection = await _socialRequests.ListConnections(connectionType, timeSinceLastLogin, limit, online, ct);
				response.Status = RequestResponse.RequestStatus.Success;
			}
			catch (Exception)
			{
				response.SubStatus = SocialRequestStatus.Error;
			}
			return response;
		}

		/// <summary>
		/// Reads pending requests, 100 at a time from offset 0 by default. The service call takes
		/// offset before the token and status last, so the argument order differs from this
		/// signature. Exceptions give Failure with SubStatus Error.
		/// </summary>
		public async Task<SocialRequestListResponse> GetReceivedFriendRequestsTask(CancellationToken ct, string requestType = null, uint limit = 100u, string status = null, uint offset = 0u)
		{
			SocialRequestListResponse response = new SocialRequestListResponse();
			response.Status = RequestResponse.RequestStatus.Failure;
			try
			{
				response.RequestList = await _socialRequests.GetPendingRequests(requestType, limit, offset, ct, status);
				response.Status = RequestResponse.RequestStatus.Success;
			}
			catch (Exception)
			{
				response.SubStatus = SocialRequestStatus.Error;
			}
			return response;
		}
	}
}
