/*
 * Event object that carries a LocalProfile to its handlers; the profile is set once, in the
 * constructor.
 */
using Portal.Common;

namespace Game.Components.PlayerProfile
{
	public class PreSaveLocalEvent {
		public LocalProfile LocalProfile {
			get;
		}

		public PreSaveLocalEvent (LocalProfile localProfile)
			=> LocalProfile = localProfile;
	}
}
