namespace SE
{
    /// <summary>
    /// Define's item types and item ids under the names ResultGetItemIcon uses.
    /// </summary>
    public class Item
    {
        public enum ItemType
        {
            RECOVERY_ITEM = Define.ITEM_TYPE_ITEM,
            PART_WATER = Define.ITEM_TYPE_GAME_JEWEL,
            CHIP_SPIRIT = Define.ITEM_TYPE_MATERIAL,
            MAIN_GEM = Define.ITEM_TYPE_ORB,
        }

        /// <summary>
        /// Ids of the RECOVERY_ITEM items.
        /// </summary>
        public enum ItemId
        {
            RECOVERY_ITEM_ETHER = Define.ITEM.EXP_POTION,
            RECOVERY_ITEM_STAMINA_TICKET = Define.ITEM.SPIN,
            RECOVERY_ITEM_AP = Define.ITEM.AP_POTION,
        }
    }
}
