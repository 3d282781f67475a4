/*
 * Works out whether an unlockable is open, taking inventory and progression from the world when
 * one is given; the level check runs before the progression check.
 */
using Ixtarex.Engine;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;

namespace Game.Data.Generic.Extensions
{
	public static class UnlockableExtensions
	{
		public static bool IsUnlocked(this ELockState self) => self == ELockState.Unlocked;
		public static bool IsUnlocked(this IUnlockable self, World world) => self.LockState(world).IsUnlocked();

		public static ELockState LockState(this IUnlockable self, World world)
		{
			return self.LockState(world?.GetInventory(), world?.GetPlayerProgression());
		}

		public static ELockState LockState(this IUnlockable self, InventoryComponent inventory, PlayerProgressionComponent progression)
		{
			if (self != null)
			{
				// Skipped when there is no unlock token or no inventory; for example, UnlockLevel
				// 5 with 3 of the token gives LockedByLevel.
				if (self.UnlockToken != null && inventory != null && inventory.GetToken(self.UnlockToken) < self.UnlockLevel)
					return ELockState.LockedByLevel;

				// Applies only to tokens with car info: a rank one below the data's MinRank, such
				// as 0 for MinRank 1, counts as locked.
				if (self is Token token
				    && progression?.GetCarInfo(token) is PlayerProgressionComponent.CarInfo carInfo
				    && carInfo.Rank == carInfo.Data.MinRank - 1)
					return ELockState.LockedByProgression;

				return ELockState.Unlocked;
			}

			// A null unlockable counts as locked by level.
			return ELockState.LockedByLevel;
		}
	}
}
