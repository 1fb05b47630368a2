/*
 * Runs a login-bonus window as a state machine that advances once per frame. Initialize lays out a
 * 28-day calendar grid of bonus icons and check marks, picks the name and icon of the item
 * received, adds a day counter, and then sets state to LOGIN_IN. Update scales loginObj[OBJ_MINE]
 * up from zero and rests in POLICY until OnGetButtonClick. It then shows a popup naming the bonus,
 * waits for the popup to close, scales the window back down and stops at SCENE_END. The opening
 * and closing animations share unitMoveObject, and callers poll IsActiveAndEnabled, which turns
 * false only at SCENE_END.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;
using System;

public class LoginWin : MonoBehaviour {
    /// <summary>
    /// Duration passed to unitMoveObject.SetMoveValue for both the opening and the closing scale
    /// animation.
    /// </summary>
    public const int MOVE_TIME = 10;

    /// <summary>
    /// Indices into loginObj: slot 0 is the window root that gets scaled and that parents every
    /// cell icon and the popup, and slot 1 holds the back Button.
    /// </summary>
    public const int OBJ_MINE = 0;
    public const int BACK_BUTTON = 1;

    /// <summary>
    /// Slot LOGIN_OBJ_MAX - 1 (index 2) of loginObj is the container that receives the day-count
    /// text.
    /// </summary>
    public const int LOGIN_OBJ_MAX = 3;

    /// <summary>
    /// Update handles the phases in declaration order except POLICY, which it does not handle, so
    /// the window rests there until OnGetButtonClick jumps to LOGIN_POPUP. NONE is the default
    /// value, so Update does nothing before Initialize runs.
    /// </summary>
    public enum State
    {
        NONE,
		LOGIN_IN,
        LOGIN_IN_WAIT,
        LOGIN_IN_WAIT2,
		POLICY,
        LOGIN_POPUP,
        LOGIN_POPUP_WAIT,
        LOGIN_OUT,
        LOGIN_OUT_WAIT,
        SCENE_END,
    }

    /// <summary>
    /// Indices into partsObj. The singular entries are templates cloned for calendar cells, the
    /// plural entries are preplaced icons toggled to show the item actually received, and CHECK and
    /// CHECK2 are the past-day and today marks. The font prefab path is loaded in Initialize for
    /// the day counter.
    /// </summary>
    public const int PARTS_OBJ_MAT = 0;          private const string PREFAB_FONT_PATH = "Prefab/FontText";
    public const int PARTS_OBJ_ORB = 1;
    public const int PARTS_OBJ_JEWEL = 2;
    public const int PARTS_OBJ_MATS = 3;
    public const int PARTS_OBJ_ORBS = 4;
    public const int PARTS_OBJ_JEWELS = 5;
    public const int PARTS_OBJ_CHECK = 6;
    public const int PARTS_OBJ_CHECK2 = 7;
    public const int PARTS_OBJ_ITEM = 8;
    public const int PARTS_OBJ_ITEMS = 9;

    private State state;

    public GameObject[] loginObj;
    public GameObject[] partsObj;

    /// <summary>
    /// Today's mark, created in Initialize and activated again in LOGIN_OUT. It stays null if the
    /// calendar had no cell for today's index.
    /// </summary>
    private GameObject checkObj;
    private PopupWindow popupObject;
    private SE.Utility.MovePosition unitMoveObject = new MovePosition();
    /// <summary>
    /// Login count from Initialize; the popup text shows it plus one as the day number.
    /// </summary>
    private int irregularLoginCount = 0;
    /// <summary>
    /// Set by Initialize from the first entry of login_item_list and used only to build the popup
    /// text.
    /// </summary>
    private string getItemName;
    private int getItemNum;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 val, endVal;
        val = new Vector2();
        endVal = new Vector2();
        switch (state)
        {
            // Puts the window back at the anchor origin with zero scale and starts a 0→1 scale
            // animation, which the next state applies.
            case State.LOGIN_IN:
				//初期化
                var login_transform1 = loginObj[0].GetComponent<RectTransform>();
                login_transform1.anchoredPosition = new Vector2(0, 0);
                login_transform1.localScale = new Vector2(0.0f,0.0f);
				val = new Vector2(0,0);
                endVal = new Vector2(1.0f,1.0f);
                unitMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, val, endVal, MOVE_TIME);
                state = State.LOGIN_IN_WAIT;
				break;
            // While the animation runs, each frame's CalcMoveValue result becomes the window's x/y
            // scale. Once IsMoveEnd is true, the state advances without another scale write.
            case State.LOGIN_IN_WAIT:
                if (unitMoveObject.IsMoveEnd() == true) {
                    state = State.LOGIN_IN_WAIT2;
                    login_transform1 = loginObj[LOGIN_OBJ_MAX-1].GetComponent<RectTransform>();
                }else {
                    val = unitMoveObject.CalcMoveValue();
                    login_transform1 = loginObj[OBJ_MINE].GetComponent<RectTransform>();
                    login_transform1.localScale = new Vector2(val.x, val.y);
                }
                break;
            // Passes in one frame to POLICY, which Update leaves untouched.
            case State.LOGIN_IN_WAIT2:
                state = State.POLICY;
                break;
            // The popup is built once, on entry. Its message embeds the day number
            // (irregularLoginCount + 1), the item name and the count, so a login count of 4 shows
            // day 5.
            case State.LOGIN_POPUP:
                popupObject = PopupWindow.MakePopupWindow(loginObj[OBJ_MINE].transform);
                ///< パラメータ初期化.
                popupObject.Initialize(string.Format("{0}", irregularLoginCount+1)+"日目のログインボーナスとして\n『"+getItemName+"』を\n"+getItemNum+"個を\n入手しました",
                    PopupWindow.PopupType.OK,
                    (int)PopupWindow.Direction.VERTICAL,
                    (int)PopupWindow.Sentence.LEFT);
                // The back button is made non-interactable before the wait begins, so it does not
                // respond while the popup is up.
                Button backButton = loginObj[BACK_BUTTON].GetComponent<Button>();
                backButton.interactable = false;
                state = State.LOGIN_POPUP_WAIT;
                
                break;
            case State.LOGIN_POPUP_WAIT:
                // The popup counts as closed once its IsActiveAndEnabled reports false. It is
                // destroyed here, and the close animation starts on the next frame.
                if (popupObject.IsActiveAndEnabled() == false) {
                    GameObject.Destroy(popupObject.gameObject);
                    state = State.LOGIN_OUT;

                }
                break;
            // Mirrors LOGIN_IN: forces scale 1 and animates to 0, activating today's mark
            // alongside.
            case State.LOGIN_OUT:
                var login_transform0 = loginObj[OBJ_MINE].GetComponent<RectTransform>();
                login_transform0.anchoredPosition = new Vector2(0, 0);
                login_transform0.localScale = new Vector2(1.0f, 1.0f);
                val = new Vector2(1.0f, 1.0f);
                endVal = new Vector2(0.0f, 0.0f);
                unitMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, val, endVal, MOVE_TIME);
                    checkObj.SetActive(true);
                state = State.LOGIN_OUT_WAIT;
                break;
            // Applies the scale each frame as LOGIN_IN_WAIT does. Reaching the end sets SCENE_END,
            // which makes IsActiveAndEnabled return false.
            case State.LOGIN_OUT_WAIT:
                if (unitMoveObject.IsMoveEnd() == true) {
                    state = State.SCENE_END;
                }
                else {
                    val = unitMoveObject.CalcMoveValue();
                    login_transform0 = loginObj[OBJ_MINE].GetComponent<RectTransform>();
                    login_transform0.localScale = new Vector2(val.x, val.y);
                }
                break;
            default:
                break;
        }
    }


    ///<summary> 
    /// 初期化
    /// </summary>
    public void Initialize(DataBase.GetLoginBonus_Res login_res, int irregular_login_count)
    {
        var login_table = Parameter.Instance.GetLogin();
        DataBase.MstLogin login_data;
        DataBase.MstBonus bonus_data;
        GameObject instanceObj;
        RectTransform instanceObj_rectTransform;
        FontManager FMobjectValue;
        GameObject instanceObjValue;
        int value, font_color = 0;
        // The calendar has 28 cells in a 7-column grid (four rows). Since offset is zero, cell i
        // looks up standard_days i + 1.
        int DisplayMax = 28;
        int offset = 0;
        // Today's position within the 28-day cycle. For example, a count of 30 gives 2, so cells 0
        // and 1 get past-day checks and cell 2 gets today's mark.
        int todayRemainder = irregular_login_count % DisplayMax;

        irregularLoginCount = irregular_login_count;

        for (int i = 0; i < DisplayMax; i++)
        {
            // Array.Find returns null when no entry has this day, and then the whole cell is
            // skipped, check mark included.
            login_data = Array.Find(login_table, (DataBase.MstLogin m) => m.standard_days == offset+i+1);
            if (login_data != null)
            {
                int bonus_id = login_data.bonus_id;
                bonus_data = Parameter.Instance.GetBonus(bonus_id);
                if (bonus_data != null)
                {
                    // Cell layout is x = -176 + column*58 and y = -12 - row*70, with column =
                    // value % 7 and row = value / 7. For example, value 9 gives column 2, row 1
                    // and position (-60, -82). A bonus_flag that matches none of the four types
                    // gets no icon but still gets its check mark.
                    value = offset+i;
                    if (bonus_data.bonus_flag == (int)Define.ITEM_TYPE.RECAST_KEY)
                    {
                        instanceObj = Instantiate(partsObj[PARTS_OBJ_JEWEL]);
                        instanceObj.transform.SetParent(loginObj[OBJ_MINE].transform, false);
                        instanceObj.SetActive(true);
                        instanceObj_rectTransform = instanceObj.GetComponent<RectTransform>();
                        instanceObj_rectTransform.anchoredPosition = new Vector2(-176 + (value % 7)*58, -12- (value / 7) * 70);
                    }else if (bonus_data.bonus_flag == (int)Define.ITEM_TYPE.MAT)
                    {
                        instanceObj = Instantiate(partsObj[PARTS_OBJ_MAT]);
                        instanceObj.transform.SetParent(loginObj[OBJ_MINE].transform, false);
                        instanceObj.SetActive(true);
                        instanceObj_rectTransform = instanceObj.GetComponent<RectTransform>();
                        instanceObj_rectTransform.anchoredPosition = new Vector2(-176 + (value % 7) * 58, -12 - (value / 7) * 70);
                    }else if (bonus_data.bonus_flag == (int)Define.ITEM_TYPE.ORB)
                    {
                        instanceObj = Instantiate(partsObj[PARTS_OBJ_ORB]);
                        instanceObj.transform.SetParent(loginObj[OBJ_MINE].transform, false);
                        instanceObj.SetActive(true);
                        instanceObj_rectTransform = instanceObj.GetComponent<RectTransform>();
                        instanceObj_rectTransform.anchoredPosition = new Vector2(-176 + (value % 7) * 58, -12 - (value / 7) * 70);
                    }
                    else if (bonus_data.bonus_flag == (int)Define.ITEM_TYPE.CONSUME)
                    {
                        instanceObj = Instantiate(partsObj[PARTS_OBJ_ITEM]);
                        instanceObj.transform.SetParent(loginObj[OBJ_MINE].transform, false);
                        instanceObj.SetActive(true);
                        instanceObj_rectTransform = instanceObj.GetComponent<RectTransform>();
                        instanceObj_rectTransform.anchoredPosition = new Vector2(-176 + (value % 7) * 58, -12 - (value / 7) * 70);
                    }
                    // Check marks sit at y offset -10 instead of -12. Today's mark is also nudged
                    // one unit right and one down, and it is kept in checkObj for LOGIN_OUT.
                    if (i < todayRemainder) 
                    {
                        instanceObj = Instantiate(partsObj[PARTS_OBJ_CHECK]);
                        instanceObj.transform.SetParent(loginObj[OBJ_MINE].transform, false);
                        instanceObj.SetActive(true);
                        instanceObj_rectTransform = instanceObj.GetComponent<RectTransform>();
                        instanceObj_rectTransform.anchoredPosition = new Vector2(-176 + (value % 7) * 58, -10 - (value / 7) * 70);
                    }
                    else if (i == todayRemainder)
                    {
                        checkObj = Instantiate(partsObj[PARTS_OBJ_CHECK2]);
                        checkObj.transform.SetParent(loginObj[OBJ_MINE].transform, false);
                        checkObj.SetActive(true);
                        instanceObj_rectTransform = checkObj.GetComponent<RectTransform>();
                        instanceObj_rectTransform.anchoredPosition = new Vector2(-176 + (value % 7) * 58 + 1, -10 - (value / 7) * 70 - 1);
                    }
                }
            }
        }

        // login_item_list must have at least one entry, and only the first is shown. An item_type
        // outside the four cases leaves the preplaced icons and getItemName untouched, and so does
        // a CONSUME item_id outside the three listed.
        getItemNum = login_res.login_item_list[0].item_num;
        switch (login_res.login_item_list[0].item_type)
        {
            case (int)Define.ITEM_TYPE.RECAST_KEY:
                partsObj[PARTS_OBJ_MATS].SetActive(false);
                partsObj[PARTS_OBJ_ORBS].SetActive(false);
                partsObj[PARTS_OBJ_JEWELS].SetActive(true);
                partsObj[PARTS_OBJ_ITEMS].SetActive(false);
                getItemName = "ジュエル";
                break;
            case (int)Define.ITEM_TYPE.MAT:
                partsObj[PARTS_OBJ_MATS].SetActive(true);
                partsObj[PARTS_OBJ_ORBS].SetActive(false);
                partsObj[PARTS_OBJ_JEWELS].SetActive(false);
                partsObj[PARTS_OBJ_ITEMS].SetActive(false);
                getItemName = "資材";
                break;
            case (int)Define.ITEM_TYPE.ORB:
                partsObj[PARTS_OBJ_MATS].SetActive(false);
                partsObj[PARTS_OBJ_ORBS].SetActive(true);
                partsObj[PARTS_OBJ_JEWELS].SetActive(false);
                partsObj[PARTS_OBJ_ITEMS].SetActive(false);
                getItemName = "成長のカギ";
                break;
            case (int)Define.ITEM_TYPE.CONSUME:
                partsObj[PARTS_OBJ_MATS].SetActive(false);
                partsObj[PARTS_OBJ_ORBS].SetActive(false);
                partsObj[PARTS_OBJ_JEWELS].SetActive(false);
                partsObj[PARTS_OBJ_ITEMS].SetActive(true);
                switch (login_res.login_item_list[0].item_id)
                {
                    case Define.ITEM.EXP_POTION:
                        getItemName = "回復薬";
                        break;
                    case Define.ITEM.SPIN:
                        getItemName = "ルーレットチケット";
                        break;
                    case Define.ITEM.AP_POTION:
                        getItemName = "AP回復薬";
                        break;
                }
                break;
        }


        // The day counter is a font prefab cloned under loginObj[2], given 3 and DisplayMax as its
        // sizing arguments, and set to the login count plus one.
        GameObject fontResource = Resources.Load(PREFAB_FONT_PATH) as GameObject;

        instanceObjValue = Instantiate(fontResource);

        instanceObj_rectTransform = loginObj[LOGIN_OBJ_MAX - 1].GetComponent<RectTransform>();
        Vector2 fontMargin = instanceObj_rectTransform.sizeDelta;
        // DisplayMax / 4 is integer math and equals 7, so a container 100 wide gives an x margin
        // of -50 + 7 = -43.
        fontMargin.x = -fontMargin.x / 2 + DisplayMax / 4;
        fontMargin.y = 0;

        instanceObjValue.transform.SetParent(loginObj[LOGIN_OBJ_MAX - 1].transform, false);
        FMobjectValue = instanceObjValue.GetComponent<FontManager>();
        FMobjectValue.Initialize(3, DisplayMax, fontMargin, FontManager.DispState.RIGHT);
        FMobjectValue.SetFontColor(font_color);
        FMobjectValue.SetFigureLong(irregular_login_count+1);
        
        // The state machine starts last, so Update begins the opening animation only after every
        // cell exists.
        state = State.LOGIN_IN;
    }

    /// <summary>
    ///画面表示状態
    /// </summary>
    /// <returns> false：非表示. </returns>
    public bool IsActiveAndEnabled()
    {
        // Only SCENE_END reports false; every earlier state, NONE included, reports true.
        if (state == State.SCENE_END)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Plays a sound and jumps straight to LOGIN_POPUP from whatever state is current.
    /// </summary>
    public void OnGetButtonClick()
    {
        SoundManager.Instance.playSE(SoundManager.SEType.STATUS_UP);
        state = State.LOGIN_POPUP;
    }

}
