/*
 * Tracks which players each sender has reported during a session and caps how many distinct
 * players one sender may report. ReportProfile checks both credentials, rejects duplicates and
 * over-limit reports, and records the report. When synchronization is active as server or
 * connected, it forwards the call as a remote request. When it is not, it waits and retries once
 * synchronization starts. StartSession clears the record, and GetAntiCheatManager fetches the
 * world's global instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	[Component("Online Platform/Anti Cheat Manager", true)]
	public class AntiCheatManagerComponent : ManagerBase
	{
		public enum ReportCode
		{
			Success,
			LimitReached,
			AlreadyReported,
			Error
		}

		public int MaxReportsPerGame { get; set; } = 4;
		/// <summary>
		/// Keyed by the sender; each list holds the distinct credentials that sender reported this
		/// session.
		/// </summary>
		private Dictionary<Credential, List<Credential>> ReportsThisGame = new Dictionary<Credential, List<Credential>>();

		public void StartSession()
		{
			ReportsThisGame = new Dictionary<Credential, List<Credential>>();
		}

		public async Task StopSession()
		{
			await Task.CompletedTask;
		}

		[Remote(RemoteAttribute.Permission.Client, RemoteAttribute.Permission.Server, true)]
		public async Task<ReportCode> ReportProfile(CancellationToken ct, Credential reported, string comment, RemoteSource context = null)
		{
			// Remote calls carry the caller's FedId, and local calls fall back to Credential.Me.
			Credential reportSender = context?.FedId ?? Credential.Me;
			if (!reported.IsValid)
			{
				return ReportCode.Error;
			}
			if (!reportSender.IsValid)
			{
				return ReportCode.Error;
			}
			// A new list is stored only once a report is accepted.
			List<Credential> lastReports = ReportsThisGame.ContainsKey(reportSender) ? ReportsThisGame[reportSender] : new List<Credential>();
			if (!lastReports.Contains(reported))
			{
				if (lastReports.Count < MaxReportsPerGame)
				{
					lastReports.Add(reported);
					ReportsThisGame[reportSender] = lastReports;
					if (World.GetSynchronization() != null)
					{
						if (World.GetSynchronization().IsServer || World.GetSynchronization().IsConnected)
						{
							RemoteRequestContext request = this.RemoteRequest();
							if (request.ShouldInvoke)
							{
								// If ShouldInvoke is false, execution falls through to the final
								// Error return, but the report stays recorded.
								return (ReportCode)await request.InvokeAsync(new object[] { ct, reported, comment });
							}
						}
						else
						{
							// The callback is declared before it is assigned so the delegate can
							// unsubscribe itself after one run.
							Action callback = null;
							callback = delegate
							{
								// The entry is removed first so the retried call does not return
								// AlreadyReported for this same report.
								lastReports.Remove(reported);
								ReportProfile(base.CancellationToken, reported, comment).FireAndForgetTask();
								World.GetSynchronization().SynchronizationStarted -= callback;
								callback = null;
							};
							World.GetSynchronization().SynchronizationStarted += callback;
							return ReportCode.Success;
						}
					}
				}
				else
				{
					return ReportCode.LimitReached;
				}
			}
			else
			{
				return ReportCode.AlreadyReported;
			}
			// Reached when there is no synchronization object, or when the remote request is not
			// invoked.
			return ReportCode.Error;
		}
	}

	public static class AntiCheatManagerExtensions
	{
		public static AntiCheatManagerComponent GetAntiCheatManager(this World world)
		{
			return world.GetGlobalComponent<AntiCheatManagerComponent>();
		}
	}
}
