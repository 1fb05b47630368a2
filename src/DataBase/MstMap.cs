namespace DataBase
{
    using System;

    /// <summary>
    /// One island (map) of a world: its look, its gachas and its towers.
    /// </summary>
    [Serializable]
    public class MstMap
    {
        public int world_id;
        public int map_id;
        public int map_idx;
        public int island_id;
        public int island_dir;
        public int ground_id;
        public int sky_r;
        public int sky_g;
        public int sky_b;
        public int bgm_no;
        public int gacha_silver;
        public int gacha_gold;
        public int tower_id;
        public int tower_max;
    }

    /// <summary>
    /// Mining and tower-building values of a map.
    /// </summary>
    [Serializable]
    public class MstMapParam
    {
        public int world_id;
        public int map_id;
        public int mine1_rate;
        public int mine2_rate;
        public int mine3_rate;
        public int mine4_rate;
        public int mine5_rate;
        public int mine_appear_max;
        public int mine_hp;
        public float mine_hit_rate;
        public float mine_big_hit_rate;
        public float dec_hp_rate;
        public int tower_calc_value;
        public float tower_calc_rate;
        public int tower_exp_1f;
    }

    /// <summary>
    /// Event started when a tower floor of a map is reached.
    /// </summary>
    [Serializable]
    public class MstEventTrigger
    {
        public int world_id;
        public int map_id;
        public int tower_no;
        public int event_type;
        public int episode_id;
    }

    /// <summary>
    /// One page of a tutorial.
    /// </summary>
    [Serializable]
    public class MstTutorial
    {
        public int tutorial_id;
        public int page_no;
        public string title;
        public string message_content;
        public string img_name;
        public int win_size;
        public float pos_x;
        public float pos_y;
        public int finger;
        public int menu;
        public int item_id;
    }

    /// <summary>
    /// One voice clip: its pack (dir_name) and its number in the pack (num).
    /// </summary>
    [Serializable]
    public class MstLoadData
    {
        public int item_id;
        public string dir_name;
        public int num;
    }
}
