/*
 * Creates a clan user object on the server for each player profile as it loads. On creation the
 * manager subscribes to the world's ProfileLoaded event, and on destruction it unsubscribes. The
 * handler starts the asynchronous creation for the profile's session and does not wait for it. The
 * manager's objects hang under a child named "Clan". The GetClan extension fetches the manager as
 * a world-global component.
 */
using EngineOnline.Engine;
namespace Ixtarex.Engine
{
	using System;
	using System.Threading.Tasks;
	using Ixtarex.OnlinePlatform;
	using EngineOnline.OnlinePlatform;
	using Ixtarex.Util;
	using Ixtarex.Logs;
	using Ixtarex.Engine;
	using Ixtarex.Sequences;
	using static ProfileComponent;

    [Component("Online Platform/Social/Clan Manager", true)]
	public class ClanManager : ManagerBase
	{
		public class ClanEventArgs : RoutedEventArgs
		{
			public readonly ClanComponent Clan;

			public ClanEventArgs(ClanComponent clanComponent) { Clan = clanComponent; }
		}

		private GameObject managerRoot;
		/// <summary>
		/// The root is resolved on first access. An existing "Clan" child is reused, otherwise one
		/// is added, and the result is cached in managerRoot.
		/// </summary>
		protected override GameObject ManagerRoot => managerRoot ??
													 (managerRoot = this.GameObject.GetChildByName("Clan") ??
																	this.GameObject.AddGameObject(null, "Clan"));

		protected override void OnCreate()
		{
			base.OnCreate();
			World.AddHandler<ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// This mirrors the AddHandler call in OnCreate, so a destroyed manager no longer
			// receives ProfileLoaded events.
			World.RemoveHandler<ProfileEventArgs>(ProfileComponent.ProfileLoaded, ProfileLoaded);
		}

		private async Task CreateClan(Session session, System.Threading.CancellationToken ct)
		{
			await CreateUserObjectAsync(session, ct);
		}

		private void ProfileLoaded(object sender, ProfileEventArgs e)
		{
			// Clients ignore the event; only the server creates the clan object.
			if(!World.IsServer())
			{
				return;
			}

			// The handler returns before creation finishes, and the profile's cancellation token
			// is passed through to stop it.
			MoreAsync.FireAndForgetTask(CreateClan(e.Profile.Session, e.Profile.CancellationToken));
		}
	}

	public static class ClanManagerExtensions
	{
		public static ClanManager GetClan(this World world) => world.GetGlobalComponent<ClanManager>();
	}
}
