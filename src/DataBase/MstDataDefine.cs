namespace DataBase
{
    /// <summary>
    /// Item categories of the shop (ShopItemIcon's button rules).
    /// </summary>
    public class MstDataDefine
    {
        public const int MST_ITEM_CATEGORY_RECAST = 1;                  // consumables (recovery drink, roulette ticket, AP drink)
        public const int MST_ITEM_CATEGORY_SALE = 17;                   // boost, once a day
        public const int MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_BP = 18;
        public const int MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_1BP = 19;
        public const int MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_2BP = 20;
        public const int MST_ITEM_CATEGORY_MAXUP_BP = 21;               // BP max +1, up to 5
    }
}
