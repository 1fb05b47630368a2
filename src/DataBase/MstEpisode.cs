namespace DataBase
{
    using SE.Extensions;
    using System;
    using UnityEngine;

    /// <summary>
    /// A row shown from start_date_ until end_date_. The JSON carries the dates as strings;
    /// OnAfterDeserialize fills the DateTimes from them, as UsrEntry does.
    /// </summary>
    [Serializable]
    public class MstPeriod : ISerializationCallbackReceiver
    {
        public string start_date;
        public string end_date;
        public DateTime start_date_;
        public DateTime end_date_;

        public void OnAfterDeserialize()
        {
            if(!CSharpExtensions.IsNullOrEmpty(this.start_date))
            {
                this.start_date_ = DateTime.Parse(this.start_date);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.end_date))
            {
                this.end_date_ = DateTime.Parse(this.end_date);
            }
        }

        public void OnBeforeSerialize()
        {
        }
    }

    /// <summary>
    /// Terms text, dated.
    /// </summary>
    [Serializable]
    public class MstPolicy : MstPeriod
    {
        public int policy_id;
        public string message_content;
    }

    /// <summary>
    /// Privacy text, dated.
    /// </summary>
    [Serializable]
    public class MstPrivacy : MstPeriod
    {
        public string message_content;
    }

    /// <summary>
    /// Side episode, dated, with the conditions that open it (read by
    /// SE.Utility.Exepisode).
    /// </summary>
    [Serializable]
    public class MstExepisode : MstPeriod
    {
        public int episode_id;
        public int special_condition;
        public int need_character_condition;
        public int need_character1;
        public int need_character2;
        public int need_character3;
        public int reach_stage;
        public int reach_tower;
        public int character1;
        public int level_type1;
        public int level1;
        public int character2;
        public int level_type2;
        public int level2;
        public int character3;
        public int level_type3;
        public int level3;
    }

    [Serializable]
    public class MstEpisode
    {
        public int episode_id;
    }
}
