/*
 * Loads game master data from six locally saved groups at startup. Once Load or LoadMaster is
 * called, a state machine in Update runs one step per frame. It fetches group 1 from the server,
 * compares its version rows with the saved ones, and downloads only the groups that changed or
 * were never stored. Each fetched group is copied into its SaveManager and written to disk at
 * once, so later runs start from the cached copy. Callers poll IsLoadEnd, IsOldAppVersion and
 * GetMasterLoadError. After loading they read data through the lookup methods, which search the
 * saved arrays; for dated tables they keep only rows active at the current server time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Parameter : MonoBehaviour {
    /// <summary>
    /// Number of saved version rows scanned when matching the server's version rows in
    /// RECIEVE_HEAD.
    /// </summary>
    private const int m_groupMaxNum = 6;

    /// <summary>
    /// One save manager per master group. The number in each name matches the table_group_id used
    /// for server requests and in the RECIEVE_BODY switch. Group 1 holds the system and version
    /// rows.
    /// </summary>
    private SaveManager<MstGroup01> m_gr01 = null;
    private SaveManager<MstGroup02> m_gr02 = null;
    private SaveManager<MstGroup03> m_gr03 = null;
    private SaveManager<MstGroup04> m_gr04 = null;
    private SaveManager<MstGroup05> m_gr05 = null;
    private SaveManager<MstGroup06> m_gr06 = null;

    /// <summary>
    /// Progress callback set by LoadMaster, called with how many groups will be downloaded.
    /// </summary>
    private NowLoadingStart nowLoadingStart;
    /// <summary>
    /// Set by the error callback registered in the NONE state. It holds the server's result, or a
    /// new result with rc -1 when the server passes null. LoadMaster clears it before each load.
    /// </summary>
    public DataBase.DB_Result master_result;

    public DataBase.DB_Result GetMasterLoadError() {
        return master_result;
    }

    //----------------------------------------------------------
    protected static Parameter instance;


    [Serializable]
    public class LevelData {
        public int level;
        public int minExp = 0;
        public int maxExp = 0;
    }

    /**
     * 自身のインスタンスへのアクセサ
     */
    public static Parameter Instance {
        get {
            if(instance == null) {
                // Lazy lookup of a Parameter in the loaded scenes. If none exists the field stays
                // null and the search runs again on the next access.
                instance = (Parameter) FindObjectOfType(typeof (Parameter));
            }

            return instance;
        } 
  }

    /// <summary>
    /// Level table used by GetCharacterLevel, editable in the Inspector. Each row covers an exp
    /// range inclusive at both ends.
    /// </summary>
    [SerializeField]
    public List<LevelData> tblLevelData = new List<LevelData>();


    /// <summary>
    /// Highest group id requested in the NONE state. It starts at 3; LoadMaster lowers it to 1 so
    /// only the header group is requested up front. Load leaves it as it is.
    /// </summary>
    private int m_groupNum = 3;
    //----------------------------------------------------------
    //ロード状態
    private int m_groupLoadCnt;
    /// <summary>
    /// Read index into m_groupLoadFlag, counting how many queued groups RECIEVE_BODY has finished.
    /// </summary>
    private int m_groupLoadFinCnt;
    /// <summary>
    /// True while a load is running. Update does nothing while it is false, and IsLoadEnd returns
    /// its inverse.
    /// </summary>
    private bool m_isLoad;
    /// <summary>
    /// Group being worked on: 1 while the header is awaited, then the group id currently read in
    /// RECIEVE_BODY. GetLoadGroup exposes it.
    /// </summary>
    private int m_count;
    private State m_state;
    /// <summary>
    /// Queue of group ids to download, filled at m_groupLoadCnt and consumed at m_groupLoadFinCnt.
    /// Queued ids are never 0, so the first 0 slot marks the end of the queue.
    /// </summary>
    private int[] m_groupLoadFlag = new int[7];
    //----------------------------------------------------------
    //実行シーケンス
    public enum State {
        NONE = 0,	    // データロード命令受付
        RECIEVE_HEAD,   // データヘッダ取得
        RECIEVE_BODY,	// データ本体取得
        SCENE_END,      // 終了
        /// <summary>
        /// Entered when the server's system row tells this app version to update. The popup opens
        /// once, then the machine idles in the wait state until Load or LoadMaster resets it.
        /// </summary>
        OLD_APP_VERSION_DIALOG,
        OLD_APP_VERSION_DIALOG_WAIT,
    }

    /// <summary>
    /// MstCharacter.param_type: the kind of worker (TemotteManager.MakeTemotte picks its class).
    /// </summary>
    public enum TemotteType {
        SERVENT = 0,
        COLLECT = 1,
        IMPROVE = 2,
        CRANE   = 3,
        CONTENA = 4,
    }

    private void Awake() {
        // Loading the local saves here lets the lookup methods answer from the cached copy before
        // any server load runs.
        Initialize();
    }

    public void Initialize() {
        // Empty, so every save file sits directly under the persistent data path.
        string directorypath = string.Empty;

        m_gr01 = new SaveManager<MstGroup01>(Application.persistentDataPath + "/" + directorypath , SVFileName.GROUP01_NAME);
        m_gr02 = new SaveManager<MstGroup02>(Application.persistentDataPath + "/" + directorypath , SVFileName.GROUP02_NAME);
        m_gr03 = new SaveManager<MstGroup03>(Application.persistentDataPath + "/" + directorypath , SVFileName.GROUP03_NAME);
        m_gr04 = new SaveManager<MstGroup04>(Application.persistentDataPath + "/" + directorypath , SVFileName.GROUP04_NAME);
        m_gr05 = new SaveManager<MstGroup05>(Application.persistentDataPath + "/" + directorypath , SVFileName.GROUP05_NAME);
        m_gr06 = new SaveManager<MstGroup06>(Application.persistentDataPath + "/" + directorypath , SVFileName.GROUP06_NAME);

        // SaveManager.Load only replaces savedata when its file exists; otherwise the object built
        // in the constructor remains.
        m_gr01.Load();
        m_gr02.Load();
        m_gr03.Load();
        m_gr04.Load();
        m_gr05.Load();
        m_gr06.Load();
        // Initialize only reads local files and leaves the machine idle in NONE until Load or
        // LoadMaster sets m_isLoad.
        LoadEnd();

        m_isLoad = false;
        m_count = 1;
        m_state = State.NONE;
    }

    void Update() {
        if(m_isLoad) {
            switch(m_state) {
            case State.NONE:
                // Registered again at each load start, so a failed request stores its result for
                // GetMasterLoadError.
                SE.NetClient.ServerControl.Instance.SetErrorCallBack((res) =>
                {
                    if (res == null)
                    {
                        Debug.Log(this.ToString() + " : rc-1");
                        master_result = new DataBase.DB_Result();
                        master_result.rc = -1;
                    }
                    else
                    {
                        master_result = res;
                    }
                });

                // Requests groups m_count through m_groupNum, each keyed as "Master" plus its id.
                // With LoadMaster that is only group 1, whose response carries the system and
                // version rows.
                for(int i = m_count; i <= m_groupNum; i++) {
                    SE.NetClient.ServerControl.Instance.GetMasterTable(i, "Master" + i);
                }

                // Moves to RECIEVE_HEAD; the requests are polled on later frames.
                m_state++;
                break;
            case State.RECIEVE_HEAD:		//ヘッダ読み込み完了
                // Polled every frame until the group 1 request has finished.
                if (SE.NetClient.ServerControl.Instance.IsConnectEnd("Master" + m_count)) {
                    string json = SE.NetClient.ServerControl.Instance.GetText("Master" + m_count);
                    DataBase.GetMasterTable_Res res = SE.Utility.Json.Deserialize<DataBase.GetMasterTable_Res>(json);

                    // A fresh zero-filled queue and reset counters for this round, so ids from an
                    // earlier load do not carry over.
                    m_groupLoadFlag = new int[ 7 ];
                    m_groupLoadCnt = 0;
                    m_groupLoadFinCnt = 0;
                    // A saved system row means an earlier header was stored, so only changed or
                    // missing groups are fetched. Otherwise the else branch fetches every group
                    // from 2 to 6.
                    if(m_gr01.savedata.system != null) {
                        // The check uses the server's first system row. Only 0 stops the load: it
                        // switches to the update dialog and returns before anything is saved. Both
                        // -1 and 1 fall through to the normal download.
                        int chk = res.mst_system[0].CheckAppVersion();
                        if( chk == -1 ) {		//閾値が-1の場合、該当バージョンをスルー
                        }else if( chk == 0 ) {	//最新バージョンを使ってくれと言われているので、アップデートを促す
                            m_state = State.OLD_APP_VERSION_DIALOG;
                            return;
                        }else if( chk == 1 ) {	//最新バージョンの一つ前で破壊的修正をしないバージョンを指定しているのでスルー
                        }
                        int loadCnt = 0;
                        // For each server version row, the saved row with the same table_group_id
                        // is found. A different version re-downloads the group. An equal version
                        // still re-downloads it when that group's key table in its save is null.
                        // Example: group 3 is saved at version 5 and the server has 6, so group 3
                        // is requested and queued.
                        foreach(DataBase.MstVersion masterversion in res.mst_version) {
                            for(int i = 0; i < m_groupMaxNum; i++) {
                                if(m_gr01.savedata.version[i].table_group_id == masterversion.table_group_id) {
                                    if(m_gr01.savedata.version[i].version != masterversion.version) {
                                        SE.NetClient.ServerControl.Instance.GetMasterTable(masterversion.table_group_id, "Master" + masterversion.table_group_id);
                                        m_groupLoadFlag[m_groupLoadCnt++] = masterversion.table_group_id;
                                        loadCnt++;
                                    } else {
                                        switch( masterversion.table_group_id ) {
                                        case 2:
                                            if(m_gr02.savedata.character == null) {
                                                SE.NetClient.ServerControl.Instance.GetMasterTable(masterversion.table_group_id, "Master" + masterversion.table_group_id);
                                                m_groupLoadFlag[m_groupLoadCnt++] = masterversion.table_group_id;
                                                loadCnt++;
                                            }
                                            break;
                                        case 3:
                                            if(m_gr03.savedata.shop == null) {
                                                SE.NetClient.ServerControl.Instance.GetMasterTable(masterversion.table_group_id, "Master" + masterversion.table_group_id);
                                                m_groupLoadFlag[m_groupLoadCnt++] = masterversion.table_group_id;
                                                loadCnt++;
                                            }
                                            break;
                                        case 4:
                                            if(m_gr04.savedata.privacy == null) {
                                                SE.NetClient.ServerControl.Instance.GetMasterTable(masterversion.table_group_id, "Master" + masterversion.table_group_id);
                                                m_groupLoadFlag[m_groupLoadCnt++] = masterversion.table_group_id;
                                                loadCnt++;
                                            }
                                            break;
                                        case 5:
                                            if(m_gr05.savedata.map == null) {
                                                SE.NetClient.ServerControl.Instance.GetMasterTable(masterversion.table_group_id, "Master" + masterversion.table_group_id);
                                                m_groupLoadFlag[m_groupLoadCnt++] = masterversion.table_group_id;
                                                loadCnt++;
                                            }
                                            break;
                                        case 6:
                                            if(m_gr06.savedata.battle_stage == null) {
                                                SE.NetClient.ServerControl.Instance.GetMasterTable(masterversion.table_group_id, "Master" + masterversion.table_group_id);
                                                m_groupLoadFlag[m_groupLoadCnt++] = masterversion.table_group_id;
                                                loadCnt++;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Reports the number of queued groups, and only when at least one was
                        // queued.
                        if( loadCnt > 0 && nowLoadingStart != null ) {
                            nowLoadingStart(loadCnt);
                        }
                    } else {
                        // First run: every server group from 2 to 6 is requested and queued,
                        // whatever its version.
                        foreach(DataBase.MstVersion masterversion in res.mst_version) {
                            if(masterversion.table_group_id == 1) {
                                continue;
                            }
                            if(masterversion.table_group_id > 6) {
                                continue;
                            }
                            SE.NetClient.ServerControl.Instance.GetMasterTable(masterversion.table_group_id, "Master" + masterversion.table_group_id);
                            m_groupLoadFlag[m_groupLoadCnt++] = masterversion.table_group_id;
                        }
                        if( nowLoadingStart != null ) {
                            // A fixed 5, the count of groups 2 to 6, rather than the number
                            // actually queued.
                            nowLoadingStart(5);
                        }
                    }
                    // The new system and version rows replace the saved ones, and group 1 is
                    // written now, before any body arrives.
                    m_gr01.savedata.system = res.mst_system;
                    m_gr01.savedata.version = res.mst_version;
                    m_gr01.Save();
                    m_state = State.RECIEVE_BODY;
                }
                break;
            case State.RECIEVE_BODY:		//データ本体読み込み
                // A 0 here means the queue was empty from the start or has been used up, and the
                // else branch ends the load.
                m_count = m_groupLoadFlag[ m_groupLoadFinCnt ];
                if(m_count != 0) {
                    // Queued groups are read strictly in queue order. A later group whose request
                    // finishes first waits until every group before it has been read.
                    if(SE.NetClient.ServerControl.Instance.IsConnectEnd("Master" + m_count)) {
                        string json = SE.NetClient.ServerControl.Instance.GetText("Master" + m_count);
                        DataBase.GetMasterTable_Res res = SE.Utility.Json.Deserialize<DataBase.GetMasterTable_Res>(json);

                        // Each case copies all of that group's tables from the response into its
                        // save and writes the file at once. A queued group 1 falls to the default
                        // case and is only consumed.
                        switch(m_groupLoadFlag[ m_groupLoadFinCnt ]) {
                        case 2:
                            m_gr02.savedata.character = res.mst_character;
                            m_gr02.savedata.forge = res.mst_forge;
                            m_gr02.savedata.forge_param = res.mst_forge_param;
                            m_gr02.Save();
                            break;
                        case 3:
                            m_gr03.savedata.shop = res.mst_shop;
                            m_gr03.savedata.social_money_shop = res.mst_social_money_shop;
                            m_gr03.savedata.login = res.mst_login;
                            m_gr03.savedata.gacha = res.mst_gacha;
                            m_gr03.savedata.gacha_item = res.mst_gacha_item;
                            m_gr03.savedata.bonus = res.mst_bonus;
                            m_gr03.Save();
                            break;
                        case 4:
                            m_gr04.savedata.privacy = res.mst_privacy;
                            m_gr04.savedata.policy = res.mst_policy;
                            m_gr04.savedata.exepisode = res.mst_exepisode;
                            m_gr04.savedata.episode = res.mst_episode;
                            m_gr04.Save();
                            break;
                        case 5:
                            m_gr05.savedata.map = res.mst_map;
                            m_gr05.savedata.map_param = res.mst_map_param;
                            m_gr05.savedata.event_trigger = res.mst_event_trigger;
                            m_gr05.savedata.tutorial = res.mst_tutorial;
                            m_gr05.savedata.load_data = res.mst_load_data;
                            m_gr05.Save();
                            break;
                        case 6:
                            m_gr06.savedata.battle_stage = res.mst_battle_stage;
                            m_gr06.savedata.battle_wave = res.mst_battle_wave;
                            m_gr06.savedata.boss = res.mst_boss;
                            m_gr06.savedata.boss_action = res.mst_boss_action;
                            m_gr06.savedata.boss_bonus = res.mst_boss_bonus;
                            m_gr06.savedata.enemy = res.mst_enemy;
                            m_gr06.savedata.battle_help = res.mst_battle_help;
                            m_gr06.Save();
                            break;
                        default:
                            break;
                        }
                        // Advances to the next queued id. Reaching a 0 slot means every queued
                        // group has been stored.
                        m_groupLoadFinCnt ++;
                        if( m_groupLoadFlag[ m_groupLoadFinCnt ] == 0 ) {
                            // LoadEnd only clears m_isLoad; the state stays RECIEVE_BODY until the
                            // next Load or LoadMaster.
                            LoadEnd();
                        }
                    }
                } else {
                    LoadEnd();
                }
                break;
            case State.OLD_APP_VERSION_DIALOG:
                // The state switches first, so the popup opens only on this one frame.
                m_state = State.OLD_APP_VERSION_DIALOG_WAIT;
                // Turns UI input on so the popup can be used.
                Module.EventSystemActive(true);
                // The popup's callback opens a store page through Application.OpenURL.
                CommonObject.Instance.OpenConnectErrorPopup(string.Empty, 0, 2, string.Empty,string.Empty, SE.NetClient.ServerControl.Instance.ServerTime, delegate(){
                    Application.OpenURL( "https://play.google.com/store/apps/details?id=com.example.game" );
                });
                break;
            case State.OLD_APP_VERSION_DIALOG_WAIT:
                break;
            default:
                break;
            }
        }
    }

    /// <summary>
    /// True while the app-version dialog is pending or shown. m_isLoad stays true in these states,
    /// so IsLoadEnd keeps returning false.
    /// </summary>
    public bool IsOldAppVersion() {
        if( m_state == State.OLD_APP_VERSION_DIALOG || m_state == State.OLD_APP_VERSION_DIALOG_WAIT ) {
            return true;
        }
        return false;
    }

    private void LoadEnd()  {
        m_isLoad = false;
    }

    /// <summary>
    /// Starts a load with the current m_groupNum. Unlike LoadMaster, it keeps the previous callback
    /// and master_result.
    /// </summary>
    public void Load() {
        m_isLoad = true;
        m_count = 1;
        m_state = State.NONE;
    }

    /// <summary>
    /// マスターのみ取得する.
    /// </summary>
    /// <param name="call_back">読み込みフェーズが進むたびに呼ばれるコールバック</param>
    public void LoadMaster(NowLoadingStart call_back = null)
    {
        // Cleared so that an error from a previous load is not reported again.
        master_result = null;

        m_isLoad = true;
        m_count = 1;
        m_groupNum = 1;
        m_state = State.NONE;
        nowLoadingStart = call_back;
    }

    /// <summary>
    /// Also true before any load has started, since Initialize leaves m_isLoad false.
    /// </summary>
    public bool IsLoadEnd() {
        if(!m_isLoad) {
            return true;
        }
        return false;
    }

    public int GetLoadGroup() {
        return m_count;
    }

    public DataBase.MstSystem GetSystem() {
        if( m_gr01.savedata.system == null ) {
            return new DataBase.MstSystem() {
                version = "0.0.0.0",
            };
        }
        return m_gr01.savedata.system[0];
    }

    public DataBase.MstVersion[] GetVersion() {
        return m_gr01.savedata.version;
    }

    public DataBase.MstCharacter GetCharacter(int id) {
        // Returns null while group 2 has no character table. Most other lookups pass their arrays
        // straight to Array.Find or FindAll, which throw ArgumentNullException on a null array.
        if(m_gr02.savedata.character == null) {
            return null;
        }
        return Array.Find(m_gr02.savedata.character, m => m.character_id == id);
    }

    /// <summary>
    /// キャラクター一覧を取得する。
    /// </summary>
    public DataBase.MstCharacter[] GetCharacterAll() {
        // Returns the stored array itself, so changes made by a caller alter the cached data.
        return m_gr02.savedata.character;
    }

    /// <summary>
    /// レベル情報を計算して返す
    /// </summary>
    /// <param name="exp">経験値を指定</param>
    /// <returns>レベル情報を返す</returns>
    public int GetCharacterLevel( int exp )
    {
        // Returns the level of the first row whose minExp to maxExp range contains exp, both ends
        // inclusive. exp must fall in some row, because Find returns null when no row matches.
        // Example: rows (1, 0, 99) and (2, 100, 249) give level 2 for exp 100.
        return tblLevelData.Find( m => exp >= m.minExp && exp <= m.maxExp ).level;
    }

    public DataBase.MstForge GetForge(int id) {
        return Array.Find(m_gr02.savedata.forge, m => m.forge_id == id);
    }

    public DataBase.MstForge GetForgeByTypeAndLevel(int type, int level) {
        // First row with both the given type and forge level, or null.
        int id = Array.FindIndex(m_gr02.savedata.forge, m => m.type == type && m.forge_level == level);
        if(id != -1) {
            return m_gr02.savedata.forge[id];
        }
        return null;
    }

    public DataBase.MstForge GetForgeByTypeAndExp(int type, int exp) {
        int index = -1;
        // Returns the last row of this type whose forge_required_exp is at most exp, assuming rows
        // are ordered by rising required exp. The loop stops at the first row needing more than
        // exp and steps back one. Example: required 0, 100 and 300 with exp 150 stops at 300 and
        // returns the 100 row. If no row exceeds exp, the last row is returned; if the first row
        // already exceeds it, that row is returned. No rows of the type gives null.
        DataBase.MstForge[] searchResult = Array.FindAll(m_gr02.savedata.forge, m => m.type == type);
        for(int i = 0; i < searchResult.Length; i++) {
            index = i;
            if(searchResult[i].forge_required_exp > exp) {
                if(i > 0) {
                    index = i - 1;
                }
                break;
            }
        }
        if(index != -1) {
            return searchResult[index];
        }
        return null;
    }

    public DataBase.MstForgeParam GetForgeParamByCharIdAndLevelAndType(int char_id, int level) {
        // The level argument is compared with forge_id.
        int id = Array.FindIndex(m_gr02.savedata.forge_param, m => m.char_id == char_id && m.forge_id == level);
        if(id != -1) {
            return m_gr02.savedata.forge_param[id];
        }
        return null;
    }

    public DataBase.MstForgeParam[] GetForgeParamByCharIdAndTemo(int char_id, int temo) {
        return Array.FindAll(m_gr02.savedata.forge_param, m => m.char_id == char_id && m.temotte == temo);
    }

    public DataBase.MstForgeParam[] GetForgeParamByCharId(int char_id) {
        return Array.FindAll(m_gr02.savedata.forge_param, m => m.char_id == char_id);
    }

    /// <summary>
    /// MstForgeParam一覧を取得する。
    /// </summary>
    public DataBase.MstForgeParam[] GetForgeParamAll() {
        return m_gr02.savedata.forge_param;
    }

    public DataBase.MstShop GetShop(int id) {
        return Array.Find(m_gr03.savedata.shop, m => m.shop_id == id);
    }

    /// <summary>
    /// ショップ一覧を取得する。
    /// </summary>
    public DataBase.MstShop[] GetShopAll() {
        DateTime dTime = SE.NetClient.ServerControl.Instance.ServerTime;

        // Only shops on sale now, judged in server time: the start is inclusive and the end
        // exclusive.
        return Array.FindAll(m_gr03.savedata.shop, m => (m.sell_start_date_ <= dTime && dTime < m.sell_end_date_));
    }

    /// <summary>
    /// 有料通貨ショップ一覧を取得する。
    /// </summary>
    public DataBase.MstSocialMoneyShop[] GetSocialMoneyShopAll() {
        return m_gr03.savedata.social_money_shop;
    }

    /// <summary>
    /// 有料通貨ショップ1商品を取得する。
    /// </summary>
    public DataBase.MstSocialMoneyShop GetSocialMoneyShopProductId(string product_id) {
        // Product ids are compared as exact strings; no match gives null.
        return Array.Find(m_gr03.savedata.social_money_shop, m => m.product_id == product_id);
    }

    /// <summary>
    /// ログインボーナス情報を取得する。
    /// </summary>
    public DataBase.MstLogin[] GetLogin() {
        return m_gr03.savedata.login;
    }

    /// <summary>
    /// ガチャ情報を取得する。
    /// </summary>
    public DataBase.MstGacha GetGacha(int id) {
        return Array.Find(m_gr03.savedata.gacha, m => m.gacha_id == id);
    }

    /// <summary>
    /// ガチャ情報を取得する。
    /// </summary>
    public DataBase.MstGacha[] GetGachaAll() {
        return m_gr03.savedata.gacha;
    }

    /// <summary>
    /// ガチャアイテム情報を取得する。
    /// </summary>
    public DataBase.MstGachaItem[] GetGachaItem(int gacha_item_id) {
        // Every item row with this gacha_item_id, possibly none.
        return Array.FindAll(m_gr03.savedata.gacha_item, m => m.gacha_item_id == gacha_item_id );
    }

    /// <summary>
    /// ボーナス情報を取得する。
    /// </summary>
    public DataBase.MstBonus[] GetBonusList(int bonus_id) {
        return Array.FindAll(m_gr03.savedata.bonus, m => m.bonus_id == bonus_id);
    }

    public DataBase.MstBonus GetBonus(int bonus_id) {
        // First bonus with this id, whereas GetBonusList returns all of them.
        return Array.Find(m_gr03.savedata.bonus, m => m.bonus_id == bonus_id);
    }

    /// <summary>
    /// ポリシー情報を取得する。
    /// </summary>
    public DataBase.MstPolicy[] GetPolicyAll() {
        DateTime dTime = SE.NetClient.ServerControl.Instance.ServerTime;

        return Array.FindAll(m_gr04.savedata.policy, m => (m.start_date_ <= dTime && dTime < m.end_date_) );
    }
    public DataBase.MstPolicy GetPolicy(int id) {
        DateTime dTime = SE.NetClient.ServerControl.Instance.ServerTime;

        // Uses the same half-open server-time window as GetPolicyAll, plus the id, so a policy
        // outside its window gives null.
        return Array.Find(m_gr04.savedata.policy, m => (m.start_date_ <= dTime && dTime < m.end_date_ && m.policy_id == id) );
    }

    /// <summary>
    /// プライバシー情報を取得する。
    /// </summary>
    public DataBase.MstPrivacy[] GetPrivacyAll() {
        DateTime dTime = SE.NetClient.ServerControl.Instance.ServerTime;

        // Privacy rows use the same half-open server-time window as policies.
        return Array.FindAll(m_gr04.savedata.privacy, m => (m.start_date_ <= dTime && dTime < m.end_date_) );
    }

    /// <summary>
    /// 外伝一覧データを取得する。
    /// </summary>
    public DataBase.MstExepisode[] GetExepisodeAll() {
        DateTime dTime = SE.NetClient.ServerControl.Instance.ServerTime;

        return Array.FindAll(m_gr04.savedata.exepisode, i => i.start_date_ <= dTime && dTime < i.end_date_);
    }

    /// <summary>
    /// 外伝データを取得する。
    /// </summary>
    public DataBase.MstExepisode GetExepisode(int episode_id) {
        DateTime dTime = SE.NetClient.ServerControl.Instance.ServerTime;

        // The episode must also be inside its date window, so a matching id outside it gives null.
        return Array.Find(m_gr04.savedata.exepisode, i => (i.start_date_ <= dTime && dTime < i.end_date_ && i.episode_id == episode_id));
    }

    /// <summary>
    /// 本編データを取得する。
    /// </summary>
    public DataBase.MstEpisode GetEpisode(int episode_id) {
        // Main episodes have no date filter, unlike GetExepisode.
        return Array.Find(m_gr04.savedata.episode, m => m.episode_id == episode_id);
    }

    /// <summary>
    /// 本編データ一覧を取得する。
    /// </summary>
    public DataBase.MstEpisode[] GetEpisodeAll() {
        return m_gr04.savedata.episode;
    }

    /// <summary>
    /// マップ情報を取得する。
    /// </summary>
    public DataBase.MstMap GetMap(int world_id, int id) {
        // Map rows are keyed by world id and map id together.
        return Array.Find(m_gr05.savedata.map, m =>m.world_id == world_id && m.map_id == id);
    }
    public DataBase.MstMap[] GetMapAll() {
        return m_gr05.savedata.map;
    }

    public DataBase.MstMapParam GetMapParam(int world_id, int id) {
        return Array.Find(m_gr05.savedata.map_param, m =>m.world_id == world_id && m.map_id == id);
    }
    public DataBase.MstMapParam[] GetMapParamAll() {
        return m_gr05.savedata.map_param;
    }

    public DataBase.MstEventTrigger GetEventTrigger(int world_id, int id, int tower_no) {
        // Matches world, map and tower number together; null if there is none.
        return Array.Find(m_gr05.savedata.event_trigger, m =>m.world_id == world_id && m.map_id == id && m.tower_no == tower_no);
    }
    public DataBase.MstEventTrigger[] GetEventTriggerAll() {
        return m_gr05.savedata.event_trigger;
    }
    public DataBase.MstTutorial[] GetTutorial(int tutorial_id) {
        return Array.FindAll(m_gr05.savedata.tutorial, m => m.tutorial_id == tutorial_id);
    }
    public DataBase.MstTutorial GetTutorialByPageNo(int tutorial_id, int pageNo) {
        // One page of a tutorial, whereas GetTutorial returns all of its pages.
        return Array.Find(m_gr05.savedata.tutorial, m => m.tutorial_id == tutorial_id && m.page_no == pageNo);
    }

    public DataBase.MstLoadData[] GetLoadData(int item_id) {
        return Array.FindAll(m_gr05.savedata.load_data, m=>m.item_id == item_id);
    }
    public DataBase.MstLoadData[] GetLoadDataAll() {
        return m_gr05.savedata.load_data;
    }

    public DataBase.MstBattleStage[] GetBattleStageByMapIdAll(int map_id) {
        return Array.FindAll(m_gr06.savedata.battle_stage, m=>m.map_id == map_id);
    }
    public DataBase.MstBattleStage[] GetBattleStageByStageIdAll(int stage_id) {
        return Array.FindAll(m_gr06.savedata.battle_stage, m=>m.stage_id == stage_id);
    }
    public DataBase.MstBattleStage GetBattleStageByStageId(int stage_id) {
        // First stage with this id; GetBattleStageByStageIdAll returns every such row.
        return Array.Find(m_gr06.savedata.battle_stage, m=>m.stage_id == stage_id);
    }

    public DataBase.MstBattleWave[] GetBattleWaveByStageId(int stage_id) {
        return Array.FindAll(m_gr06.savedata.battle_wave, m=>m.stage_id == stage_id);
    }

    /// <summary>
    /// Despite the All suffix, only the rows of this boss are returned.
    /// </summary>
    public DataBase.MstBoss[] GetBossAll(int boss_id) {
        return Array.FindAll(m_gr06.savedata.boss, m=>m.boss_id == boss_id);
    }

    public DataBase.MstBossAction[] GetBossActionAll(int boss_id) {
        return Array.FindAll(m_gr06.savedata.boss_action, m=>m.boss_id == boss_id);
    }

    public DataBase.MstEnemy GetEnemy(int enemy_id) {
        return Array.Find(m_gr06.savedata.enemy, m=>m.enemy_id == enemy_id);
    }
    public DataBase.MstEnemy[] GetEnemyAll(int enemy_id) {
        // Every enemy row with this id, whereas GetEnemy returns the first.
        return Array.FindAll(m_gr06.savedata.enemy, m=>m.enemy_id == enemy_id);
    }

    public DataBase.MstBossBonus[] GetBossBonusAll(int boss_id) {
        return Array.FindAll(m_gr06.savedata.boss_bonus, m=>m.boss_id == boss_id);
    }

    public DataBase.MstBattleHelp[] GetBattleHelp() {
        // The whole help table, unfiltered.
        return m_gr06.savedata.battle_help;
    }
}
