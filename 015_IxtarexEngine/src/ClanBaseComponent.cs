/*
 * User component for clan features. It counts as connected while a Session exists, and sets its
 * manager to the world's clan manager before base creation runs.
 */
using EngineOnline.Engine;
namespace Ixtarex.Engine
{
	[Component("Online Platform/Social/Clan Base", true)]
	public class ClanBaseComponent : UserComponentBase
	{
		public bool IsConnected => Session != null;

		protected override void OnCreate()
		{
			Manager = this.World.GetClan();
			base.OnCreate();
		}
	}
}
