// Stand-in for the game portal's server, which is not here: the Profile service that the portal RPC
// client (012_PortalCommon's ProfileClient over 018's HttpTransport) calls. Each call comes as one
// POST carrying a length-delimited WrappedRequest (method "Portal.Common.Profile.<Name>") with the
// player's access token in its header, and is answered with a WrappedResponse. A player is known by
// the account the token was given to on the online platform's stand-in (its fed id credential), else by
// the token. A new player's profile is made on its first GetProfile: the account's game
// section is an empty template and its level a template over the tycoon base level
// (Scenes/templates/actionphase_tycoon.level); a SetProfile whose etag matches the kept one is kept
// with a new etag, one that does not match is refused (EtagMismatch), and the market operations a kept
// one carries are applied to the player's market (below); VisitProfile answers the kept
// profile of the account asked for (Invalid when there is none). The Market service's BuyOffer
// (Portal.Common.Market.BuyOffer) marks an offer sold, to a computer player on the player's own market
// or to the player on another's. Each profile made or kept also puts the player's matchers (MatcherSection, from
// the profile's game section) in its storage profile (_matchers), where other players read them. And the Clans service (Portal.Common.Clans.*), which works on the online
// platform's clans as the real portal does: a clan created for the player, a clan's name,
// description, openness and properties changed by its owner, one of its fields read or written
// over the tag it was read with; each on the online platform's server stand-in it is given, the
// player known there by the access token (without one, every clan call fails). A plain HttpListener
// on 127.0.0.1 with a free port; the client finds it through the portal client's Endpoint setting.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Transport.Http.Client;
using Newtonsoft.Json.Linq;
using Portal.Common;
using Portal.Common.Matcher;

namespace Stubs
{
	public sealed class PortalServer : IDisposable, Portal.Common.SharedProfile.IMarketOperationValidator
	{
		private const string Service = "Portal.Common.Profile.";
		private const string ClansService = "Portal.Common.Clans.";
		private const string MarketService = "Portal.Common.Market.";

		private readonly object sync = new object();
		private readonly HttpListener listener = new HttpListener();
		private readonly Dictionary<string, OnlineProfile> profiles = new Dictionary<string, OnlineProfile>();
		private readonly OnlinePlatformServer platform;

		/// <summary>How long an offer put on sale advertised stays in the newspaper (the game's MarketConfig AdvertiseDuration).</summary>
		private static readonly TimeSpan AdvertiseDuration = TimeSpan.FromDays(1);
		private int etags;

		public string Endpoint { get; }

		public PortalServer(OnlinePlatformServer platform)
		{
			this.platform = platform;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Endpoint = $"http://127.0.0.1:{port}/portal/";
			listener.Prefixes.Add(Endpoint);
			listener.Start();
			Task.Run(ServeAsync);
		}

		public void Dispose()
		{
			listener.Close();
		}

		private async Task ServeAsync()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception) when (!listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					return;
				}
				_ = Task.Run(() => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var request = WrappedRequest.Parser.ParseDelimitedFrom(context.Request.InputStream);
			var token = context.Request.Headers[HttpTransport.AuthenticationTokenKey];
			var player = platform.FedCredentialOf(token) ?? token;
			var response = new WrappedResponse();
			if (string.IsNullOrEmpty(token))
			{
				response.Status = StatusCode.Unauthenticated;
				response.StatusDetail = "no access token";
			}
			else
			{
				switch (request.Method)
				{
					case Service + "GetProfile":
						response.Payload = GetProfile(player).ToByteString();
						break;
					case Service + "SetProfile":
						response.Payload = SetProfile(player, SetProfileRequest.Parser.ParseFrom(request.Payload)).ToByteString();
						break;
					case Service + "VisitProfile":
						response.Payload = VisitProfile(VisitProfileRequest.Parser.ParseFrom(request.Payload)).ToByteString();
						break;
					case MarketService + "BuyOffer":
						response.Payload = BuyOffer(player, ProcessMarketRequest.Parser.ParseFrom(request.Payload)).ToByteString();
						break;
					case ClansService + "CreateClan":
						var create = CreateClanRequest.Parser.ParseFrom(request.Payload);
						response.Payload = new CreateClanResponse { Success = platform.PortalCreateClan(token, create.Name, create.Icon, create.Category, create.MemberLimit) }.ToByteString();
						break;
					case ClansService + "UpdateClan":
						var update = UpdateClanRequest.Parser.ParseFrom(request.Payload);
						bool? open = update.Public == UpdateClanRequest.Types.EPublic.DontOperate ? null : update.Public == UpdateClanRequest.Types.EPublic.True;
						response.Payload = new UpdateClanResponse
						{
							Success = platform.PortalUpdateClan(token, update.Id, open, update.NameIsNull ? null : update.Name, update.DescriptionIsNull ? null : update.Description, update.Properties),
						}.ToByteString();
						break;
					case ClansService + "GetClanCustomField":
						var get = GetClanCustomFieldRequest.Parser.ParseFrom(request.Payload);
						var read = platform.PortalClanField(token, get.Id, get.Key);
						if (read == null)
						{
							response.Status = StatusCode.Internal;
							response.StatusDetail = "no such clan";
							break;
						}
						response.Payload = new GetClanCustomFieldResponse { Value = read.Value.value ?? "", ValueIsNull = read.Value.value == null, Etag = read.Value.etag }.ToByteString();
						break;
					case ClansService + "UpdateClanCustomField":
						var set = UpdateClanCustomFieldRequest.Parser.ParseFrom(request.Payload);
						var written = platform.PortalClanField(token, set.Id, set.Key, set.Value, set.Etag);
						if (written == null)
						{
							response.Status = StatusCode.Internal;
							response.StatusDetail = "not a member of the clan";
							break;
						}
						response.Payload = new UpdateClanCustomFieldResponse { Value = written.Value.value ?? "", ValueIsNull = written.Value.value == null, Etag = written.Value.etag }.ToByteString();
						break;
					default:
						response.Status = StatusCode.Internal;
						response.StatusDetail = "no such method: " + request.Method;
						break;
				}
			}
			var body = response.ToByteArray();
			context.Response.StatusCode = 200;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		private GetProfileResponse GetProfile(string player)
		{
			lock (sync)
			{
				if (!profiles.TryGetValue(player, out var profile))
				{
					var data = new JObject
					{
						["Profile"] = new JObject { ["@version"] = "0.1", ["$default"] = new JObject() },
						["Level"] = new JObject { ["@version"] = "0.1", ["$default"] = new JObject { ["@base"] = "Scenes/templates/actionphase_tycoon.level" } },
					};
					profile = new OnlineProfile { Data = ByteString.CopyFrom(CompressionUtils.Compress(data.ToString())), Etag = NewEtag() };
					profiles[player] = profile;
					KeepMatchers(player, profile);
				}
				return new GetProfileResponse { OnlineProfile = new OnlineProfile(profile), ServerTime = Timestamp.FromDateTime(DateTime.UtcNow) };
			}
		}

		private SetProfileResponse SetProfile(string player, SetProfileRequest request)
		{
			lock (sync)
			{
				var sent = request.LocalProfile?.OnlineProfile;
				var response = new SetProfileResponse { ServerTime = Timestamp.FromDateTime(DateTime.UtcNow) };
				if (sent == null)
				{
					response.Result = SetProfileResult.ReloadRequired;
				}
				else if (profiles.TryGetValue(player, out var kept) && kept.Etag != sent.Etag)
				{
					response.Result = SetProfileResult.EtagMismatch;
				}
				else
				{
					var profile = new OnlineProfile(sent) { Etag = NewEtag() };
					profiles[player] = profile;
					KeepMatchers(player, profile);
					response.Result = SetProfileResult.Valid;
					response.Etag = profile.Etag;
					response.MarketResponse = ProcessMarket(player, request.LocalProfile.MarketOperations);
				}
				return response;
			}
		}

		/// <summary>
		/// The market operations sent with a kept save, applied in their order to the player's market by the
		/// game's own MarketOperations (those of an id already applied skipped, as each save sends the
		/// operations not yet confirmed again): the market is the player's shared storage profile's on the
		/// online platform's stand-in. The market keeps the last id applied
		/// (last_operation_id), which the answer gives back; an operation the market refuses is counted as
		/// applied and its result answered.
		/// </summary>
		private ProcessMarketResponse ProcessMarket(string player, ProcessMarketRequest request)
		{
			var response = new ProcessMarketResponse();
			var operations = new Portal.Common.SharedProfile.MarketOperations(this, AdvertiseDuration);
			void Apply(JObject market)
			{
				int last = market[Portal.Common.SharedProfile.MarketOperations.LastOperationIdKey]?.Value<int>() ?? 0;
				foreach (var operation in request?.Operations ?? new Google.Protobuf.Collections.RepeatedField<MarketOperation>())
				{
					if (operation.Id <= last)
						continue;
					try
					{
						bool done = operation.Type switch
						{
							MarketOperationType.AddOffer => operations.AddOffer(market, operation, out _),
							MarketOperationType.AdvertiseOffer => operations.AdvertiseOffer(market, operation, out _),
							MarketOperationType.RemoveOffer => operations.RemoveOffer(market, operation, out _),
							MarketOperationType.CollectOffer => operations.CollectOffer(market, operation, out _),
							_ => false,
						};
						if (!done)
							response.Result = MarketResult.InvalidOperation;
					}
					catch (Portal.Common.SharedProfile.InvalidMarketOperationException e)
					{
						response.Result = e.Result;
					}
					last = operation.Id;
				}
				market[Portal.Common.SharedProfile.MarketOperations.LastOperationIdKey] = last;
				response.LastOperationId = last;
			}
			ChangeMarket(player, Apply);
			return response;
		}

		/// <summary>
		/// A buy of one offer (the request's buy operation) on a market: a computer player's (NpcBuy) on the
		/// player's own market, else the player's on the market of the account the request names; the offer
		/// is marked sold to its buyer there by the game's MarketOperations. Answered Ok, AlreadySold for an
		/// offer sold before, else InvalidOperation (no such offer).
		/// </summary>
		private ProcessMarketResponse BuyOffer(string player, ProcessMarketRequest request)
		{
			var response = new ProcessMarketResponse { Result = MarketResult.InvalidOperation };
			var operation = System.Linq.Enumerable.FirstOrDefault(request.Operations, o => o.Type == MarketOperationType.BuyOffer);
			if (operation == null)
				return response;
			bool npc = operation.BuyOffer?.NpcBuy == true;
			var buyer = new PlayerInfo { Credential = npc ? "none:AI_FRIEND" : player, Avatar = "" };
			var operations = new Portal.Common.SharedProfile.MarketOperations(this, AdvertiseDuration);
			ChangeMarket(npc ? player : request.Credential, market =>
			{
				if (market[$"{operation.SlotIndex}"]?["sold"]?.Value<bool>() == true)
					response.Result = MarketResult.AlreadySold;
				else if (operations.BuyOffer(market, operation, buyer, out _))
					response.Result = MarketResult.Ok;
			});
			return response;
		}

		/// <summary>The account's market changed: the shared storage profile's on the online platform's stand-in.</summary>
		private void ChangeMarket(string account, Action<JObject> change) => platform.PortalChangeMarket(account, change);

		bool Portal.Common.SharedProfile.IMarketOperationValidator.IsValid(MarketOperation operation) => true;

		private void KeepMatchers(string player, OnlineProfile profile)
		{
			var data = JObject.Parse(CompressionUtils.Decompress(profile.Data.ToByteArray()));
			MatcherSection.GenerateMatchers(data["Profile"] as JObject ?? new JObject(), 0, out var matchers);
			platform.PortalKeepMatchers(player, matchers);
		}

		private VisitProfileResponse VisitProfile(VisitProfileRequest request)
		{
			lock (sync)
			{
				if (!profiles.TryGetValue(request.AccountId, out var profile))
					return new VisitProfileResponse { Result = VisitProfileResult.Invalid };
				return new VisitProfileResponse { Result = VisitProfileResult.Valid, Data = profile.Data };
			}
		}

		private string NewEtag() => "\"" + Interlocked.Increment(ref etags) + "\"";
	}
}
