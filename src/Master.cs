/*
 * Holds static master-data tables as arrays, looks records up in them, and defines the plain
 * record classes whose constructors set their defaults. Each Find method scans its table from the
 * front and returns the first record whose key matches, or null when none does, so duplicate keys
 * resolve to the earliest entry. The tables start null and must be assigned before any lookup,
 * because a foreach over a null array throws. MineMaster also rolls random drops from its own rate
 * fields.
 */
using System;
using UnityEngine;

/////////////////////////////////////////////////////////////////////////

public class Master{
	public static ServentMaster[]					servent_master = null;						// シェントマスタ
	public static ServentLvLimitExpMaster[]			servent_lv_limit_exp_master = null;			// シェントレベルリミット用経験値マスタ
	public static ServentGrowthExpMaster[]			servent_growth_exp_master = null;			// シェント成長用経験値マスタ
	public static ServentTemotteExpMaster[]			servent_temotte_exp_master = null;			// シェント手持ち用経験値マスタ
	public static MapMaster[]						map_master = null;							// マップマスタ
	public static TowerMaster[]						tower_master = null;						// タワーマスタ
	public static TowerExtensionMaster[]			tower_extension_master = null;				// タワー拡張マスタ
	public static TemotteMaster[]					temotte_master = null;						// 手持ちマスタ
	public static MineMaster[]						mine_master = null;							// 採掘ポイントマスタ


///////////////////////////////////////////////////////////
	// マップマスタ検索
	public static MapMaster FindMapMaster(int map_id)
	{
		// Linear scan, so cost grows with the table. Example: ids {3, 5, 5} and map_id 5 return
		// the second element.
		foreach (MapMaster rec in map_master) {
			if (rec.id == map_id) {
				return rec;
			}
		}
		return null;
	}
///////////////////////////////////////////////////////////
	// タワーマスタ検索
	public static TowerMaster FindTowerMaster(int tower_id)
	{
		foreach (TowerMaster rec in tower_master) {
			if (rec.id == tower_id) {
				return rec;
			}
		}
		return null;
	}

///////////////////////////////////////////////////////////
	// タワー拡張マスタ検索
	public static TowerExtensionMaster FindTowerExtensionMaster(int island_id, int tower_num)
	{
		foreach (TowerExtensionMaster rec in tower_extension_master) {
			// Both keys must match, and the island_id argument is compared against the record's
			// map_id field. Example: (2, 3) returns the first record with map_id 2 and tower_num
			// 3.
			if (rec.map_id == island_id && rec.tower_num == tower_num) {
				return rec;
			}
		}
		return null;
	}

///////////////////////////////////////////////////////////
	// 採掘箇所マスタ検索
	public static MineMaster FindMineMaster(int mine_id)
	{
		foreach (MineMaster rec in mine_master) {
			if (rec.id == mine_id) {
				return rec;
			}
		}
		return null;
	}


	// サーヴェントマスタ検索
	public static ServentMaster FindServentMaster(int id) {
		foreach (ServentMaster rec in servent_master) {
			if (rec.id == id) {
				return rec;
			}
		}
		return null;
	}
};


/////////////////////////////////////////////////////////////////////////
// マップ情報
public class MapMaster {
	/// <summary>
	/// Capacity of both mine appearance arrays; they are allocated at this size whatever
	/// mine_appear_max holds.
	/// </summary>
	public const int	MINE_APPEAR_MAX	= 10;

	public int		id;
	public string	name;
	public int		tower_max;
	public int		tower_id;
	public int		ground_id;
	public int		image_id;
	public int		bgm_id;
	public bool		is_dir;
	public int		mine_sync_max;
	public int		mine_appear_max;
	public int[]	mine_appear_id;
	public int[]	mine_appear_rate;

	public MapMaster() {
		id = 0;
		tower_max = 0;
		tower_id = 0;
		ground_id = 0;
		image_id = 0;
		bgm_id = 0;
		is_dir = false;
		mine_sync_max = 0;
		mine_appear_max = 0;
		mine_appear_id = new int[MINE_APPEAR_MAX];
		mine_appear_rate = new int[MINE_APPEAR_MAX];
	}
}

/////////////////////////////////////////////////////////////////////////
// タワー情報
public class TowerMaster {
	public int		id;

	public TowerMaster() {
		id = 0;
	}
}


/////////////////////////////////////////////////////////////////////////
// タワー拡張情報
public class TowerExtensionMaster {
	public int		map_id;
	public int		tower_num;
	public int		exp;
	public int		clear_episode_id;

	public TowerExtensionMaster() {
		map_id = 0;
		tower_num = 0;
		exp = -1;
		clear_episode_id = 0;
	}
}

/////////////////////////////////////////////////////////////////////////
// 手持ち情報
public class TemotteMaster {
	public int			id;

	public TemotteMaster() {
		id = 0;
	}

}


/////////////////////////////////////////////////////////////////////////
// 採掘箇所情報
public class MineMaster {
	/// <summary>
	/// Slot count of out_mat_amount and out_mat_rate; GetOutMaterialNum walks exactly this many.
	/// </summary>
	public const int	OUT_MAT_MAX	=	5;
	public int		id;
	public int		attribute;
	public int		durable_value;
	public int		out_mat_id;
	public int		out_red_mat_rate;
	public int		out_hit_mat_rate;
	public int[]	out_mat_amount;
	public int[]	out_mat_rate;

	public MineMaster()
	{
		id = 0;
		attribute = 0;
		durable_value = 0;
		out_mat_id = 0;
		out_red_mat_rate = 0;
		out_hit_mat_rate = 0;
		out_mat_amount = new int[OUT_MAT_MAX];
		out_mat_rate = new int[OUT_MAT_MAX];
	}

	/// <summary>
	/// Rolls an integer in 0..99999, since Range with int arguments excludes the upper bound, and
	/// splits it into bands: [0, out_red_mat_rate) gives RED, the next out_hit_mat_rate values give
	/// HIT, and anything higher gives out_mat_id. Example: red 500, hit 1500 and roll 1200 fall in
	/// [500, 2000), so HIT is returned.
	/// </summary>
	public int GetOutMaterialId()
	{
		int rate = 0;
		rate = UnityEngine.Random.Range(0, 100000);
		if(0 <= rate && rate < out_red_mat_rate) {
			return (int)SE.MASTER_DATA.MATERIAL.RED;
		}
		if(out_red_mat_rate <= rate && rate < out_red_mat_rate + out_hit_mat_rate) {
			return (int)SE.MASTER_DATA.MATERIAL.HIT;
		}
		return out_mat_id;
	}

	/// <summary>
	/// Draws an integer in [0, OUT_MAT_MAX) and walks out_mat_rate as consecutive cumulative bands,
	/// returning the amount of the slot whose band holds the draw, or 0 if the bands end first.
	/// Example: rates {2, 3, 0, 0, 0} give bands [0,2) and [2,5), so a draw of 3 returns
	/// out_mat_amount[1].
	/// </summary>
	public int GetOutMaterialNum()
	{
		int no = 0;
		int start = 0;
		int end   = 0;
		int rate = 0;
		rate = UnityEngine.Random.Range(0, OUT_MAT_MAX);
		for(no=0; no<OUT_MAT_MAX; no++) {
			// start takes the previous slot's end, so bands never overlap and a zero rate gives an
			// empty band that is skipped.
			start  = end;
			end   += out_mat_rate[no];
			if(start <= rate && rate < end) {
				return out_mat_amount[no];
			}
		}
		return 0;
	}

};

/// <summary>
/// Lets Unity's serializer store and show instances of this class.
/// </summary>
[System.Serializable]
// サーヴェントマスタ情報
public class ServentMaster {
	public int			id;
	public string		name;
	public string		second_name;
	public int			rarity;
	public int			attribute;
	public int 			move_speed;
	public int 			work_speed;
	public int 			vitality_speed;
	public int 			recovery_speed;
	public int			temotte_max;
	public string		prof_text;
	public int			lv_limit_group_id;
	public int			priority_direction;
	public int			priority_distance;

	public ServentMaster() {
		id = 0;
		name = string.Empty;
		second_name = string.Empty;
		// rarity and attribute default to 1; every other numeric field defaults to 0.
		rarity = 1;
		attribute = 1;
		move_speed = 0;
		work_speed = 0;
		vitality_speed = 0;
		recovery_speed = 0;
		temotte_max = 0;
		prof_text = string.Empty;
		lv_limit_group_id = 0;
		priority_direction = 0;
		priority_distance = 0;
	}
};

// サーヴェントLVリミット用経験値情報
public class ServentLvLimitExpMaster {
	public int			group_id;
	public int			stage;
	public int			lv_max;
	public int			orb_amount;

	public ServentLvLimitExpMaster() {
		group_id = 0;
		stage = 0;
		lv_max = 0;
		orb_amount = 0;
	}
};

// サーヴェント成長用経験値情報
public class ServentGrowthExpMaster {
	public int			lv_limit_group_id;
	public int			lv;
	public int			move_speed_value;
	public int			work_speed_value;
	public int			physical_value;
	public int			recovery_speed_value;
	public int			move_speed_mat_amount;
	public int			work_speed_mat_amount;
	public int			physical_mat_amount;
	public int			recovery_speed_mat_amount;

	public ServentGrowthExpMaster() {
		lv_limit_group_id = 0;
		lv = 0;
		move_speed_value = 0;
		work_speed_value = 0;
		physical_value = 0;
		recovery_speed_value = 0;
		move_speed_mat_amount = 0;
		work_speed_mat_amount = 0;
		physical_mat_amount = 0;
		recovery_speed_mat_amount = 0;
	}
};

// サーヴェント手持ち用経験値情報
public class ServentTemotteExpMaster {
	public int			lv_limit_group_id;
	public int			lv;
	public int			amount;

	public ServentTemotteExpMaster() {
		lv_limit_group_id = 0;
		lv = 0;
		amount = 0;
	}
};

/////////////////////////////////////////////////////////////////////////
// gacha_master.csvガチャマスタ情報
public class GachaMaster{
	public int id;										// id
	public int[] servent_id;

	public GachaMaster(){
		id = 0;
		// servent_id stays null until assigned, so it must be allocated or checked before
		// indexing.
		servent_id = null;
	}
};
