/*
 * Supplies display names and descriptions for unlocked items from two fixed tables keyed by id,
 * and a struct pairing an id with an amount.
 */
using System.Collections.Generic;

namespace Owlboy
{
    public struct UnlockedItem
    {
        public int amount;
        public UnlockedItemID id;

        public UnlockedItem(UnlockedItemID id, int amount)
        {
            this.id = id;
            this.amount = amount;
        }
    }
	
	public static class UnlockedItems
	{
		static readonly Dictionary<UnlockedItemID, string> names = new Dictionary<UnlockedItemID, string>() {
			{UnlockedItemID.GoldenCoin, "Golden Coin" },
			{UnlockedItemID.AlphonseCooldownReduction, "Turbo exhaust" },
			{UnlockedItemID.GeddyRange, "Pistol Scope" },
			{UnlockedItemID.SpectreCloak, "Spectre Cloak" }
		};
		static readonly Dictionary<UnlockedItemID, string> descriptions = new Dictionary<UnlockedItemID, string>() {
			{UnlockedItemID.GoldenCoin, "A golden coin with an owl emblem on it." },
			{UnlockedItemID.AlphonseCooldownReduction, "Reduces the time Alphonse's shotgun takes to cool down between shots."},
			{UnlockedItemID.GeddyRange, "Increases the range of Geddy's pistol." },
			{UnlockedItemID.SpectreCloak, "A mysterious cloak with a spectral sheen." }
		};

		public static string GetName(UnlockedItemID id)
		{
			// Indexing throws KeyNotFoundException for an id missing from the table, so every id
			// needs an entry in both names and descriptions.
			return names[id];
		}
		public static string GetDescription(UnlockedItemID id)
		{
			return descriptions[id];
		}
	}
}
