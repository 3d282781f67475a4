/*
 * Holds a token reward's current and former quantities, accumulated unscaled; reading them scales
 * them through IapPlayerBonus at the player's level (1 without a profile) unless scaling is off.
 */
using Game.Data;
using Game.Components.PlayerProfile;

namespace Game.Components.CRM {
public struct BundleItem
{
	public Token Token;
	private int baseQuantity, baseOldQuantity;
	private bool applyScaling;
	public int Quantity => applyScaling ? IapPlayerBonus.GetTokenScaled(Token, GetPlayerLevel(), baseQuantity) : baseQuantity;
	public int OldQuantity => applyScaling ? IapPlayerBonus.GetTokenScaled(Token, GetPlayerLevel(), baseOldQuantity) : baseOldQuantity;
	public bool HasBonusQuantity => BonusQuantity > 0;
	public int BonusQuantity => Quantity - OldQuantity;
	public float BonusQuantityPercent => 100f * BonusQuantity / (float) OldQuantity;

	private int GetPlayerLevel() => GameDll.World.GetPlayerProfile()?.Level ?? 1;

	public BundleItem(Token tok, int qty, int oldQty = -1, bool applyScaling = true)
	{
		this.Token = tok;
		baseQuantity = baseOldQuantity = 0;
		this.applyScaling = applyScaling;

		AddQuantity(qty, oldQty);
	}

	public void AddQuantity(int qty, int oldQty)
	{
		baseQuantity += qty;
		// An old quantity of zero or less falls back to qty; unscaled, qty 100 with oldQty 80
		// gives a bonus of 20, which is 25%.
		baseOldQuantity += oldQty > 0 ? oldQty : qty;
	}
}
}
