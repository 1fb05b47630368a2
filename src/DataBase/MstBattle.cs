namespace DataBase
{
    using System;

    /// <summary>
    /// One battle stage of a map.
    /// </summary>
    [Serializable]
    public class MstBattleStage
    {
        public int stage_id;
        public int map_id;
        public string map_name;
        public int need_ap;
        public int wave;
        public int distance;
        public int boss_id;
        public int bonus_id;
    }

    /// <summary>
    /// An enemy that enters a stage's wave on a line at a frame.
    /// </summary>
    [Serializable]
    public class MstBattleWave
    {
        public int stage_id;
        public int wave_no;
        public int wave_condition;
        public int start_frame;
        public int line_no;
        public int enemy_id;
    }

    [Serializable]
    public class MstBoss
    {
        public int boss_id;
        public int img_id;
        public int attribute;
        public float hp;
        public float atk;
        public float def;
        public int weak;
        public int weak_num;
    }

    /// <summary>
    /// One step of a boss's move pattern.
    /// </summary>
    [Serializable]
    public class MstBossAction
    {
        public int boss_id;
        public int action_id;
        public int time;
        public int distance;
        public int rotate;
    }

    /// <summary>
    /// A treasure box a boss drops with percent chance.
    /// </summary>
    [Serializable]
    public class MstBossBonus
    {
        public int boss_id;
        public int bonus_id;
        public int percent;
        public int treasure_box;
    }

    [Serializable]
    public class MstEnemy
    {
        public int enemy_id;
        public int img_id;
        public int attribute;
        public float hp;
        public float atk;
        public float def;
        public float spd;
        public float rate;
        public int move_type;
        public int drop_rate;
        public int chest_type;
        public int bonus_id;
    }

    /// <summary>
    /// A hint shown on the continue screen.
    /// </summary>
    [Serializable]
    public class MstBattleHelp
    {
        public string help;
    }
}
