/*
 * Drives one character's panel on a formation screen. Initialize builds the panel from a player
 * record: a grid of stamp icons for temo_count, the character sprite, a draggable face icon, a
 * count label and recovery buttons. Update runs every frame. It re-evaluates which recovery button
 * is shown, starts a drag when the mouse goes down over an icon, and steps a small state machine
 * that confirms and then spends a potion through the server. SetDropPosition must fill the drop
 * slots before a drag, because the slot arrays go to DragDropObject. Release destroys everything
 * Initialize created under content_obj and the count holder.
 */
using System;
using SE.Utility;
using UnityEngine;

/// <summary>
/// One panel per player; a null player still builds a hidden stamp grid and an empty face icon.
/// </summary>
public class FormationWin : MonoBehaviour {
    /// <summary>
    /// Item-use flow driven by Update: CONFIRM opens the popup, CONFIRM_WAIT waits for it to close,
    /// USE_ITEM sends the request, USE_ITEM_WAIT idles until the server callback returns the state
    /// to NONE.
    /// </summary>
    public enum State {
        NONE,
        CONFIRM,
        CONFIRM_WAIT,
        USE_ITEM,
        USE_ITEM_WAIT,
        SCENE_END,
    }
    /// <summary>
    /// Exposed through GetStatus; drag start is only checked while this is NONE.
    /// </summary>
    private State state;

    public GameObject content_obj;

    public GameObject root_obj;
    public GameObject mask_obj;

    /// <summary>
    /// Indexed by the constants below: 0 is the character image, 1 and 2 give the positions
    /// returned by GetLUPos and GetRDPos, 3 holds the count label, 4 and 5 are the two recovery
    /// buttons, so at least six entries are required.
    /// </summary>
    public GameObject[] partsObj;
    public UnityEngine.UI.Text[] textObj;
    /// <summary>
    /// The code here only toggles index BUTTON_RECOVERY2, the button that sits alongside
    /// partsObj[PARTS_RC2].
    /// </summary>
    public UnityEngine.UI.Button[] button;

    /// <summary>
    /// Two frames: index 0 is the default and index 1 replaces it for character id 29.
    /// </summary>
    public GameObject[] frameObj;

    private const string PREFAB_PATH = "Prefab/TemotteIcon";
    private const string PREFAB_PATH2 = "Prefab/ServentIcon";
    private const int TEMO_TEXT = 0;

    private const int CHAR_IMG = 0;
    private const int PARTS_TEMO_NUM = 3;
    private const int PARTS_RC = 4;
    private const int PARTS_RC2 = 5;

    private const int BUTTON_RECOVERY = 0;
    private const int BUTTON_RECOVERY2 = 1;
    /// <summary>
    /// Sized for the larger grid: dispTemmotte fills slots 0 to 14 and dispTemmotte2 fills 0 to 5;
    /// redispTemmotte reads all 15.
    /// </summary>
    private GameObject[] temoObject = new GameObject[20];

    private GameObject prefab_resource;
    private GameObject prefab_resource2;


    DataBase.UsrPlayer usrPlayer;
    private int formId;

    /// <summary>
    /// Base for the face icon; MakeFace offsets it by (+50, -100), placing the icon at (80, -90).
    /// </summary>
    private Vector2 FacePos = new Vector2(30, 10);

    // ドラッグ
    private bool DragEnable = false;

    /// <summary>
    /// World position of the mouse at drag start, handed to DragDropObject as its reference point.
    /// </summary>
    private Vector3 oldScreenToWorldPointPosition;

    private GameObject DragDropObj = null;

    /// <summary>
    /// Eight drop slots; SetDropPosition marks a slot 1 and stores its corners. The arrays are
    /// passed by reference to each DragDropObject, so slots set later are still seen by an object
    /// created earlier.
    /// </summary>
    private int[] DropPosUse = new int[8];
    private Vector2[] DropPositionLU = new Vector2[8];
    private Vector2[] DropPositionRD = new Vector2[8];
    private GameObject selectObject = null;

    public Canvas rootCanvas;
    /// <summary>
    /// Cleared at the top of every Update and set only in the frame a drag starts, which is what
    /// limits getSelectObj to that frame.
    /// </summary>
    private bool MakeSelectObjFlag = false;

    FontManager FM;

    /// <summary>
    /// The position of mstChar.type in this table selects the sprite in
    /// CommonObject.Instance.temoMarkSprite; an unknown type falls back to index 0.
    /// </summary>
    private string[] attrNameTbl = {"BLUE", "GRAY", "GREEN", "RED", "VIOLET"};
    GameObject temoNumObject;
    private GameObject prefab_font_resource;

    private DataBase.MstCharacter mstChar;

    /// <summary>
    /// Count of entries in RecoveryPlayerId; reset to 0 by Initialize and advanced by the
    /// character-30 branch of RecoveryPlayer, which stores into an array of 100.
    /// </summary>
    public int RecoveryPlayerCnt = 0;
    public int[] RecoveryPlayerId = new int[100];

    private const string PREFAB_FONT_PATH = "Prefab/FontText";

    private PopupWindow popupObject = null;
    /// <summary>
    /// Written by the popup callback useItem; CONFIRM resets it to 0, so closing the popup without
    /// a choice cancels.
    /// </summary>
    private int execStatus;

    DataBase.DB_Result purchase_item_res;
    private DataBase.MstForgeParam mstForgeParam;

    /// <summary>
    /// Delegate invoked with the player id after a direct recovery in RecoveryPlayer; it may be
    /// null.
    /// </summary>
    private FormationRecovery SR = null;

    void Start ()
    {
    }
    /// <summary>
    /// Set by MakeFace and attached only to the face icon of a real player.
    /// </summary>
    ServentContent.ContentClick content_click_listener = null;
    // Update is called once per frame
    void Update ()
    {
        // The first half recomputes recovery-button visibility every frame, so changes in items or
        // recovery state show without a call to Initialize.
        ServentContent sc;
        Transform LUtrans, RDtrans;
        OtherParam otherParam = null;

        // Until UserParameter exists nothing runs, including the state machine and drag detection.
        if(UserParameter.Instance == null) {
            return;
        }
        otherParam = UserParameter.Instance.GetOtherParameter();

        MakeSelectObjFlag = false;
        // AdvanceMode picks which button is shown, but the line after this block hides PARTS_RC in
        // every case, so only the PARTS_RC2 choice survives into the checks below.
        if(otherParam.AdvanceMode == 0) {
            partsObj[PARTS_RC].SetActive(true);
            partsObj[PARTS_RC2].SetActive(false);
        }
        else {
            partsObj[PARTS_RC].SetActive(false);
            partsObj[PARTS_RC2].SetActive(true);
        }
        partsObj[PARTS_RC].SetActive(false);
        if(this.usrPlayer != null) {
            if(mstChar != null) {
                // Servent type: PARTS_RC2 shows only while recovery is needed. Its button is
                // clickable when the EXP_POTION count is nonzero; a missing item record counts as
                // 0.
                if(mstChar.param_type == (int)Parameter.TemotteType.SERVENT) {
                    if(TemotteRecovery.isPlayerNeedRecovery(this.usrPlayer) == false) {
                        partsObj[PARTS_RC].SetActive(false);
                        partsObj[PARTS_RC2].SetActive(false);
                    }
                    else {
                        partsObj[PARTS_RC2].SetActive(true);
                        
                        //２つくらいしか回復薬が出ないので、切り替えはなしにします
                        DataBase.UsrItem getItem = UserParameter.Instance.GetItemId(Define.ITEM.EXP_POTION);
                        if(getItem != null) {
                            partsObj[PARTS_RC2].GetComponent<RecoveryButton>().Initialize(getItem.item_num, 4);
                            if(getItem.item_num != 0) {
                                this.button[BUTTON_RECOVERY2].interactable = true;
                            }
                            else {
                                this.button[BUTTON_RECOVERY2].interactable = false;
                            }
                        }
                        else {
                            partsObj[PARTS_RC2].GetComponent<RecoveryButton>().Initialize(0, 4);
                            this.button[BUTTON_RECOVERY2].interactable = false;
                        }
                    }
                }
                else {
                    // Any other type keeps the buttons only for character id 30.
                    if(this.usrPlayer.character_id != 30)//黄テモでなければ回復表示しない
                    {
                        partsObj[PARTS_RC].SetActive(false);
                        partsObj[PARTS_RC2].SetActive(false);
                    }
                    else
                    {
                        // While IsPlayerRecovery is true, both buttons are hidden and cont_ad is
                        // reset to 0 and stored again; this write repeats every frame the
                        // condition holds.
                        if(TemotteRecovery.IsPlayerRecovery(this.usrPlayer)) {//全回復からのカウントダウンは何もなし
                            partsObj[PARTS_RC].SetActive(false);
                            partsObj[PARTS_RC2].SetActive(false);
							//リセット
							usrPlayer.cont_ad = 0;
							UserParameter.Instance.SetPlayer(usrPlayer);
						}
						else {
                            //回復は消しておく
                            if(this.usrPlayer.cont_ad != 0) {
                                partsObj[PARTS_RC].SetActive(false);
                                partsObj[PARTS_RC2].SetActive(false);
                            }
                        }
                    }
                }
            }
        }
        else {
            partsObj[PARTS_RC].SetActive(false);
            partsObj[PARTS_RC2].SetActive(false);
        }

        // Only one case advances per frame, so each transition shows up in the next frame's
        // Update.
        switch(state) {
        case State.NONE:
            //形態ドラッグ開始
            if(DragEnable && Input.GetMouseButtonDown(0)) {
                Vector3 mousePosition = Input.mousePosition;
                mousePosition.z = 10.0f;
                mousePosition = Input.mousePosition;
				// Hit testing is done in world space, matching the world positions of the corner
				// children read below.
				Vector3 screenToWorldPointPosition = Camera.main.ScreenToWorldPoint(mousePosition);

				oldScreenToWorldPointPosition = screenToWorldPointPosition;

				DragDropObj = null;

                if(content_obj != null) {
                    // Each ServentContent child of content_obj is tested against its objectLU and
                    // objectRD children from MakeServentIcon. The test is strict: with LU (0,0)
                    // and RD (2,2), the point (1,1) hits, but (0,1) on the edge does not. Every
                    // icon that contains the point gets its own copy, and selectObject keeps the
                    // last one.
                    foreach(Transform objtrans in content_obj.transform) {
                        sc = objtrans.GetComponent<ServentContent>();
                        if(sc != null) {
                            LUtrans = null;
                            RDtrans = null;
                            foreach(Transform sctrans in objtrans.transform) {
                                if(sctrans.name == "objectLU") {
                                    LUtrans = sctrans.gameObject.transform;
                                }
                                if(sctrans.name == "objectRD") {
                                    RDtrans = sctrans.gameObject.transform;
                                }
                            }
                            if(LUtrans != null && RDtrans != null) {
                                if(screenToWorldPointPosition.x > LUtrans.position.x && screenToWorldPointPosition.x < RDtrans.position.x
                                    && screenToWorldPointPosition.y > LUtrans.position.y && screenToWorldPointPosition.y < RDtrans.position.y) {
                                    DragDropObj = objtrans.gameObject;

                                    Vector2 pos2 = DragDropObj.transform.position;
                                    Vector2 scale2 = DragDropObj.transform.localScale;

                                    // The original is hidden so that only the dragged copy is
                                    // visible; DragDropObject receives the original to deal with
                                    // after the drop.
                                    objtrans.gameObject.SetActive(false);	// 入れ物非表示

                                    ServentContent sentent = DragDropObj.GetComponent<ServentContent>();

                                    // Mode 1 parents the copy to rootCanvas rather than
                                    // content_obj, so it is drawn and moved outside the scrolling
                                    // content.
                                    selectObject = this.MakeServentIcon(1, 0, sentent.id, sentent.playerId);
                                    selectObject.transform.position = new Vector2(pos2.x, pos2.y);
                                    selectObject.transform.localScale = new Vector2(scale2.x, scale2.y);

                                    selectObject.AddComponent<DragDropObject>();
                                    DragDropObject dragDropObject = selectObject.GetComponent<DragDropObject>();
                                    // Passes formId, the start point, the shared drop-slot arrays,
                                    // the hidden original and its player id.
                                    dragDropObject.Initialize(1, formId, oldScreenToWorldPointPosition, DropPosUse, DropPositionLU, DropPositionRD, DragDropObj, sentent.playerId);
                                    MakeSelectObjFlag = true;
                                }
                            }
                        }
                    }
                }

            }
            break;

        case State.CONFIRM:
            // The popup calls useItem with its result; the mask blocks other input until the popup
            // closes.
            this.popupObject = PopupWindow.MakePopupWindow(this.root_obj.transform);
            this.popupObject.Initialize(string.Empty + Define.itemName + "を使用しますか", 1, 2, 3, this.useItem, "ic_item_ether1");
            this.mask_obj.SetActive(true);
            this.execStatus = 0;

            this.state = State.CONFIRM_WAIT;
            break;

        case State.CONFIRM_WAIT:
            // Waits until the popup deactivates itself, then destroys it. Only an execStatus of 1
            // goes on to the server request.
            if(this.popupObject.IsActiveAndEnabled() == false) {
                Destroy(this.popupObject.gameObject);
                this.mask_obj.SetActive(false);

                if(this.execStatus == 1) {
                    this.state = State.USE_ITEM;
                }
                else {
                    this.state = State.NONE;
                }
            }
            break;

        case State.USE_ITEM:
            // The state moves to USE_ITEM_WAIT before the request, so it is sent once; the
            // callback sets NONE on success and on error alike.
            this.state = State.USE_ITEM_WAIT;

            SE.NetClient.ServerControl.Instance.useItem(Define.ITEM.EXP_POTION ,this.usrPlayer.player_id, 1, null, (string jsonStr) => {
                Debug.Log("jsonStrGetItem" + jsonStr);
                // The reply is parsed twice: first as DB_Result for the error flag, then as
                // BuyOrGetItem_Res for the updated item list.
                this.purchase_item_res = SE.Utility.Json.Deserialize<DataBase.DB_Result>(jsonStr);
                if(!this.purchase_item_res.IsError) {
                    Debug.Log("buy success!!");

                    DataBase.BuyOrGetItem_Res item_list = SE.Utility.Json.Deserialize<DataBase.BuyOrGetItem_Res>(jsonStr);
                    // The stored items are replaced only when the list is non-empty, so an empty
                    // reply leaves the local counts as they were.
                    if(item_list.item_list != null && item_list.item_list.GetLength(0) != 0) {
                        UserParameter.Instance.SetItem(item_list.item_list);
                    }

                    // Applies the recovery with Define.RECOVERY_ITEM, which runs the same refill
                    // path as the direct button.
                    RecoveryPlayer(Define.RECOVERY_ITEM);

                    DataBase.UsrItem getItem = UserParameter.Instance.GetItemId(Define.ITEM.EXP_POTION);
                    // Refreshes the count shown on PARTS_RC2; if the potion record is gone, the
                    // button is disabled instead.
                    if(getItem != null) {
                        partsObj[PARTS_RC2].GetComponent<RecoveryButton>().Initialize(getItem.item_num, 4);
                    }
                    else {
                        this.button[BUTTON_RECOVERY2].interactable = false;
                    }
                }
                else {
                    Debug.Log( this.ToString() + " : rc" + purchase_item_res.rc + " " + purchase_item_res.err );
                }
                this.state = State.NONE;
            });

            break;
        case State.USE_ITEM_WAIT:
            break;
        }
    }

    /// <summary>
    /// Call once after creation: stores the player, form id and recovery callback, looks up master
    /// data, then builds the frame, stamps, character, face icon, buttons and count label in that
    /// order.
    /// </summary>
    public void Initialize(DataBase.UsrPlayer playerData, int FormId, FormationRecovery s_r) {
        this.usrPlayer = playerData;
        this.formId = FormId;
        this.SR = s_r;
        RectTransform rec;
        if(this.usrPlayer != null)
            this.mstChar = Parameter.Instance.GetCharacter(this.usrPlayer.character_id);

        frameObj[0].SetActive(true);
        frameObj[1].SetActive(false);
        if(this.usrPlayer != null)
            if(usrPlayer.character_id == 29) {
                frameObj[0].SetActive(false);
                frameObj[1].SetActive(true);
            }

        if(this.usrPlayer != null) {
            if(this.usrPlayer.character_id != 29)//黄テモは表示しない
            {
                dispTemmotte();
            }
            else
            {
                dispTemmotte2();
            }
        }
        else {
            dispTemmotte();
        }
        if(usrPlayer != null) {
            MakeSDChara(usrPlayer.character_id, true);
        }
        else {
            // With no player the character image is hidden and no face icon is made.
            partsObj[CHAR_IMG].SetActive(false);
        }
        if(usrPlayer != null) {
            MakeFace(usrPlayer);
        }

        // Same visibility rules as Update, applied once so the buttons are right before the first
        // frame.
        OtherParam otherParam = UserParameter.Instance.GetOtherParameter();
        if(otherParam.AdvanceMode == 0) {
            partsObj[PARTS_RC].SetActive(true);
            partsObj[PARTS_RC2].SetActive(false);
        }
        else {
            partsObj[PARTS_RC].SetActive(false);
            partsObj[PARTS_RC2].SetActive(true);
        }
        partsObj[PARTS_RC].SetActive(false);
        if(this.usrPlayer != null) {
            if(mstChar.param_type == (int)Parameter.TemotteType.SERVENT) {
                if(TemotteRecovery.isPlayerNeedRecovery(this.usrPlayer) == false) {
                    partsObj[PARTS_RC].SetActive(false);
                    partsObj[PARTS_RC2].SetActive(false);
                }
                else {
                    partsObj[PARTS_RC2].SetActive(true);
                    
                    //２つくらいしか回復薬が出ないので、切り替えはなしにします
                    DataBase.UsrItem getItem = UserParameter.Instance.GetItemId(Define.ITEM.EXP_POTION);
                    if(getItem != null) {
                        partsObj[PARTS_RC2].GetComponent<RecoveryButton>().Initialize(getItem.item_num, 4);
                        if(getItem.item_num != 0) {
                            this.button[BUTTON_RECOVERY2].interactable = true;
                        }
                        else {
                            this.button[BUTTON_RECOVERY2].interactable = false;
                        }
                    }
                    else {
                        partsObj[PARTS_RC2].GetComponent<RecoveryButton>().Initialize(0, 4);
                        this.button[BUTTON_RECOVERY2].interactable = false;
                    }
                }
            }
            else {
                if(this.usrPlayer.character_id != 30)//黄テモでなければ回復表示しない
                {
                    partsObj[PARTS_RC].SetActive(false);
                    partsObj[PARTS_RC2].SetActive(false);
                }
                else
                {
                    if(TemotteRecovery.IsPlayerRecovery(this.usrPlayer)) {//全回復からのカウントダウンは何もなし
                        partsObj[PARTS_RC].SetActive(false);
                        partsObj[PARTS_RC2].SetActive(false);
                    }
                    else {
                        partsObj[PARTS_RC2].SetActive(true);
                        
                        //２つくらいしか回復薬が出ないので、切り替えはなしにします
                        DataBase.UsrItem getItem = UserParameter.Instance.GetItemId(Define.ITEM.EXP_POTION);
                        if(getItem != null) {
                            partsObj[PARTS_RC2].GetComponent<RecoveryButton>().Initialize(getItem.item_num, 4);
                            if(getItem.item_num != 0) {
                                this.button[BUTTON_RECOVERY2].interactable = true;
                            }
                            else {
                                this.button[BUTTON_RECOVERY2].interactable = false;
                            }
                        }
                        else {
                            partsObj[PARTS_RC2].GetComponent<RecoveryButton>().Initialize(0, 4);
                            this.button[BUTTON_RECOVERY2].interactable = false;
                        }
                    }
                }
            }
        }
        else {
            partsObj[PARTS_RC].SetActive(false);
            partsObj[PARTS_RC2].SetActive(false);
        }

        // The prefab is loaded once and cached until Release clears the other caches.
        if(this.prefab_font_resource == null) {
            this.prefab_font_resource = Resources.Load(PREFAB_FONT_PATH) as GameObject;
        }
        this.temoNumObject = UnityEngine.Object.Instantiate(prefab_font_resource);

        rec = partsObj[PARTS_TEMO_NUM].GetComponent<RectTransform>();
        Vector2 rec2 = rec.sizeDelta;
        // Offsets the label left by half the holder's width plus 4; a width of 100 gives an x of
        // -46.
        rec2.x = -(rec2.x) / 2 + 4;
        rec2.y = 0;

        this.temoNumObject.transform.SetParent(partsObj[PARTS_TEMO_NUM].transform, false);

        this.FM = this.temoNumObject.GetComponent<FontManager>();
        // The count label is built from the font prefab and parented to partsObj[PARTS_TEMO_NUM];
        // RemoveTemotteFont destroys it.
        this.FM.Initialize(5, 18, rec2, FontManager.DispState.CENTER);
        if(this.usrPlayer != null && mstChar != null) {
            if(mstChar.param_type == (int)Parameter.TemotteType.SERVENT) {
                // Shows current over capacity; temo_count 3, temo_max_count 5 and temo_offset 2
                // give "3/7".
                FM.SetFigureString(this.usrPlayer.temo_count + "/" + (this.usrPlayer.temo_max_count + this.usrPlayer.temo_offset));
            }
            else {
                if(this.usrPlayer.character_id == 29) {
                    // For character id 29 the denominator comes from the forge parameter for its
                    // work level plus work_offset, truncated to int.
                    this.mstForgeParam = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(this.usrPlayer.character_id, this.usrPlayer.work_level);
                    
                    FM.SetFigureString(this.usrPlayer.temo_count + "/" + (int)(this.mstForgeParam.work + this.usrPlayer.work_offset));
                }
            }
        }

        // Both buttons end up hidden here; the next Update recomputes which one to show.
        partsObj[PARTS_RC].SetActive(false);
        partsObj[PARTS_RC2].SetActive(false);
        // Starts a new list of recovered player ids for this panel.
        RecoveryPlayerCnt = 0;
    }

    // テモッテ表示
    private void dispTemmotte() {
        GameObject gameObject;
        RectTransform rec;
        Vector2 tmpPos;

        int idx = 0;

        if(prefab_resource == null) {
            prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
        }


        for(int i = 0; i < 15; i++) {
            gameObject = UnityEngine.Object.Instantiate(prefab_resource);
            gameObject.transform.SetParent(content_obj.transform, false);
            gameObject.name = "temotto";

            int typeIdx;
            if(this.mstChar != null) {
                // This grid uses the class's own attrNameTbl, while dispTemmotte2 uses
                // Define.attrNameTbl.
                typeIdx = Array.IndexOf(attrNameTbl, this.mstChar.type);
                if(typeIdx < 0) {
                    typeIdx = 0;
                }
            }
            else {
                typeIdx = 0;
            }
            Sprite sprite = CommonObject.Instance.temoMarkSprite[typeIdx];

            gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sprite;

            rec = gameObject.GetComponent<RectTransform>();
            tmpPos.x = 32.0f + 32.0f * (idx % 5);
            tmpPos.y = -220.0f - 32.0f * (idx / 5);
            rec.anchoredPosition = new Vector2(tmpPos.x, tmpPos.y);

            temoObject[i] = gameObject;

            if(this.usrPlayer != null) {
                if(this.mstChar != null) {
                    if(i >= this.usrPlayer.temo_count || this.mstChar.param_type != (int)Parameter.TemotteType.SERVENT) {
                        gameObject.SetActive(false);
                    }
                }
            }
            else {
                gameObject.SetActive(false);
            }

            idx++;
        }
    }
    /// <summary>
    /// Builds 6 stamps in three columns, 48 units apart horizontally and 30 vertically; idx 4 lands
    /// at (80, -250). It dereferences both usrPlayer and mstChar, so both must be set; Initialize
    /// calls it only with a player.
    /// </summary>
    public void dispTemmotte2() {
        GameObject gameObject;
        RectTransform rec;
        Vector2 tmpPos;
        Sprite sprite;

        int col;
        int idx = 0;

        //２行３列で。
        col = 3;

        if(prefab_resource == null) {
            prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
        }


        for(int i = 0; i < 6; i++) {
            gameObject = UnityEngine.Object.Instantiate(prefab_resource);
            gameObject.transform.SetParent(content_obj.transform, false);
            gameObject.name = "temotto";

            int typeIdx = Array.IndexOf(Define.attrNameTbl, this.mstChar.type);
            if(typeIdx < 0) {
                typeIdx = 0;
            }
            sprite = CommonObject.Instance.temoMarkSprite[typeIdx];

            gameObject.GetComponent<UnityEngine.UI.Image>().sprite = sprite;

            rec = gameObject.GetComponent<RectTransform>();
            tmpPos.x = 32.0f + 48.0f * (idx % col);

            tmpPos.y = -220.0f - 30.0f * (idx / col);
            rec.anchoredPosition = new Vector2(tmpPos.x, tmpPos.y);

            temoObject[i] = gameObject;


            // Shows only the first temo_count stamps.
            if(i >= this.usrPlayer.temo_count) {
                gameObject.SetActive(false);
            }

            idx++;
        }
    }
    /// <summary>
    /// Re-shows the first temo_count of the 15 stamps after a refill. It needs the 15-slot grid
    /// from dispTemmotte, because every temoObject entry up to 14 is dereferenced.
    /// </summary>
    private void redispTemmotte() {
        for(int i = 0; i < 15; i++) {
            if(i < this.usrPlayer.temo_count) {
                temoObject[i].SetActive(true);
            }
            else {
                temoObject[i].SetActive(false);
            }
        }
    }
    private void setCharImg(int charId) {
        // The id is zero-padded to six digits, so 42 loads "images/Servent/000042"; the sprite
        // covers the whole texture with a centered pivot.
        String imageUrl = String.Format("images/Servent/{0:000000}", charId);

        Texture2D cardTexture = Resources.Load(imageUrl) as Texture2D;
        Sprite cardSprite = Sprite.Create(cardTexture, new Rect(0, 0, cardTexture.width, cardTexture.height), new Vector2(0.5f, 0.5f));

        partsObj[CHAR_IMG].GetComponent<UnityEngine.UI.Image>().sprite = cardSprite;
        partsObj[CHAR_IMG].SetActive(true);
    }
    // その他のキャラ描画
    private void MakeSDChara(int i_id, bool is_servent) {
        if(i_id == 0) {
            return;
        }
        DataBase.MstCharacter mstCharData = Parameter.Instance.GetCharacter(i_id);
        if(mstCharData == null) {
            return;
        }
        GameObject Load_obj = Resources.Load("Prefab/Temotte") as GameObject;
        GameObject gameObject = UnityEngine.Object.Instantiate(Load_obj);

        gameObject.transform.SetParent(this.content_obj.transform, false);
        // The name only records the role; each call uses the same suffix of 1.
        if(is_servent) {
            gameObject.name = String.Format("Servent_{0:00}", 1);
        }
        else {
            gameObject.name = String.Format("Support_{0:000}", 1);
        }

        ServentChara tc = null;

        switch((Parameter.TemotteType)mstCharData.param_type) {
        case Parameter.TemotteType.SERVENT:
            tc = gameObject.AddComponent<ServentChara>();
            break;

        case Parameter.TemotteType.COLLECT:
            tc = gameObject.AddComponent<CollectChara>();
            break;

        case Parameter.TemotteType.IMPROVE:
            tc = gameObject.AddComponent<ImprovementChara>();
            break;

        case Parameter.TemotteType.CRANE:
            tc = gameObject.AddComponent<CraneChara>();
            break;
        //NPC（コンテナ）の場合。
        case Parameter.TemotteType.CONTENA:
            tc = gameObject.AddComponent<ContenaChara>();
            break;
        }

        // After Init, the model is fixed at unit scale and position (80, 160).
        tc.Init(i_id, 0, null, usrPlayer, false, true);
        tc.ChangeScale(new Vector3(1.0f, 1.0f, 1.0f));
        tc.ChangePos(new Vector2(80.0f, 160.0f));

        float abilityRate;
        abilityRate = usrPlayer.hp / usrPlayer.hp_max;

        // A player whose hp divided by hp_max falls below 0.1 starts in the TIRED animation.
        if(abilityRate < 0.1f) {
            tc.AnimationPlay(TemotteBase.AnimationType.TIRED);
        }
    }
    private void MakeFace(DataBase.UsrPlayer usrPlayer) {
        // Only the face of a real player gets the click listener; the empty face from the null
        // branch does not respond to clicks.
        this.content_click_listener = this.ContentClickButton;
        RectTransform rec;
        GameObject gameObject;
        if(usrPlayer != null) {
            gameObject = this.MakeServentIcon(0, 0, usrPlayer.character_id, usrPlayer.player_id);

            rec = gameObject.GetComponent<RectTransform>();
            rec.anchoredPosition = new Vector2(FacePos.x + 50.0f, FacePos.y - 100.0f);
            gameObject.GetComponent<ServentContent>().SetContentClickListener(this.content_click_listener);
        }
        else {
            gameObject = this.MakeServentIcon(0, 0, 0);

            rec = gameObject.GetComponent<RectTransform>();
            rec.anchoredPosition = new Vector2(FacePos.x + 50.0f, FacePos.y - 100.0f);
        }
    }

    /// <summary>
    /// Builds a face icon. Mode 0 parents it to content_obj, where the drag test looks for it; any
    /// other Mode parents it to rootCanvas, as used for the dragged copy. The sprite is loaded only
    /// for servent_id of 0 or more. The ServentContent fields are filled so DragDropObject and the
    /// click listener can identify the player.
    /// </summary>
    public GameObject MakeServentIcon(int Mode, int idx, int servent_id, int player_id = 0) {
        if(prefab_resource2 == null) {
            prefab_resource2 = Resources.Load(PREFAB_PATH2) as GameObject;
        }
        GameObject gameObject = UnityEngine.Object.Instantiate(prefab_resource2);

        if(Mode == 0) {
            gameObject.transform.SetParent(content_obj.transform, false);
        }
        else {
            gameObject.transform.SetParent(rootCanvas.transform, false);
        }

        gameObject.name = string.Format("icon_{0:000000}", servent_id);

        if(servent_id >= 0) {
            string imageUrl = String.Format("images/ServentIcon/ic_{0:000000}", servent_id);
            Sprite faceSprite = Resources.Load<Sprite>(imageUrl);

            gameObject.GetComponent<UnityEngine.UI.Image>().sprite = faceSprite;
        }

        gameObject.GetComponent<ServentContent>().idx = idx;
        gameObject.GetComponent<ServentContent>().id = servent_id;
        gameObject.GetComponent<ServentContent>().playerId = player_id;
        gameObject.GetComponent<ServentContent>().formId = formId;

        // A tired player gets status 1 before the attribute-match check, so status 2 appears only
        // for a player who is not tired; with no matching player no status is set.
        DataBase.UsrPlayer plData = UserParameter.Instance.GetPlayerFromPlayerID(player_id);
        if(plData != null) {
            if(plData.is_tired) {
                gameObject.GetComponent<ServentContent>().setStatus(1);
            }
            else if(plData.is_attribute_match) {
                gameObject.GetComponent<ServentContent>().setStatus(2);
            }
        }

        gameObject.GetComponent<ServentContent>().SetMyObject(gameObject);


        // Corner markers at -64 and +64 from the icon's pivot; Update reads their world positions
        // as the hit rectangle, with LU taken as the smaller x and y.
        GameObject childObj = new GameObject("objectLU");
        childObj.AddComponent<RectTransform>();
        childObj.transform.SetParent(gameObject.transform, false);

        RectTransform trRect = childObj.GetComponent<RectTransform>();
        trRect.anchoredPosition = new Vector2(-64.0f, -64.0f);

        GameObject childObj2 = new GameObject("objectRD");
        childObj2.AddComponent<RectTransform>();
        childObj2.transform.SetParent(gameObject.transform, false);

        RectTransform trRect2 = childObj2.GetComponent<RectTransform>();
        trRect2.anchoredPosition = new Vector2(64.0f, 64.0f);
        return gameObject;
    }
    /// <summary>
    /// ドラッグを開始するかしないか
    /// </summary>
    /// <param name="drag_enable">開始しない場合はfalse</param>
    public void SetDragEnable(bool drag_enable) {
        this.DragEnable = drag_enable;
    }

    /// <summary>
    /// World positions of partsObj entries 1 and 2, for callers that need this panel's bounds.
    /// </summary>
    public Vector2 GetLUPos() {
        return partsObj[1].transform.position;
    }
    public Vector2 GetRDPos() {
        return partsObj[2].transform.position;
    }

    /// <summary>
    /// Returns the dragged copy only during the frame the drag began and after this panel's Update
    /// has run; in any other frame it returns null.
    /// </summary>
    public GameObject getSelectObj() {
        if(MakeSelectObjFlag) {
            return selectObject;
        }
        else {
            return null;
        }
    }

    void ContentClickButton(ServentContent sc) {
    }

    /// <summary>
    /// idx must be 0 to 7. A slot stays marked usable once set, because the code here never clears
    /// DropPosUse.
    /// </summary>
    public void SetDropPosition(int idx, Vector2 pos, Vector2 pos2) {
        DropPositionLU[idx].x = pos.x;
        DropPositionLU[idx].y = pos.y;
        DropPositionRD[idx].x = pos2.x;
        DropPositionRD[idx].y = pos2.y;
        DropPosUse[idx] = 1;	// ドラッグ可能
    }

	// 通常回復
	public void OnRecoveryButtonClick() {
        SoundManager.Instance.playSE(SoundDefine.SE_OK);

        this.RecoveryPlayer(4000);
	}
    /// <summary>
    /// Non-30 characters are refilled only when isPlayerNeedRecovery is true. HP goes to hp_max and
    /// temo_count to temo_max_count plus temo_offset. The player is then stored, the icons, SR,
    /// stamps and label are updated, and the buttons are refreshed. Character id 30 instead gets
    /// its recovery timestamp moved to a fixed past date, with cont_ad marked.
    /// </summary>
    private void RecoveryPlayer(int recovery_add) {
        if(this.usrPlayer != null) {
            if(this.usrPlayer.character_id != 30)//黄テモでなければ回復する
            {
                if(TemotteRecovery.isPlayerNeedRecovery(this.usrPlayer)) {
                    usrPlayer.hp = this.usrPlayer.hp_max;
                    // The capacity is cast to short, so temo_max_count plus temo_offset must fit
                    // in a short.
                    usrPlayer.temo_count = (short)(this.usrPlayer.temo_max_count + this.usrPlayer.temo_offset);
                    usrPlayer.is_tired = false;

                    UserParameter.Instance.SetPlayer(this.usrPlayer);
                    // Clears the tired status on the icons now that is_tired is false.
                    this.ChangeServentIconAll();

                    if(this.SR != null) {
                        this.SR(this.usrPlayer.player_id);
                    }

                    this.redispTemmotte();
                    // Same "count/capacity" format as Initialize.
                    FM.SetFigureString(this.usrPlayer.temo_count + "/" + (this.usrPlayer.temo_max_count + this.usrPlayer.temo_offset));
                    if(this.usrPlayer.temo_count >= this.usrPlayer.temo_max_count + this.usrPlayer.temo_offset) {
                        partsObj[PARTS_RC].SetActive(false);
                        partsObj[PARTS_RC2].SetActive(false);
                    }
                    else {
                        // The EXP_POTION button is clickable only when the stored count is
                        // nonzero.
                        DataBase.UsrItem getItem = UserParameter.Instance.GetItemId(Define.ITEM.EXP_POTION);
                        if(getItem == null) {
                            this.button[BUTTON_RECOVERY2].interactable = false;
                        }
                        else {
                            if(getItem.item_num == 0) {
                                this.button[BUTTON_RECOVERY2].interactable = false;
                            }
                            else {
                                this.button[BUTTON_RECOVERY2].interactable = true;
                            }
                        }
                    }
                }
            }
            else {
                usrPlayer.temo_recovery_date_ = new System.DateTime(2016,1, 1, 0, 0, 0);//遠い昔
                // The string copy is kept in step with the DateTime using the "G" format.
                usrPlayer.temo_recovery_date = usrPlayer.temo_recovery_date_.ToString("G");//遠い昔
                // cont_ad 1 makes Update keep both buttons hidden until IsPlayerRecovery resets it
                // to 0.
                usrPlayer.cont_ad = 1;
                UserParameter.Instance.SetPlayer(this.usrPlayer);

                partsObj[PARTS_RC].SetActive(false);
                partsObj[PARTS_RC2].SetActive(false);
                this.button[BUTTON_RECOVERY2].interactable = false;

                // Records the recovered player; each call uses one of the 100 slots until
                // Initialize resets the count.
                RecoveryPlayerId[RecoveryPlayerCnt++] = this.usrPlayer.player_id;
            }
        }
    }

    // チャージ回復
    public void OnRecovery2ButtonClick() {
        SoundManager.Instance.playSE(SoundDefine.SE_OK);

        this.state = State.CONFIRM;
    }

    // すべて解除
    public void Release() {
        this.RemoveTemotteIconAll();
        this.RemoveServentIconAll();
        this.RemoveTemotteFont();
        this.RemoveSDChara();
        this.prefab_resource = null;
        this.prefab_resource2 = null;
    }
    // テモッテアイコン解除
    public void RemoveTemotteIconAll() {
        if(content_obj != null) {
            foreach(Transform objtrans in content_obj.transform) {
                TemotteIconContent tic = objtrans.GetComponent<TemotteIconContent>();
                if(tic != null) {
                    tic.Release();
                    Destroy(tic.gameObject);
                }
            }
        }
    }
    // アイコン解除
    public void RemoveServentIconAll() {
        if(content_obj != null) {
            ServentContent sc;
            foreach(Transform val in content_obj.transform) {
                sc = val.gameObject.GetComponent<ServentContent>();
                if(sc != null) {
                    Destroy(val.gameObject);
                }
            }
        }
    }
    // テモッテ文字解除
    public void RemoveTemotteFont() {
        if(partsObj[PARTS_TEMO_NUM] != null) {
            foreach(Transform val in partsObj[PARTS_TEMO_NUM].transform) {
                Destroy(val.gameObject);
            }
        }
    }
    // キャラ解除
    public void RemoveSDChara() {
        if(content_obj != null) {
            ServentChara tc;
            foreach(Transform val in content_obj.transform) {
                tc = val.gameObject.GetComponent<ServentChara>();
                if(tc != null) {
                    Destroy(val.gameObject);
                }
            }
        }
    }
    // テモッテアイコンの状態変更
    public void ChangeServentIconAll() {
        if(content_obj != null) {
            ServentContent sc;
            foreach(Transform objtrans in content_obj.transform) {
                sc = objtrans.gameObject.GetComponent<ServentContent>();
                if(sc != null) {
                    if(this.usrPlayer != null) {
                        if(this.usrPlayer.is_tired) {
                            sc.setStatus(1);
                        }
                        else if(this.usrPlayer.is_attribute_match) {
                            sc.setStatus(2);
                        }
                        else {
                            sc.setStatus(0);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lets the owner see whether an item use is in progress.
    /// </summary>
    public State GetStatus() {
        return this.state;
    }
    
    /// <summary>
    /// Popup callback; a value of 1 makes CONFIRM_WAIT go on to USE_ITEM, and any other value
    /// returns the state to NONE.
    /// </summary>
    private void useItem(int exec_status) {
        this.execStatus = exec_status;
    }

}
