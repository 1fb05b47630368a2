namespace DataBase
{
    using System;

    /// <summary>
    /// One worker character. type is an attribute name of Define.attrNameTbl; param_type is a
    /// Parameter.TemotteType.
    /// </summary>
    [Serializable]
    public class MstCharacter
    {
        public int character_id;
        public string name;
        public string nickname;
        public string rarity;
        public string type;
        public int param_type;
        public int prio_dir;
        public int prio_dist;
        public string msgget;
        public string command_talk;
    }

    [Serializable]
    public class MstForge
    {
        public int forge_id;
        public int type;
        public int forge_level;
        public int forge_required_exp;
    }

    /// <summary>
    /// A character's values at one forge level; the b_ fields are the battle values.
    /// </summary>
    [Serializable]
    public class MstForgeParam
    {
        public int char_id;
        public int forge_id;
        public float hp;
        public float move;
        public float work;
        public float stamina;
        public float recovery;
        public int temotte;
        public float b_hp;
        public float b_work;
        public float b_stamina;
        public float b_recovery;
        public int b_temotte;
    }
}
