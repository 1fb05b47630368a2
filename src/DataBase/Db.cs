/*
 * Holds serializable record classes that mirror server rows, plus response classes derived from
 * DB_Result that group those records into arrays for each API reply. Unity's serializer fills the
 * public fields by name. After that, UsrEntry, UsrPlayer and usr_battle_log use OnAfterDeserialize
 * to turn text fields into DateTime, double or long companion fields. UsrPlayer.Update and
 * UsrBattleMap.Update merge a newer record into an existing one only when their keys match, so a
 * held copy is refreshed in place.
 */
namespace DataBase
{
    using SE.Extensions;
    using System;
    using System.Globalization;
    using UnityEngine;

    [Serializable]
    public class UsrEntry : ISerializationCallbackReceiver
    {
        public int user_id;
        public string social_id;
        public string mail_address;
        public string password;
        public string user_name;
        public short tutorial_id;
        public string tutorial_flag_list;
        public int game_money;
        public int social_money;
        public int game_orb;
        public int game_jewel;
        public int social_jewel;
        public int irregular_login_count;
        /// <summary>
        /// Filled from game_material_ after deserialization. If that text is null or empty, this
        /// keeps whatever the serializer wrote here.
        /// </summary>
        public double game_material;
        public int bp;
        public int bp_max;
        public int world_id;
        public int island_id_max;
        public int island_id;
        public int tower_num;
        public int transfer_version_info;
        /// <summary>
        /// In this class, the DateTime fields ending in an underscore are set only by
        /// OnAfterDeserialize, from the string field of the same name. A field whose string is null
        /// or empty keeps its previous value, which is DateTime.MinValue on a fresh instance.
        /// </summary>
        public DateTime last_bp_edit_;
        public DateTime last_login_;
        public short normal_login_count;
        public short mobile_flag;
        public short test_terminal;
        public string last_call_api;
        public short gender;
        public short age;
        public DateTime birthday_;
        public int buy_money;
        public DateTime last_buy_date_;
        public DateTime boost_start_date_;
        public DateTime area_change1_start_date_;
        public DateTime area_change2_start_date_;
        public DateTime area_change3_start_date_;
        public int area_change1_char;
        public int area_change2_char;
        public int area_change3_char;
        public short server_up_flag;
        /// <summary>
        /// Text form of game_material. Here the underscore is on the string, the reverse of the
        /// date fields above.
        /// </summary>
        public string game_material_;
        public short invalid;
        public DateTime created_;
        public DateTime modified_;
        /// <summary>
        /// Raw text from the payload. last_country_edit, guild_bbs_count and country_bbs_count have
        /// no parsed counterpart and are only available as strings.
        /// </summary>
        public string last_bp_edit;
        public string last_login;
        public string last_country_edit;
        public string birthday;
        public string last_buy_date;
        public string guild_bbs_count;
        public string country_bbs_count;
        public string boost_start_date;
        public string area_change1_start_date;
        public string area_change2_start_date;
        public string area_change3_start_date;
        public string created;
        public string modified;

        /// <summary>
        /// Runs after the serializer has written the fields. Each non-empty date string goes
        /// through DateTime.Parse with the current culture, which throws FormatException on text it
        /// cannot read. One malformed date therefore stops every conversion after it, and the order
        /// of the checks decides which fields are already converted when that happens. Only
        /// birthday is guarded by TryParse.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if(!CSharpExtensions.IsNullOrEmpty(this.last_login))
            {
                this.last_login_ = DateTime.Parse(this.last_login);
            }
            // A malformed birthday leaves birthday_ unchanged instead of throwing. When TryParse
            // succeeds, the same text is parsed again with the same culture, so it gives the same
            // value and parsed itself is not used.
            if( this.birthday != null && this.birthday.IsNullOrEmpty() == false )
            {
                DateTime parsed;
                if( DateTime.TryParse( this.birthday, out parsed ) == true )
                {
                    this.birthday_ = DateTime.Parse( this.birthday );
                }
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.last_bp_edit))
            {
                this.last_bp_edit_ = DateTime.Parse(this.last_bp_edit);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.boost_start_date))
            {
                this.boost_start_date_ = DateTime.Parse(this.boost_start_date);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.area_change1_start_date))
            {
                this.area_change1_start_date_ = DateTime.Parse(this.area_change1_start_date);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.area_change2_start_date))
            {
                this.area_change2_start_date_ = DateTime.Parse(this.area_change2_start_date);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.area_change3_start_date))
            {
                this.area_change3_start_date_ = DateTime.Parse(this.area_change3_start_date);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.last_buy_date))
            {
                this.last_buy_date_ = DateTime.Parse(this.last_buy_date);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.created))
            {
                this.created_ = DateTime.Parse(this.created);
            }
            if(!CSharpExtensions.IsNullOrEmpty(this.modified))
            {
                this.modified_ = DateTime.Parse(this.modified);
            }
            // Parsing uses the invariant culture, so the server's dot decimal separator is read
            // the same on every device.
            if(!CSharpExtensions.IsNullOrEmpty(this.game_material_))
            {
                this.game_material = double.Parse(this.game_material_, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Empty, so serializing writes the string fields as they stand. Later changes to the
        /// DateTime fields or to game_material are not carried back into their text forms.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }
    }

    [Serializable]
    public class UsrOption
    {
        public int user_id;
        public int bgm_volume;
        public int se_volume;
        public int voice_volume;
        public short push_disable;
        public short scroll_button;
        public short facebook_disable;
        public short twitter_disable;
        public short stp_disable;
        public short safe_disable;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class UsrPlayer : ISerializationCallbackReceiver
    {
        public int player_id;
        public int user_id;
        public int character_id;
        public float hp;
        public float hp_max;
        public short cont_ad;
        public int max_level_num;
        public short move_level;
        public short work_level;
        public short stamina_level;
        public short recovery_level;
        public short temo_level;
        public short temo_count;
        public short temo_max_count;
        public float move_offset;
        public float work_offset;
        public float stamina_offset;
        public float recovery_offset;
        public short temo_offset;
        public string temo_recovery_date;
        /// <summary>
        /// Set from temo_recovery_date by OnAfterDeserialize, or copied from another record by
        /// Update.
        /// </summary>
        public DateTime temo_recovery_date_;
        public short change_flag;
        public short server_up_flag;
        public bool command_enabled;
        public bool is_tired;
        public bool is_attribute_match;
        public short invalid;
        public DateTime created;
        public DateTime modified;

        /// <summary>
        /// When both records share a player_id, refreshes this one from data and returns true;
        /// otherwise changes nothing and returns false. temo_count, temo_max_count, change_flag,
        /// is_tired, is_attribute_match and the temo_recovery_date string are not copied, so they
        /// keep their local values. A null data throws NullReferenceException at the id check.
        /// </summary>
        public bool Update(UsrPlayer data)
        {
            if(this.player_id != data.player_id)
            {
                return false;
            }
            this.user_id = data.user_id;
            this.character_id = data.character_id;
            this.hp = data.hp;
            this.hp_max = data.hp_max;
            this.cont_ad = data.cont_ad;
            this.max_level_num = data.max_level_num;
            this.move_level = data.move_level;
            this.work_level = data.work_level;
            this.stamina_level = data.stamina_level;
            this.recovery_level = data.recovery_level;
            this.temo_level = data.temo_level;
            this.move_offset = data.move_offset;
            this.work_offset = data.work_offset;
            this.stamina_offset = data.stamina_offset;
            this.recovery_offset = data.recovery_offset;
            this.temo_offset = data.temo_offset;
            // Copies the parsed date, not its text, so afterwards temo_recovery_date and
            // temo_recovery_date_ can disagree.
            this.temo_recovery_date_ = data.temo_recovery_date_;
            this.server_up_flag = data.server_up_flag;
            this.command_enabled = data.command_enabled;
            this.invalid = data.invalid;
            this.created = data.created;
            this.modified = data.modified;
            return true;
        }

        /// <summary>
        /// Unlike UsrEntry, a date that fails to parse is caught and logged with Debug.Log instead
        /// of thrown. temo_recovery_date_ then keeps its previous value.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if(!CSharpExtensions.IsNullOrEmpty(this.temo_recovery_date))
            {
                try
                {
                    this.temo_recovery_date_ = DateTime.Parse(this.temo_recovery_date);
                }
                catch(Exception exception)
                {
                    Debug.Log(exception);
                }
            }
        }

        public void OnBeforeSerialize()
        {
        }
    }

    [Serializable]
    public class UsrFormation
    {
        public int user_id;
        public int form_id;
        public int status;
        public int player_id_1;
        public int player_id_2;
        public int player_id_3;
        public int player_id_4;
        public int player_id_5;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class UsrItem
    {
        public int user_id;
        public int item_id;
        public int item_num;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class UsrShop
    {
        public int user_id;
        public int shop_id;
        public int count;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class UsrCollection
    {
        public int user_id;
        public byte item_type;
        public int item_id;
        public int new_flag;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class UsrStageRecord
    {
        public int user_id;
        public int gamemode;
        public int map_id;
        public int stage_id;
        public short clear;
        public int param1;
        public int param2;
        public int param3;
        public short item_type1;
        public int item_id1;
        public short item_type2;
        public int item_id2;
        public short item_type3;
        public int item_id3;
        public short item_type4;
        public int item_id4;
        public short item_type5;
        public int item_id5;
        public short item_type6;
        public int item_id6;
    }

    [Serializable]
    public class UsrMap
    {
        public int island_id;
        public int tower_num;
        public int mines_id01;
        public int mines_id02;
        public int mines_id03;
        public int mines_id04;
        public int mines_id05;
        public int mines_id06;
        public int mines_id07;
        public int mines_id08;
        public int mines_id09;
        public int mines_id10;
        public int mines_id11;
        public int mines_id12;
        public int mines_id13;
        public int mines_id14;
        public int mines_id15;
        public int mines_id16;
        public int mines_id17;
        public int mines_id18;
        public int mines_id19;
        public int mines_id20;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class UsrExepisode
    {
        public int user_id;
        public int episode_id;
        public int new_flag;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class UsrBattleMap
    {
        public int user_id;
        public int world_id;
        public int map_id;
        public int stage_clear;

        public void DataConversion()
        {
        }

        /// <summary>
        /// Matches on map_id only. world_id is copied, not compared, so two records with the same
        /// map_id in different worlds are treated as the same entry. On a mismatch it returns false
        /// and changes nothing.
        /// </summary>
        public bool Update(UsrBattleMap data)
        {
            if(this.map_id != data.map_id)
            {
                return false;
            }
            this.user_id = data.user_id;
            this.world_id = data.world_id;
            this.map_id = data.map_id;
            this.stage_clear = data.stage_clear;
            return true;
        }
    }

    [Serializable]
    public class UsrMail
    {
        /// <summary>
        /// received_system_mail_id is a double, so integer ids stay exact only up to 2^53.
        /// </summary>
        public double received_system_mail_id;
        public int user_id;
        /// <summary>
        /// No callback here, so nothing in this class turns payload text into these DateTime
        /// fields.
        /// </summary>
        public DateTime received_date;
        public string message_str;
        public int received_bonus_id;
        public int item_type;
        public int item_id;
        public int item_num;
        public byte received_flag;
        public byte importance_flag;
        public byte invalid;
        public DateTime created;
        public DateTime modified;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class usr_stage_record
    {
        public int user_id;
        public int stage_id;
        public int area_id;
        public byte rank_type;
        public DateTime rank_date;
        public int player_id;
        public int rank_val;
        public byte invalid;
        public DateTime created;
        public DateTime modified;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class usr_battle_log : ISerializationCallbackReceiver
    {
        /// <summary>
        /// battle_log_id_ and lobby_id_ are longs parsed from the string fields. Ids beyond the int
        /// range, such as 3000000000, still fit.
        /// </summary>
        public long battle_log_id_;
        public string battle_log_id;
        public long lobby_id_;
        public string lobby_id;
        public int user_id1;
        public int player_id1;
        public int character_id1;
        public int user_id2;
        public int player_id2;
        public int character_id2;
        public int user_id3;
        public int player_id3;
        public int character_id3;
        public int stage_id;
        public int area_id;
        public int assist_user_id1;
        public int assist_user_id2;
        public int assist_user_id3;
        public int friend_point_gain;
        public DateTime fight_enter_date;
        public DateTime fight_end_date;
        public byte opponent_type;
        public byte opponent_npc_flag;
        public int opponent_user_id1;
        public int opponent_player_id1;
        public int opponent_character_id1;
        public string opponent_user_name1;
        public int opponent_user_id2;
        public int opponent_player_id2;
        public int opponent_character_id2;
        public string opponent_user_name2;
        public int opponent_user_id3;
        public int opponent_player_id3;
        public int opponent_character_id3;
        public string opponent_user_name3;
        public byte fight_result;
        public byte invalid;
        public DateTime created;
        public DateTime modified;

        public void DataConversion()
        {
        }

        /// <summary>
        /// Reads Length directly, so a null id string throws NullReferenceException. An empty
        /// string leaves the long at its previous value, 0 on a fresh instance. long.Parse throws
        /// on text that is not an integer or is outside the long range. A failed battle_log_id
        /// stops lobby_id from being parsed.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if(this.battle_log_id.Length > 0)
            {
                this.battle_log_id_ = long.Parse(this.battle_log_id);
            }
            if(this.lobby_id.Length > 0)
            {
                this.lobby_id_ = long.Parse(this.lobby_id);
            }
        }

        public void OnBeforeSerialize()
        {
        }
    }

    [Serializable]
    public class gacha_box
    {
        public int user_id;
        public int gacha_id;
        public byte item_id_num;
        public byte item_type;
        public int item_id;
        public byte invalid;
        public DateTime created;
        public DateTime modified;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class gacha_box_rank
    {
        public int user_id;
        public int gacha_id;
        public int rank;
        public byte invalid;
        public DateTime created;
        public DateTime modified;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class item_list
    {
        public int item_type;
        public int item_id;
        public int item_num;
        public int item_lvl;
        public int item_exp;
    }

    [Serializable]
    public class gacha_item
    {
        public int gacha_item_id;
        public int item_type;
        public int item_id;
        public int gacha_ratio;
        public int gacha_output_num;
        public short recommend_flag;
        public int rare_level;
        public int output_exp;
        public int box_left;
        public byte invalid;
        public DateTime created;
        public DateTime modified;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class bonus_item
    {
        public int bonus_id;
        public byte bonus_flag;
        public int bonus_item_id;
        public int bonus_item_num;
        public int lottery_ratio;
        public byte stage_disp_flag;
        public byte invalid;
        public DateTime created;
        public DateTime modified;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class upd_char_list
    {
        public int user_id;
        public int character_id;
        public int level;
        public int exp;
        public int max_tech_num;
        public int finisher_id;
        public int player_id;

        public void DataConversion()
        {
        }
    }

    [Serializable]
    public class GetMasterTable_Res : DB_Result
    {
        public MstSystem[] mst_system;
        public MstVersion[] mst_version;
        public MstCharacter[] mst_character;
        public MstForge[] mst_forge;
        public MstForgeParam[] mst_forge_param;
        public MstShop[] mst_shop;
        public MstSocialMoneyShop[] mst_social_money_shop;
        public MstLogin[] mst_login;
        public MstBonus[] mst_bonus;
        public MstGacha[] mst_gacha;
        public MstPolicy[] mst_policy;
        public MstPrivacy[] mst_privacy;
        public MstExepisode[] mst_exepisode;
        public MstEpisode[] mst_episode;
        public MstMap[] mst_map;
        public MstMapParam[] mst_map_param;
        public MstEventTrigger[] mst_event_trigger;
        public MstTutorial[] mst_tutorial;
        public MstLoadData[] mst_load_data;
        public MstItem[] mst_item;
        public MstBattleStage[] mst_battle_stage;
        public MstBattleWave[] mst_battle_wave;
        public MstBoss[] mst_boss;
        public MstBossAction[] mst_boss_action;
        public MstBossBonus[] mst_boss_bonus;
        public MstEnemy[] mst_enemy;
        public MstBattleHelp[] mst_battle_help;
        public MstGrowth[] mst_growth;
        public MstLevel[] mst_level;
        public MstGameMode[] mst_gamemode;
        public MstStage[] mst_stage;
        public MstGachaItem[] mst_gacha_item;
        public MstHelp[] mst_help;
        public MstNotice[] mst_notice;
        public MstEvent[] mst_event;
    }

    [Serializable]
    public class TakeOver_Res : DB_Result
    {
        public string udata;
    }

    [Serializable]
    public class TakeOverExe_Res : DB_Result
    {
        public int md;
    }

    [Serializable]
    public class GetUserInfo_Res : DB_Result
    {
        public UsrEntry[] usr_entry;
        public UsrPlayer[] usr_player;
        public UsrFormation[] usr_formation;
        public UsrItem[] usr_item;
        public UsrShop[] usr_shop;
        public UsrCollection[] usr_collection;
        public UsrOption[] usr_option;
        public UsrStageRecord[] usr_stage_record;
        public UsrExepisode[] usr_exepisode;
        public UsrBattleMap[] usr_battle_map;
    }

    [Serializable]
    public class RegistTokenInfo_Res : DB_Result
    {
    }

    [Serializable]
    public class UpdateParamRes : DB_Result
    {
        public UsrEntry[] usr_entry;
    }

    [Serializable]
    public class SetContinue_Res : DB_Result
    {
        public UsrEntry[] usr_entry;
    }

    [Serializable]
    public class BuyOrGetItem_Res : DB_Result
    {
        public UsrItem[] item_list;
        public UsrEntry[] usr_entry;
        public UsrPlayer[] char_list;
        public UsrCollection[] collection_list;
    }

    [Serializable]
    public class GetCollectionList_Res : DB_Result
    {
        /// <summary>
        /// usr_collection is a plain int array here, not the UsrCollection records used in
        /// GetUserInfo_Res.
        /// </summary>
        public int[] usr_collection;
    }

    [Serializable]
    public class PurchaseChargingMoney_Res : DB_Result
    {
        /// <summary>
        /// usr_entry is a single object here, unlike the arrays in UpdateParamRes and
        /// SetContinue_Res. useItem_Res does the same.
        /// </summary>
        public UsrEntry usr_entry;
    }

    [Serializable]
    public class BattleResultItem_Res : DB_Result
    {
        public UsrItem[] item_list;
        public UsrEntry[] usr_entry;
        public UsrPlayer[] char_list;
        public UsrCollection[] collection_list;
        public UsrBattleMap[] battle_map_list;
    }

    [Serializable]
    public class TokenIDResult_Res : DB_Result
    {
        public string tid;
    }

    [Serializable]
    public class GetMailList_Res : DB_Result
    {
        public UsrMail[] sys_mail;
    }

    [Serializable]
    public class OpenMail_Res : DB_Result
    {
        public UsrItem[] item_list;
        public UsrEntry[] usr_entry;
        public UsrPlayer[] char_list;
        public UsrCollection[] collection_list;
    }

    [Serializable]
    public class GetMyPageInfo_Res : DB_Result
    {
        public UsrPlayer[] char_list;
        public Information_Res[] information;

        [Serializable]
        public class Information_Res
        {
            public int prio;
            public string inform_msg;
        }
    }

    [Serializable]
    public class RegisterGacha_Res : DB_Result
    {
        public UsrPlayer[] char_list;
    }

    [Serializable]
    public class ExecuteAndRegisterGacha_Res : DB_Result
    {
        public gacha_item[] gacha_item;
        public bonus_item[] bonus_item;
        /// <summary>
        /// upd_char_list is typed UsrPlayer[], not the upd_char_list class above, so both it and
        /// char_list deserialize as UsrPlayer records.
        /// </summary>
        public UsrPlayer[] upd_char_list;
        public UsrPlayer[] char_list;
        public UsrItem[] item_list;
        public UsrEntry[] usr_entry;
        public UsrCollection[] collection_list;
    }

    [Serializable]
    public class GetLoginBonus_Res : DB_Result
    {
        public UsrItem[] item_list;
        /// <summary>
        /// login_item_list holds item_list class entries, while the field named item_list holds
        /// UsrItem records.
        /// </summary>
        public item_list[] login_item_list;
        public UsrPlayer[] char_list;
        public UsrEntry[] usr_entry;
        public UsrCollection[] collection_list;
    }

    [Serializable]
    public class GetShopOrItemList_Res : DB_Result
    {
        /// <summary>
        /// shopIds is camelCase, unlike the other fields, and must match the payload key exactly.
        /// </summary>
        public int[] shopIds;
    }

    [Serializable]
    public class useItem_Res : DB_Result
    {
        public UsrItem[] item_list;
        public UsrPlayer[] char_list;
        public UsrEntry usr_entry;
    }

    [Serializable]
    public class updateBP_Res : DB_Result
    {
        public UsrEntry[] usr_entry;
    }
}
