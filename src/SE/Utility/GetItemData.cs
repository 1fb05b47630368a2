namespace SE.Utility
{
    /// <summary>
    /// An item won in battle, listed on the result screen. treasure_type is the kind of box it
    /// came in.
    /// </summary>
    public class GetItemData
    {
        public int idx;
        public int treasure_type;
        public int item_type;
        public int item_id;
        public int item_num;
    }
}
