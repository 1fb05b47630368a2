namespace SE.Utility
{
	using System.Collections.Generic;
	using DataBase;

	/// <summary>
	/// Bonuses of the master (MstBonus): a bonus id gives one item per row, of type bonus_flag
	/// (Define.ITEM_TYPE), id bonus_item_id and count bonus_item_num.
	/// </summary>
	public static class mstBonusUtil
	{
		/// <summary>
		/// The rows of one bonus, in master order.
		/// </summary>
		public static List<MstBonus> getBonusDataByBonusId(int bonus_id)
		{
			return new List<MstBonus>(Parameter.Instance.GetBonusList(bonus_id));
		}

		/// <summary>
		/// How many of its item a row gives.
		/// </summary>
		public static int getCalcBonusNum(MstBonus mstBonus)
		{
			return mstBonus.bonus_item_num;
		}

		public static string getBonusStringByMstBonus(MstBonus mstBonus)
		{
			return getBonusStringByItemType(mstBonus.bonus_flag, mstBonus.bonus_item_id);
		}

		/// <summary>
		/// The item's name as the roulette and the login bonus show it; empty for an item they don't
		/// name.
		/// </summary>
		public static string getBonusStringByItemType(int item_type, int item_id)
		{
			switch(item_type)
			{
				case (int)Define.ITEM_TYPE.CONSUME:
					switch(item_id)
					{
						case Define.ITEM.EXP_POTION:
							return "回復薬";
						case Define.ITEM.SPIN:
							return "ルーレットチケット";
						case Define.ITEM.AP_POTION:
							return "AP回復薬";
					}
					break;
				case Define.ITEM_TYPE_SOCIAL_JEWEL:
				case (int)Define.ITEM_TYPE.RECAST_KEY:
					return "ジュエル";
				case (int)Define.ITEM_TYPE.MAT:
					return "資材";
				case (int)Define.ITEM_TYPE.ORB:
					return "成長のカギ";
			}
			return string.Empty;
		}
	}
}
