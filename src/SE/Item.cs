namespace SE
{
    /// <summary>
    /// Item types and item ids as the server's records number them (see Define.ITEM_TYPE_*).
    /// </summary>
    public class Item
    {
        public enum ItemType
        {
            RECOVERY_ITEM = 1,      // consumables
            PART_WATER = 14,        // jewels
            CHIP_SPIRIT = 15,       // material
            MAIN_GEM = 16,          // orbs (growth keys)
        }

        /// <summary>
        /// Ids of the RECOVERY_ITEM items.
        /// </summary>
        public enum ItemId
        {
            RECOVERY_ITEM_ETHER = 1,            // recovery drink
            RECOVERY_ITEM_STAMINA_TICKET = 2,   // roulette ticket
            RECOVERY_ITEM_AP = 3,               // AP drink
        }
    }
}
