namespace DataBase
{
    using SE.Extensions;
    using System;
    using UnityEngine;

    /// <summary>
    /// Shop row. The JSON carries the sale window as strings; OnAfterDeserialize fills the
    /// "_"-suffixed DateTimes from them, as UsrEntry does.
    /// </summary>
    [Serializable]
    public class MstShop : ISerializationCallbackReceiver
    {
        public int shop_id;
        public string sell_start_date;
        public string sell_end_date;
        public DateTime sell_start_date_;
        public DateTime sell_end_date_;

        public void OnAfterDeserialize()
        {
            if(!CSharpExtensions.IsNullOrEmpty(this.sell_start_date))
            {
                this.sell_start_date_ = DateTime.Parse(this.sell_start_date);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.sell_end_date))
            {
                this.sell_end_date_ = DateTime.Parse(this.sell_end_date);
            }
        }

        public void OnBeforeSerialize()
        {
        }
    }

    /// <summary>
    /// Jewel pack sold for real money; social_money_shop_id is 1-based against
    /// purchasedata_class.skus_android, context2 is the pack's name.
    /// </summary>
    [Serializable]
    public class MstSocialMoneyShop
    {
        public int social_money_shop_id;
        public string product_id;
        public string context2;
    }

    /// <summary>
    /// Login bonus of the standard_days-th login.
    /// </summary>
    [Serializable]
    public class MstLogin
    {
        public int standard_days;
        public int bonus_id;
    }

    /// <summary>
    /// One item of a bonus; bonus_flag is the item type (Define.ITEM_TYPE).
    /// </summary>
    [Serializable]
    public class MstBonus
    {
        public int bonus_id;
        public int bonus_flag;
        public int bonus_item_id;
        public int bonus_item_num;
    }

    /// <summary>
    /// Crane gacha: its price and the weights of its ten prizes.
    /// </summary>
    [Serializable]
    public class MstGacha
    {
        public int gacha_id;
        public int cost_type;
        public int spend_amount;
        public string gacha_content;
        public float item_id1_rate;
        public float item_id2_rate;
        public float item_id3_rate;
        public float item_id4_rate;
        public float item_id5_rate;
        public float item_id6_rate;
        public float item_id7_rate;
        public float item_id8_rate;
        public float item_id9_rate;
        public float item_id10_rate;
    }

    /// <summary>
    /// A prize of the roulette.
    /// </summary>
    [Serializable]
    public class MstGachaItem
    {
        public int gacha_item_id;
        public int item_type;
        public int item_id;
        public int gacha_output_num;
    }
}
