/*
 * Keeps the player's saved game state in memory and writes it to disk, as a scene-wide singleton
 * reached through Instance. Awake creates three SaveManager files (user id, main parameters,
 * suspend data), so methods that touch them should run only after Awake. Most accessors read or
 * change m_usrParam.savedata in place. Some setters save at once; the ForMain setters and
 * flag-clearing methods only change memory and rely on a later saving call such as
 * UpdateUserParameter. Player and entry changes are tracked for server upload through
 * server_up_flag: 1 means changed, 2 means packed by MakeServerUpDataForPlayer, and 0 means
 * synced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataBase;
using SE.NetClient;
using UnityEngine;

public class UserParameter : MonoBehaviour
{
    /// <summary>
    /// Non-generic IComparer that orders values by string length only, so it can be passed to
    /// Array.Sort or ArrayList.Sort over object collections.
    /// </summary>
    public class LongComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Nulls sort before every string, and two nulls compare equal.
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            // A non-string on either side throws ArgumentException naming that parameter, which
            // aborts any sort that uses this comparer.
            if (!(x is string)) throw new System.ArgumentException("String型でなければなりません。", "x");
            if (!(y is string)) throw new System.ArgumentException("String型でなければなりません。", "y");

            // Content is ignored: "abc" vs "de" gives 3.CompareTo(2) = 1, and "ab" vs "cd" gives
            // 0, so strings of equal length tie.
            return ((string)x).Length.CompareTo(((string)y).Length);
        }
    }

    /// <summary>
    /// Holds the user id record in its own file, savedata_user.bin, apart from the main parameters.
    /// </summary>
    SaveManager<SaveDataUser> sdUser;
    /// <summary>
    /// Main save data (entry, option, players, formations, items, collections, episodes, maps,
    /// battle maps, mail). Methods that only mutate it stay in memory until some method calls Save.
    /// </summary>
    SaveManager<UsrParam> m_usrParam = null;
    SaveManager<SuspendParam> m_suspendParam = null;

    /// <summary>
    /// Kept only in memory; nothing here saves it, and SetOtherParameter replaces it as a whole.
    /// </summary>
    OtherParam m_otherParam = new OtherParam();

    /// <summary>
    /// Pending change to game_material that has not yet been folded into an entry. addGameMaterial
    /// accumulates it, getMaterial and compMaterial count it, and calcGameMaterial applies it and
    /// resets it to 0.
    /// </summary>
    public double addMaterial = 0;

    //ゲストやアーカイブから戻るとき用
    bool is_force_sync;
    /// <summary>
    /// When true, SetUserParameter accepts server data even if its user id differs from the local
    /// one. It is reset to false once a response passes the entry checks.
    /// </summary>
    public bool IsForceSync
    {
        get { return is_force_sync; }
        set { is_force_sync = value; }
    }

    protected static UserParameter instance;
    /// <summary>
    /// Finds the component with FindObjectOfType on first access and caches it statically. If none
    /// exists in the scene yet, it stays null and the search repeats on the next access.
    /// </summary>
    public static UserParameter Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (UserParameter)FindObjectOfType(typeof(UserParameter));
            }
            return instance;
        }
    }

    /// <summary>
    /// sub_path is empty, so every file lands directly under persistentDataPath + "/". Initialize
    /// is called on the main and suspend savedata before Load, while sdUser is loaded without it.
    /// </summary>
    void Awake()
    {
        string sub_path = string.Empty;

        // savedata
        sdUser = new SaveManager<SaveDataUser>(Application.persistentDataPath + "/" + sub_path, "savedata_user.bin");
        sdUser.Load();

        m_usrParam = new SaveManager<UsrParam>(Application.persistentDataPath + "/" + sub_path, SVFileName.USRPARAM_NAME);
        m_usrParam.savedata.Initialize();
        m_usrParam.Load();

        m_suspendParam = new SaveManager<SuspendParam>(Application.persistentDataPath + "/" + sub_path, SVFileName.SUSPENDPARAM_NAME);
        m_suspendParam.savedata.Initialize();
        m_suspendParam.Load();

        LoadEnd();
    }

    void Update()
    {

    }

    void LoadEnd()
    {
    }

    /// <summary>
    /// Returns 0 before Awake has created sdUser. SetUserParameter compares server responses
    /// against this value.
    /// </summary>
    public int UserID
    {
        get
        {
            if (sdUser == null)
            {
                return 0;
            }
            return sdUser.savedata.userId;
        }
    }

    /// <summary>
    /// The getter dereferences sdUser directly. The setter replaces the record and saves it at
    /// once, but does nothing if sdUser has not been created.
    /// </summary>
    public SaveDataUser UserData
    {
        get
        {
            return sdUser.savedata;
        }
        set
        {
            if (sdUser != null)
            {
                sdUser.savedata = value;
                sdUser.Save();
            }
        }
    }

    public UsrEntry GetEntry()
    {
        return m_usrParam.savedata.entry;
    }

    /// <summary>
    /// Any nonzero flag counts as changed. The flag stays set until ClearServerUpDataForEntry is
    /// called.
    /// </summary>
    public bool IsChangeEntry()
    {
        if (m_usrParam.savedata.entry.server_up_flag != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only clears the flag in memory; it reaches disk on the next Save.
    /// </summary>
    public void ClearServerUpDataForEntry()
    {
        m_usrParam.savedata.entry.server_up_flag = 0;
    }

    /// <summary>
    /// パラメータ情報を上書き
    /// </summary>
    public void SetEntry(UsrEntry usr_entry)
    {
        // A null argument is ignored and nothing is saved. Otherwise the new entry is stored,
        // flagged for upload and saved immediately.
        if (usr_entry != null)
        {
            m_usrParam.savedata.entry = usr_entry;
            //サーバーとの通信タイミングでしかエントリー情報は更新しないので
            //一端、ServerUpDataに変更を通知しておく
            m_usrParam.savedata.entry.server_up_flag = 1;
            m_usrParam.Save();
        }
    }

    // Date
    public DateTime getBoostDate()
    {
        return m_usrParam.savedata.entry.boost_start_date_;
    }

    public DateTime getAreaChange1Date()
    {
        return m_usrParam.savedata.entry.area_change1_start_date_;
    }

    public DateTime getAreaChange2Date()
    {
        return m_usrParam.savedata.entry.area_change2_start_date_;
    }

    public DateTime getAreaChange3Date()
    {
        return m_usrParam.savedata.entry.area_change3_start_date_;
    }

    /// <summary>
    /// Builds a new array on each call, ordered slot 1 to 3, so writing to it does not change the
    /// save data.
    /// </summary>
    public int[] getAreaChangeChar()
    {
        return (new int[] { m_usrParam.savedata.entry.area_change1_char, m_usrParam.savedata.entry.area_change2_char, m_usrParam.savedata.entry.area_change3_char });
    }

    /// <summary>
    /// Shifts the three area-change slots forward by one and resets slot 3 to 2000-01-01 and
    /// character 0. For example, characters [5,7,9] become [7,9,0]. The entry is flagged for upload
    /// but not saved here.
    /// </summary>
    public void moveAreaChange()
    {
        m_usrParam.savedata.entry.area_change1_start_date_ = m_usrParam.savedata.entry.area_change2_start_date_;
        m_usrParam.savedata.entry.area_change2_start_date_ = m_usrParam.savedata.entry.area_change3_start_date_;
        m_usrParam.savedata.entry.area_change3_start_date_ = new DateTime(2000, 1, 1);
        m_usrParam.savedata.entry.area_change1_char = m_usrParam.savedata.entry.area_change2_char;
        m_usrParam.savedata.entry.area_change2_char = m_usrParam.savedata.entry.area_change3_char;
        m_usrParam.savedata.entry.area_change3_char = 0;
        m_usrParam.savedata.entry.server_up_flag = 1;
    }

    /// <summary>
    /// オプション情報の取得
    /// </summary>
    public UsrOption GetOption()
    {
        return m_usrParam.savedata.option;
    }

    /// <summary>
    /// オプション情報の更新
    /// </summary>
    public void SetOption(UsrOption usr_option)
    {
        if (usr_option != null)
        {
            m_usrParam.savedata.option = usr_option;
            m_usrParam.Save();
        }
    }

    /// <summary>
    /// プレイヤー情報を上書き
    /// </summary>
    public void SetPlayer(UsrPlayer player)
    {
        // Replaces only the first stored player with the same player_id. An unknown id replaces
        // nothing, but Save still runs. A null argument throws NullReferenceException.
        for (int i = 0, max = m_usrParam.savedata.player.Length; i < max; i++)
        {
            if (m_usrParam.savedata.player[i].player_id == player.player_id)
            {
                m_usrParam.savedata.player[i] = player;
                break;
            }
        }
        m_usrParam.Save();
    }

    /// <summary>
    /// プレイヤー情報を上書き
    /// </summary>
    public void SetPlayers(UsrPlayer[] player)
    {
        // Each incoming player replaces the first stored one with its player_id, and unmatched
        // players are dropped rather than appended (SetAndUpdatePlayer appends). Save runs once at
        // the end even if nothing matched.
        for (int i = 0; i < player.Length; i++)
        {
            for (int j = 0, max = m_usrParam.savedata.player.Length; j < max; j++)
            {
                if (m_usrParam.savedata.player[j].player_id == player[i].player_id)
                {
                    m_usrParam.savedata.player[j] = player[i];
                    break;
                }
            }
        }
        m_usrParam.Save();
    }

    /// <summary>
    /// プレイヤー情報の取得　キャラIDで検索
    /// </summary>
    public DataBase.UsrPlayer GetPlayer(int chracter_id)
    {
        if (m_usrParam.savedata.player == null)
        {
            return null;
        }

        // Returns the first player with that character_id, or null when there is none or the array
        // is null. This gives the same result as GetPlayerFromCharacterID.
        return Array.Find(m_usrParam.savedata.player, m => m.character_id == chracter_id);
    }

    public DataBase.UsrPlayer GetPlayerFromPlayerID(int player_id)
    {
        if (m_usrParam.savedata.player == null)
        {
            return null;
        }
        return Array.Find(m_usrParam.savedata.player, m => m.player_id == player_id);
    }
    public DataBase.UsrPlayer GetPlayerFromCharacterID(int charcter_id)
    {
        if (m_usrParam.savedata.player == null)
        {
            return null;
        }
        return Array.Find(m_usrParam.savedata.player, m => m.character_id == charcter_id);
    }

    public UsrPlayer[] GetPlayerAll()
    {
        return m_usrParam.savedata.player;
    }

    public int GetPlayerAllCount()
    {
        // GetLength(0) equals Length for this one-dimensional array and throws if the player array
        // is null.
        return m_usrParam.savedata.player.GetLength(0);
    }

    // MainSceneでの挙動
    // temo数を換算して保存
    public bool SetPlayerTemotteForMain(UsrPlayer usr_player)
    {
        // The ForMain setters share one pattern: find the player by player_id, copy only some
        // fields, set change_flag and server_up_flag to 1, and return true. They return false when
        // no player matches and do not save. This one copies only temo_count.
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            m_usrParam.savedata.player[index].temo_count = usr_player.temo_count;
            m_usrParam.savedata.player[index].change_flag = 1;
            m_usrParam.savedata.player[index].server_up_flag = 1;
            return true;
        }
        return false;
    }

    // MainSceneでの挙動
    // temo,level,count,
    public bool SetPlayerTemotteAndLevelForMain(UsrPlayer usr_player)
    {
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            // Copies temo level, count and max count together so the three stay consistent.
            m_usrParam.savedata.player[index].temo_level = usr_player.temo_level;
            m_usrParam.savedata.player[index].temo_count = usr_player.temo_count;
            m_usrParam.savedata.player[index].temo_max_count = usr_player.temo_max_count;
            m_usrParam.savedata.player[index].change_flag = 1;
            m_usrParam.savedata.player[index].server_up_flag = 1;

            return true;
        }
        return false;
    }

    // MainSceneでの挙動
    // hp,max
    public bool SetPlayerHpMaxForMain(UsrPlayer usr_player)
    {
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            m_usrParam.savedata.player[index].hp = usr_player.hp;
            m_usrParam.savedata.player[index].hp_max = usr_player.hp_max;
            m_usrParam.savedata.player[index].change_flag = 1;
            m_usrParam.savedata.player[index].server_up_flag = 1;

            return true;
        }
        return false;
    }

    /// <summary>
    /// リミットブレイクを実装する際に利用
    /// </summary>
    public bool SetPlayerLimitBreakForMain(UsrPlayer usr_player)
    {
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            // Only max_level_num is copied.
            m_usrParam.savedata.player[index].max_level_num = usr_player.max_level_num;
            m_usrParam.savedata.player[index].change_flag = 1;
            m_usrParam.savedata.player[index].server_up_flag = 1;

            return true;
        }
        return false;
    }

    // MainSceneでの挙動
    // プレイヤーのレベルを保存
    public bool SetPlayerLevelUpForMain(UsrPlayer usr_player)
    {
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            // Copies the four level fields; their offsets are left unchanged.
            m_usrParam.savedata.player[index].move_level = usr_player.move_level;
            m_usrParam.savedata.player[index].work_level = usr_player.work_level;
            m_usrParam.savedata.player[index].stamina_level = usr_player.stamina_level;
            m_usrParam.savedata.player[index].recovery_level = usr_player.recovery_level;
            m_usrParam.savedata.player[index].change_flag = 1;
            m_usrParam.savedata.player[index].server_up_flag = 1;

            return true;
        }
        return false;
    }

    /// <summary>
    /// MainSceneでの挙動
    /// その他全ての情報
    /// </summary>
    public bool SetPlayerForMain(UsrPlayer usr_player)
    {
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            // The caller's object itself becomes the stored player, so the flags set next also
            // appear on that object.
            m_usrParam.savedata.player[index] = usr_player;
            m_usrParam.savedata.player[index].change_flag = 1;
            m_usrParam.savedata.player[index].server_up_flag = 1;

            return true;
        }
        return false;
    }

    // MainSceneでの挙動
    // 変更フラグを確認
    public bool IsChangePlayerForMain(int player_id)
    {
        int index1 = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == player_id);
        if (index1 != -1)
        {
            // Only a change_flag of exactly 1 counts; an unknown player_id returns false.
            if (m_usrParam.savedata.player[index1].change_flag == 1)
            {
                return true;
            }
        }
        return false;
    }

    public UsrPlayer getUsrPlayerForMain(int idx)
    {
        // Indexes directly; an index outside the array throws IndexOutOfRangeException.
        return (m_usrParam.savedata.player[idx]);
    }

    /// <summary>
    /// MainSceneでの挙動
    /// temoに関する情報のみ変更
    /// </summary>
    public bool SetPlayerRecoveryForMain(UsrPlayer usr_player)
    {
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            m_usrParam.savedata.player[index].temo_count = usr_player.temo_count;
            m_usrParam.savedata.player[index].temo_max_count = usr_player.temo_max_count;

            m_usrParam.savedata.player[index].change_flag = 1;
            m_usrParam.savedata.player[index].server_up_flag = 1;
            return true;
        }
        return false;
    }

    public bool SetPlayerRecoveryDateForMain(int idx)
    {
        // -1, the value Array.FindIndex returns on a miss, is treated as "not found". Any other
        // out-of-range index throws. The recovery time is stamped from ServerControl's server time
        // and also stored as a "G" formatted string. Neither flag is set and nothing is saved,
        // unlike SetPlayerRecoveryDateForHome.
        if (idx != -1)
        {
            m_usrParam.savedata.player[idx].temo_recovery_date_ = ServerControl.Instance.ServerTime;
            m_usrParam.savedata.player[idx].temo_recovery_date = m_usrParam.savedata.player[idx].temo_recovery_date_.ToString("G");
            return true;
        }
        return false;
    }

    public bool SetPlayerRecoveryDateForMain(UsrPlayer usr_player)
    {
        // Same stamping as the index overload, with the player found by player_id; flags are not
        // touched.
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usr_player.player_id);
        if (index != -1)
        {
            m_usrParam.savedata.player[index].temo_recovery_date_ = ServerControl.Instance.ServerTime;
            m_usrParam.savedata.player[index].temo_recovery_date = m_usrParam.savedata.player[index].temo_recovery_date_.ToString("G");
            return true;
        }
        return false;
    }

    // HomeSceneでの挙動
    // temoに関する情報のみ変更
    // 自身のcharacterのみ回復　現在地と同じ島にいるキャラクターが回復対象
    public bool SetPlayerRecoveryDateForHome(int idx)
    {
        // Same as SetPlayerRecoveryDateForMain(int), but it also sets change_flag and
        // server_up_flag to 1, so the new recovery time is included in the next upload.
        if (idx != -1)
        {
            m_usrParam.savedata.player[idx].temo_recovery_date_ = ServerControl.Instance.ServerTime;
            m_usrParam.savedata.player[idx].temo_recovery_date = m_usrParam.savedata.player[idx].temo_recovery_date_.ToString("G");
            m_usrParam.savedata.player[idx].change_flag = 1;
            m_usrParam.savedata.player[idx].server_up_flag = 1;
            return true;
        }
        return false;
    }

    /// <summary>
    /// MainSceneでの挙動
    /// cure機能によるtemo回復時に利用
    /// </summary>
    public bool SetPlayerRecoveryAllForMain(int idx, UsrPlayer usr_player)
    {
        // Copies both recovery date fields from usr_player as they are, without reformatting,
        // along with the temo counts, and flags the player.
        if (idx != -1)
        {
            m_usrParam.savedata.player[idx].temo_recovery_date_ = usr_player.temo_recovery_date_;
            m_usrParam.savedata.player[idx].temo_recovery_date = usr_player.temo_recovery_date;
            m_usrParam.savedata.player[idx].temo_count = usr_player.temo_count;
            m_usrParam.savedata.player[idx].temo_max_count = usr_player.temo_max_count;

            m_usrParam.savedata.player[idx].change_flag = 1;
            m_usrParam.savedata.player[idx].server_up_flag = 1;
            return true;
        }
        return false;
    }

    public bool SetPlayerRecoveryHpForMain(int idx, float hp)
    {
        if (idx != -1)
        {
            // Sets hp only, without flags, so this change alone does not make
            // IsServerUpDataForPlayer true.
            m_usrParam.savedata.player[idx].hp = hp;
            return true;
        }
        return false;
    }

    public bool SetPlayerRecoveryHpForMain(UsrPlayer usrPlayer, float hp)
    {
        int index = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == usrPlayer.player_id);
        if (index != -1)
        {
            m_usrParam.savedata.player[index].hp = hp;
            return true;
        }
        return false;
    }

    // キャラクターの編成でのChange
    public bool ClearChangeForMain(int player_id)
    {
        // Clears change_flag only; server_up_flag is untouched, so a pending upload still goes
        // out.
        int index1 = Array.FindIndex<UsrPlayer>(m_usrParam.savedata.player, m => m.player_id == player_id);
        if (index1 != -1)
        {
            m_usrParam.savedata.player[index1].change_flag = 0;
            return true;
        }
        return false;
    }
    public int GetAllPlayerCountForMain()
    {
        return m_usrParam.savedata.player.GetLength(0);
    }

    public bool IsFormationForMain(int player_id)
    {
        // Checks only formation[0] and its four slots. A formation array that is null or empty
        // throws. Passing 0 matches any slot that holds 0.
        UsrFormation fomationPlayer = m_usrParam.savedata.formation[0];
        if (fomationPlayer.player_id_1 == player_id)
        {
            return true;
        }
        if (fomationPlayer.player_id_2 == player_id)
        {
            return true;
        }
        if (fomationPlayer.player_id_3 == player_id)
        {
            return true;
        }
        if (fomationPlayer.player_id_4 == player_id)
        {
            return true;
        }
        return false;
    }

    public bool IsTemoMaxForMain(int idx)
    {
        UsrPlayer fomationPlayer = m_usrParam.savedata.player[idx];
        // The cap is temo_max_count + temo_offset. With max 10 and offset 2, a count of 12 returns
        // true and 11 returns false.
        if (fomationPlayer.temo_count >= fomationPlayer.temo_max_count + fomationPlayer.temo_offset)
        {
            return true;
        }
        return false;
    }

    public bool IsServerUpDataForPlayer()
    {
        for (int i = 0; i < m_usrParam.savedata.player.GetLength(0); i++)
        {
            UsrPlayer usrPlayer = m_usrParam.savedata.player[i];

            // Both 1 and 2 count, so players packed by MakeServerUpDataForPlayer but not yet
            // cleared still report pending data.
            if (usrPlayer.server_up_flag != 0)
            {
                return true;
            }
        }
        return false;
    }

    public System.Collections.Generic.Dictionary<string, string> MakeServerUpDataForPlayer()
    {
        System.Collections.Generic.Dictionary<string, string> upScoreData = new System.Collections.Generic.Dictionary<string, string>();
        // Key suffix counter, starting at 1. It advances only for flagged players, so flagged
        // players at indexes 0 and 3 get suffixes 1 and 2.
        int playerMax = 1;

        for (int i = 0; i < m_usrParam.savedata.player.GetLength(0); i++)
        {
            UsrPlayer usrPlayer = m_usrParam.savedata.player[i];

            // Players already at flag 2 are packed again, so calling this twice before
            // ClearServerUpDataForPlayer resends them.
            if (usrPlayer.server_up_flag != 0)
            {
                upScoreData["plid" + playerMax] = usrPlayer.player_id.ToString();
                upScoreData["wklv" + playerMax] = usrPlayer.work_level.ToString();
                upScoreData["mvlv" + playerMax] = usrPlayer.move_level.ToString();
                upScoreData["stlv" + playerMax] = usrPlayer.stamina_level.ToString();
                upScoreData["rclv" + playerMax] = usrPlayer.recovery_level.ToString();
                upScoreData["tmlv" + playerMax] = usrPlayer.temo_level.ToString();
                upScoreData["tmcnt" + playerMax] = usrPlayer.temo_count.ToString();
                upScoreData["tmmax" + playerMax] = usrPlayer.temo_max_count.ToString();
                upScoreData["mvofs" + playerMax] = usrPlayer.move_offset.ToString();
                upScoreData["wkofs" + playerMax] = usrPlayer.work_offset.ToString();
                upScoreData["stofs" + playerMax] = usrPlayer.stamina_offset.ToString();
                upScoreData["rcofs" + playerMax] = usrPlayer.recovery_offset.ToString();
                upScoreData["tmofs" + playerMax] = usrPlayer.temo_offset.ToString();
                upScoreData["hp" + playerMax] = usrPlayer.hp.ToString();
                upScoreData["hpmax" + playerMax] = usrPlayer.hp_max.ToString();
                upScoreData["lvmax" + playerMax] = usrPlayer.max_level_num.ToString();

                playerMax++;

                // Marks the player as packed, not yet acknowledged. If a setter flags this player
                // again before the clear, the flag returns to 1, survives
                // ClearServerUpDataForPlayer, and the newer data is resent. Nothing is saved here.
                m_usrParam.savedata.player[i].server_up_flag = 2;
            }
        }
        return upScoreData;
    }

    public void ClearServerUpDataForPlayer()
    {
        bool isUpdate = false;

        for (int i = 0; i < m_usrParam.savedata.player.GetLength(0); i++)
        {
            // Resets only packed (2) players to 0, leaving players changed after packing (1)
            // pending. Saves only if at least one player was reset.
            if (m_usrParam.savedata.player[i].server_up_flag == 2)
            {
                m_usrParam.savedata.player[i].server_up_flag = 0;
                isUpdate = true;
            }
        }
        if (isUpdate)
        {
            m_usrParam.Save();
        }
    }

    public void SetAndUpdatePlayer(UsrPlayer[] list)
    {
        // A null or empty list returns without saving.
        if (list == null || list.Length == 0)
        {
            return;
        }

        List<UsrPlayer> addList = new List<UsrPlayer>();

        foreach (var l in list)
        {
            // Matches stored players by character_id and lets UsrPlayer.Update merge the data. An
            // incoming player is appended when no player matches or Update returns false. Appends
            // happen after the loop, so two new players with the same character_id are both
            // appended.
            UsrPlayer p = GetPlayer(l.character_id);
            if (p == null || p.Update(l) == false)
            {
                addList.Add(l);
            }
        }

        if (addList.Count > 0)
        {
            // Requires the stored player array to be non-null when anything is appended, because
            // its Length is read here.
            List<UsrPlayer> tmpList = new List<UsrPlayer>(m_usrParam.savedata.player.Length + addList.Count);
            tmpList.AddRange(m_usrParam.savedata.player);
            tmpList.AddRange(addList);

            m_usrParam.savedata.player = tmpList.ToArray();
        }

        m_usrParam.Save();
    }

    /// <summary>
    /// 編成を取得する
    /// </summary>
    public UsrFormation GetFormation(int index)
    {
        if (m_usrParam.savedata.formation == null)
        {
            return null;
        }

        // An index past the end returns null; a negative index throws.
        if (m_usrParam.savedata.formation.Length <= index)
        {
            return null;
        }

        return m_usrParam.savedata.formation[index];
    }

    /// <summary>
    /// 編成を全所得する
    /// </summary>
    public UsrFormation[] GetFormationAll()
    {
        return m_usrParam.savedata.formation;
    }

    /// <summary>
    /// 編成を保存する
    /// </summary>
    public void SetFormation(int index, UsrFormation formation)
    {
        // Overwrites an existing slot only; an index outside the array throws, and the array never
        // grows.
        m_usrParam.savedata.formation[index] = formation;
        m_usrParam.Save();
    }

    public int getPlayerIdFromFormation(UsrFormation usrFormation, int idx)
    {
        int player_id = 0;
        // Index 0 to 3 maps to slots 1 to 4. Any other index returns 0.
        switch (idx)
        {
            case 0:
                player_id = usrFormation.player_id_1;
                break;
            case 1:
                player_id = usrFormation.player_id_2;
                break;
            case 2:
                player_id = usrFormation.player_id_3;
                break;
            case 3:
                player_id = usrFormation.player_id_4;
                break;
        }
        return player_id;
    }

    public UsrItem[] GetItemAll()
    {
        return m_usrParam.savedata.item;
    }

    public UsrItem GetItemId(int item_id)
    {
        // Returns the first item with that id, or null. Array.Find throws ArgumentNullException if
        // the item array is null.
        return Array.Find(m_usrParam.savedata.item, m => m.item_id == item_id);
    }

    public void SetItem(UsrItem[] list)
    {
        // Existing ids have item_num overwritten; new ids are appended as the caller's own
        // objects. Save runs once per element. A new id appended earlier in this loop is found by
        // later lookups, so a duplicate later in the list overwrites its count.
        for (int i = 0; i < list.Length; i++)
        {
            int index1 = Array.FindIndex(m_usrParam.savedata.item, m => m.item_id == list[i].item_id);
            if (index1 != -1)
            {
                m_usrParam.savedata.item[index1].item_num = list[i].item_num;
                m_usrParam.Save();
            }
            else
            {
                List<UsrItem> tmpList = new List<UsrItem>(m_usrParam.savedata.item.Length + 1);
                // A one-element array holding list[i], copied to index 0 (Length - 1), so AddRange
                // can append it.
                UsrItem[] cpyTmp = new UsrItem[1];
                Array.Copy(list, i, cpyTmp, cpyTmp.Length - 1, 1);
                tmpList.AddRange(m_usrParam.savedata.item);
                tmpList.AddRange(cpyTmp);
                m_usrParam.savedata.item = tmpList.ToArray();
                m_usrParam.Save();
            }
        }
    }

    /// <summary>
    /// アイテムを加算する
    /// </summary>
    public void AddItem(UsrItem[] list)
    {
        // Like SetItem, but counts are added: a stored 3 plus an incoming 2 gives 5. A new id is
        // appended with its incoming count.
        for (int i = 0; i < list.Length; i++)
        {
            int index1 = Array.FindIndex(m_usrParam.savedata.item, m => m.item_id == list[i].item_id);
            if (index1 != -1)
            {
                m_usrParam.savedata.item[index1].item_num += list[i].item_num;
                m_usrParam.Save();
            }
            else
            {
                List<UsrItem> tmpList = new List<UsrItem>(m_usrParam.savedata.item.Length + 1);
                UsrItem[] cpyTmp = new UsrItem[1];
                Array.Copy(list, i, cpyTmp, cpyTmp.Length - 1, 1);
                tmpList.AddRange(m_usrParam.savedata.item);
                tmpList.AddRange(cpyTmp);
                m_usrParam.savedata.item = tmpList.ToArray();
                m_usrParam.Save();
            }
        }
    }

    public UsrCollection[] GetCollectionAll()
    {
        return m_usrParam.savedata.collection;
    }

    public void SetCollection(UsrCollection[] list)
    {
        // Existing entries are replaced by the whole incoming object, not merged. Save runs once
        // after the loop, and only when the list is non-empty.
        for (int i = 0; i < list.Length; i++)
        {
            int index1 = Array.FindIndex(m_usrParam.savedata.collection, m => m.item_id == list[i].item_id);
            if (index1 != -1)
            {
                m_usrParam.savedata.collection[index1] = list[i];
            }
            else
            {
                List<UsrCollection> tmpList = new List<UsrCollection>(m_usrParam.savedata.collection.Length + 1);
                UsrCollection[] cpyTmp = new UsrCollection[1];
                Array.Copy(list, i, cpyTmp, cpyTmp.Length - 1, 1);
                tmpList.AddRange(m_usrParam.savedata.collection);
                tmpList.AddRange(cpyTmp);
                m_usrParam.savedata.collection = tmpList.ToArray();
            }
        }
        if (list.Length > 0)
        {
            m_usrParam.Save();
        }
    }

    public UsrExepisode[] GetExepisodeAll()
    {
        return m_usrParam.savedata.exepisode;
    }

    public UsrExepisode GetExepisode(int episode_id)
    {
        return Array.Find(m_usrParam.savedata.exepisode, m => m.episode_id == episode_id);
    }

    public void SetExepisode(UsrExepisode[] list)
    {
        // Existing episode ids are left unchanged; only new ones are appended, and each append
        // saves.
        for (int i = 0; i < list.Length; i++)
        {
            int index1 = Array.FindIndex(m_usrParam.savedata.exepisode, m => m.episode_id == list[i].episode_id);
            if (index1 != -1)
            {
                continue;
            }
            else
            {
                List<UsrExepisode> tmpList = new List<UsrExepisode>(m_usrParam.savedata.collection.Length + 1);

                UsrExepisode[] cpyTmp = new UsrExepisode[1];
                Array.Copy(list, i, cpyTmp, cpyTmp.Length - 1, 1);
                tmpList.AddRange(m_usrParam.savedata.exepisode);
                tmpList.AddRange(cpyTmp);
                m_usrParam.savedata.exepisode = tmpList.ToArray();
                m_usrParam.Save();
            }
        }
    }

    public UsrMap[] GetMapAll()
    {
        return m_usrParam.savedata.map;
    }

    public void SetMap(UsrMap[] list)
    {
        // Islands already stored are skipped, so only new islands are appended, and each append
        // saves.
        for (int i = 0; i < list.Length; i++)
        {
            int index1 = Array.FindIndex(m_usrParam.savedata.map, m => m.island_id == list[i].island_id);
            if (index1 != -1)
            {
                //サーバーの情報とあわないことがあるかもしれないので、
                //とりあえず更新は行わない
                continue;
            }
            else
            {
                List<UsrMap> tmpList = new List<UsrMap>(m_usrParam.savedata.collection.Length + 1);
                UsrMap[] cpyTmp = new UsrMap[1];
                Array.Copy(list, i, cpyTmp, cpyTmp.Length - 1, 1);
                tmpList.AddRange(m_usrParam.savedata.map);
                tmpList.AddRange(cpyTmp);
                m_usrParam.savedata.map = tmpList.ToArray();
                m_usrParam.Save();
            }
        }
    }

    /// <summary>
    /// store_event_battle_mapの配列
    /// </summary>
    public void SetAndUpdateBattleMap2(UsrBattleMap[] list)
    {
        // Replaces the whole array and saves. An empty array is accepted, after which
        // GetBattleMap2 returns null.
        if (list == null)
        {
            return;
        }

        m_usrParam.savedata.battleMap = list;
        m_usrParam.Save();
    }

    /// <summary>
    /// store_event_battle_mapの配列 index:0 player
    /// </summary>
    public UsrBattleMap GetBattleMap2()
    {
        // Returns element 0, or null when the array is null or empty.
        if (m_usrParam.savedata.battleMap == null)
        {
            return null;
        }
        if (m_usrParam.savedata.battleMap.Length == 0)
        {
            return null;
        }
        return m_usrParam.savedata.battleMap[0];
    }

    /// <summary>
    /// Mail セーブ用
    /// </summary>
    public void SetUsrMail(UsrMail[] i_usr_mail)
    {
        // A null argument is ignored; an empty array clears the stored mail. Each stored mail is a
        // new UsrMail with the listed fields copied, so later changes to the input objects do not
        // reach the save. A null element in the input throws.
        if (i_usr_mail == null)
        {
            return;
        }
        m_usrParam.savedata.mail = new UsrMail[i_usr_mail.Length];
        for (int i = 0; i < i_usr_mail.Length; ++i)
        {
            m_usrParam.savedata.mail[i] = new UsrMail();

            m_usrParam.savedata.mail[i].received_system_mail_id = i_usr_mail[i].received_system_mail_id;
            m_usrParam.savedata.mail[i].user_id = i_usr_mail[i].user_id;
            m_usrParam.savedata.mail[i].received_date = i_usr_mail[i].received_date;
            m_usrParam.savedata.mail[i].message_str = i_usr_mail[i].message_str;
            m_usrParam.savedata.mail[i].received_bonus_id = i_usr_mail[i].received_bonus_id;
            m_usrParam.savedata.mail[i].item_type = i_usr_mail[i].item_type;
            m_usrParam.savedata.mail[i].item_id = i_usr_mail[i].item_id;
            m_usrParam.savedata.mail[i].item_num = i_usr_mail[i].item_num;
            m_usrParam.savedata.mail[i].received_flag = i_usr_mail[i].received_flag;
            m_usrParam.savedata.mail[i].importance_flag = i_usr_mail[i].importance_flag;
            m_usrParam.savedata.mail[i].invalid = i_usr_mail[i].invalid;
            m_usrParam.savedata.mail[i].created = i_usr_mail[i].created;
            m_usrParam.savedata.mail[i].modified = i_usr_mail[i].modified;
        }
        m_usrParam.Save();
    }

    public UsrMail[] GetUsrMailAll()
    {
        return m_usrParam.savedata.mail;
    }

    /// <summary>
    /// 開封済みのメール
    /// </summary>
    public void OpenedMailRemove(UsrMail usrMail)
    {
        UsrMail[] nowMail = null;
        int count = 0;
        // Two passes: the first nulls every mail with a matching id and counts the survivors, the
        // second copies the survivors into a right-sized array. Ids [4,7,4] with 4 removed become
        // [7]. The result is not saved here.
        for (int i = 0; i < m_usrParam.savedata.mail.Length; ++i)
        {
            if (m_usrParam.savedata.mail[i].received_system_mail_id == usrMail.received_system_mail_id)
            {
                m_usrParam.savedata.mail[i] = null;
            }
            else
            {
                ++count;
            }
        }

        nowMail = new UsrMail[count];
        count = 0;
        for (int i = 0; i < m_usrParam.savedata.mail.Length; ++i)
        {
            if (m_usrParam.savedata.mail[i] != null)
            {
                nowMail[count] = m_usrParam.savedata.mail[i];
                ++count;
            }
        }

        m_usrParam.savedata.mail = nowMail;
    }

    public void SetLastGetMailDate(string date_str, bool is_save_exe = true)
    {
        // Passing is_save_exe = false lets the caller group this with other changes into a single
        // Save.
        m_usrParam.savedata.mail_last_get_date_str = date_str;

        if (is_save_exe)
        {
            m_usrParam.Save();
        }
    }

    public string GetLastGetMailDate()
    {
        // A missing date comes back as an empty string instead of null.
        if (m_usrParam.savedata.mail_last_get_date_str == null)
        {
            return "";
        }
        return m_usrParam.savedata.mail_last_get_date_str;
    }

    // 仮想通貨操作関数
    public DataBase.UsrEntry addGameMaterial(UsrEntry UsrEntry, float material)
    {

        // Leaves the entry untouched and only adds to the shared addMaterial; a negative value
        // subtracts. The entry is returned unchanged.
        UserParameter.Instance.addMaterial += material;

        return UsrEntry;
    }

    /// <summary>
    /// addMaterialで足された分をゲームに反映 (主にメインシーンでの離脱処理に使用)
    /// ※addMaterialは引いた分も含んでいるので、加算してから行うように
    /// </summary>
    public DataBase.UsrEntry calcGameMaterial(UsrEntry UsrEntry)
    {
        // Folds the pending amount into the entry and resets it: game_material 100 with
        // addMaterial -30 becomes 70, with addMaterial 0. Nothing is saved.
        UsrEntry.game_material += UserParameter.Instance.addMaterial;

        UserParameter.Instance.addMaterial = 0;

        return UsrEntry;
    }

    public int compMaterial(UsrEntry UsrEntry, float material)
    {
        // Counts both stored and pending material. It returns -1 when the total is short and 1
        // otherwise, never 0: 50 + 10 < 80 gives -1.
        if ((UsrEntry.game_material + UserParameter.Instance.addMaterial) < material)
        {
            return -1;
        }
        return 1;
    }

    public DataBase.UsrEntry subMaterial(UsrEntry UsrEntry, float material)
    {

        // Subtracts directly from the entry, bypassing addMaterial, and does not stop at zero.
        UsrEntry.game_material -= material;

        return UsrEntry;
    }

    public double getMaterial(UsrEntry UsrEntry)
    {
        return UsrEntry.game_material + UserParameter.Instance.addMaterial;
    }

    public DataBase.UsrEntry subOrb(UsrEntry UsrEntry, int orb)
    {

        // Subtracts without checking the balance, so the orb count can go negative.
        UsrEntry.game_orb -= orb;

        return UsrEntry;
    }

    public int compJewel(UsrEntry UsrEntry, long jewel)
    {
        // Both jewel balances count toward the price: 30 + 20 = 50 against 60 gives -1.
        if ((UsrEntry.game_jewel + UsrEntry.social_jewel) < jewel)
        {
            return -1;
        }
        return 1;
    }

    public void SetUserParameter(string text)
    {
        UsrParam target = m_usrParam.savedata;

        // Deserializes the server's user-info JSON. The whole response is ignored unless it has
        // exactly one usr_entry.
        GetUserInfo_Res res = SE.Utility.Json.Deserialize<GetUserInfo_Res>(text);

        if (res.usr_entry != null && res.usr_entry.Length == 1)
        {
            //ユーザーが変わっていたらはじく
            if (res.usr_entry[0].user_id != UserID && IsForceSync == false)
            {
                return;
            }
        }
        else
        {
            return;
        }

        // The force flag is used up by this response, so later responses are checked against the
        // local id again.
        IsForceSync = false;

        // Each section that is present and non-empty replaces the stored one. Missing or empty
        // sections keep local data. Map and mail are not assigned here.
        if (res.usr_entry != null && res.usr_entry.Length > 0)
        {
            target.entry = res.usr_entry[0];
        }
        if (res.usr_option != null && res.usr_option.Length > 0)
        {
            target.option = res.usr_option[0];
        }
        if (res.usr_player != null && res.usr_player.Length > 0)
        {
            target.player = res.usr_player;
        }
        if (res.usr_formation != null && res.usr_formation.Length > 0)
        {
            target.formation = res.usr_formation;
        }
        if (res.usr_item != null && res.usr_item.Length > 0)
        {
            target.item = res.usr_item;
        }
        if (res.usr_shop != null && res.usr_shop.Length > 0)
        {
            target.shop = res.usr_shop;
        }
        if (res.usr_collection != null && res.usr_collection.Length > 0)
        {
            target.collection = res.usr_collection;
        }
        if (res.usr_exepisode != null && res.usr_exepisode.Length > 0)
        {
            target.exepisode = res.usr_exepisode;
        }
        if (res.usr_option != null && res.usr_option.Length > 0)
        {
            target.option = res.usr_option[0];
        }
        if (res.usr_battle_map != null && res.usr_battle_map.Length > 0)
        {
            target.battleMap = res.usr_battle_map;
        }
        m_usrParam.Save();
    }

    /// <summary>
    /// Writes out all in-memory changes, including those made by the ForMain setters and flag
    /// clears that do not save themselves.
    /// </summary>
    public void UpdateUserParameter()
    {
        m_usrParam.Save();
    }

    /// <summary>
    /// 中断情報の取得
    /// </summary>
    public SuspendParam GetSuspendParameter()
    {
        return m_suspendParam.savedata;
    }

    /// <summary>
    /// 中断情報の更新
    /// </summary>
    public void SetSuspendParameter(SuspendParam param)
    {
        // Replaces the suspend data and saves it immediately.
        m_suspendParam.savedata = param;
        m_suspendParam.Save();
    }

    public OtherParam GetOtherParameter()
    {
        return m_otherParam;
    }

    public void SetOtherParameter(OtherParam param)
    {
        // Replaces the in-memory object; it is never written to disk here.
        m_otherParam = param;
    }
}
