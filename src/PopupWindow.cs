/*
 * Shows one popup made from the PopUpWins prefab. MakePopupWindow creates it, and Initialize
 * chooses the visible title, text, icon and buttons. Update then runs a state machine: it scales
 * the window in, waits for a button, passes the status to the callback, and scales the window out.
 * The button handlers only set the status and move to POPUP_OUT_BEFORE, so the callback runs on
 * the next Update. IsActiveAndEnabled turns false when the closing animation ends, and that path
 * leaves the object in the scene.
 */
using SE.Utility;
using SE.NetClient;
using UnityEngine;
using SE;
using UnityEngine.UI;

public class PopupWindow : MonoBehaviour {
    public enum State {
        NONE				= 0,
        POPUP_IN            = 1,
        POPUP_IN_WAIT       = 2,
        POPUP               = 3,
        POPUP_WAIT          = 4,
        POPUP2              = 5,
        POPUP2_WAIT         = 6,
        POPUP_OUT_BEFORE    = 7,
        POPUP_OUT           = 8,
        POPUP_OUT_WAIT      = 9,
        POPUP_ERROR         = 10,
        POPUP_ERROR_WAIT    = 11,
        USR_ERASE_OUT       = 12,
        SCENE_END           = 13
    }

    // Names for Initialize's arguments. status (what OnBackButtonClick reports): 1 on the
    // confirming popups, 0 otherwise. button_mode 3: OK only. disp_mode 0: text only.
    public class PopupType {
        public const int OK     = 0;
        public const int OkOnly = 1;
    }
    public class DISP_TYPE {
        public const int ONE_BUTTON = 1;
    }
    public enum YOTPES { OK = 0 }
    public class PopupButtonType {
        public const int Arrow = 3;
    }
    public class Message_ID {
        public const int INFOMATION = 3;
    }
    public enum Direction { VERTICAL = 3 }
    public enum FRAME { ERROR = 3 }
    public enum Sentence { LEFT = 0 }
    
    /// <summary>
    /// Duration given to MovePosition for both the opening and the closing scale animation.
    /// </summary>
    public const int MOVE_TIME     = 10;
    /// <summary>
    /// Indexes into popupObj: OBJ_MINE is the window root that is scaled and positioned, and the
    /// others are the titles, texts, icon and buttons switched by Initialize.
    /// </summary>
    public const int OBJ_MINE      = 0;
    public const int BACK_BUTTON   = 1;
    public const int EXEC_BUTTON   = 2;
    public const int TITLE_OBJ     = 3;
    public const int TITLE2_OBJ    = 4;
    public const int OK_BUTTON     = 5;
    public const int TITLE3_OBJ    = 6;
    public const int TEXT2_OBJ     = 7;
    public const int ITEM_OBJ      = 8;
    public const int TEXT_OBJ      = 9;
    public const int OK_BUTTONL    = 10;
    public const int BACK_BUTTONR  = 11;
    public const int TITLE4_OBJ    = 12;
    public const int TITLE5_OBJ    = 13;
    public const int TITLE6_OBJ    = 14;
    public const int POPUP_OBJ_MAX = 15;

    /// <summary>
    /// Starts at NONE, the enum's zero value, in which Update does nothing until Initialize sets
    /// POPUP_IN.
    /// </summary>
    private State state;
    /// <summary>
    /// One tween object serves both the opening and the closing animation, which never run at the
    /// same time.
    /// </summary>
    SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();

    public GameObject[] popupObj;
    /// <summary>
    /// popupText[0] receives the message in layouts that show TEXT_OBJ, and popupText[1] in those
    /// that show TEXT2_OBJ.
    /// </summary>
    public Text[]       popupText;

    /// <summary>
    /// Passed to the callback; set by Initialize and overwritten by OnBackButton2Click and
    /// OnBackButtonExec.
    /// </summary>
    private int         ExecStatus;
    private int         buttonMode;
    /// <summary>
    /// Optional; when null the popup closes without reporting.
    /// </summary>
    private popupExec PE;

    //　従者支社の受け入れ先リザルト
    DataBase.DB_Result take_over_res;

    //　このファクトリーメソッドで一つの専用ポップアップが作られる
    public static PopupWindow MakePopupWindow(Transform t_parent) {
        // The new window does nothing until Initialize is called on it.
        GameObject go = Resources.Load("Prefab/PopUpWins") as GameObject;
        GameObject go_clone = GameObject.Instantiate(go);
        PopupWindow pw = go_clone.GetComponent<PopupWindow>();

        // Passing false keeps the prefab's own local layout under the parent.
        go_clone.transform.SetParent(t_parent, false);

        return pw;
    }
    private void Start() {
    }
    //　Popup.prefabには本数分ボタンが入っており、状態の応じておす
    //　一つのPopupWindowで3つの種類ある仕様
    void Update () {
        // Each state does its work once and moves on, except the WAIT states, which advance the
        // tween every frame and leave when it ends.
        switch (state) {
        // Grows the window root from scale 0 to 1; Initialize has already set it to zero, so it
        // never shows at full size first.
        case State.POPUP_IN:
            // クラスの初期化
            unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier,
                popupObj[OBJ_MINE],
                new Vector2(0.0f,0.0f),
                new Vector2(1.0f,1.0f),
                MOVE_TIME);
            state = State.POPUP_IN_WAIT;
            break;
        case State.POPUP_IN_WAIT:
            // 表示終了待ち   
            if(unitMoveObject.IsMoveEnd() == true){
                state = State.POPUP;
            }
            else{
                unitMoveObject.CalcMoveValueGameObjectScale();
            }
            break;
        // The callback runs here once per close, because the handlers ignore clicks while closing.
        case State.POPUP_OUT_BEFORE:
            if(PE != null){
                PE(ExecStatus);
            }
            state = State.POPUP_OUT;
            break;
        case State.POPUP_OUT:
            unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier,
                popupObj[OBJ_MINE],
                new Vector2(1.0f,1.0f),
                new Vector2(0.0f,0.0f),
                MOVE_TIME);
            state = State.POPUP_OUT_WAIT;
            break;
        case State.POPUP_OUT_WAIT:
            // 非表示表示終了待ち   
            if( unitMoveObject.IsMoveEnd() == true){
                // The window stays in the scene at zero scale; IsActiveAndEnabled now returns
                // false.
                state = State.SCENE_END;
            }
            else{
                unitMoveObject.CalcMoveValueGameObjectScale();
            }
            break;
        // Reached only from the user info callback: hides the window at once and removes this
        // component.
        case State.USR_ERASE_OUT:
            RectTransform rt = popupObj[OBJ_MINE].GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0.0f,0.0f);
            (rt as Transform).localScale = new Vector2(0.0f,0.0f);

            // Destroy on a component removes only that component, leaving the GameObject in place.
            Destroy(this);

            break;
        case State.POPUP:
            // In button mode 4, a left mouse press anywhere closes the popup with the status given
            // to Initialize, besides the Exec button that mode shows.
            if (buttonMode == 4) {
                if (Input.GetMouseButtonDown(0)) {
                    SoundManager.Instance.playSE(SoundDefine.SE_OK);
                    state = State.POPUP_OUT_BEFORE;
                }
            }
            break;
        case State.POPUP_WAIT:
            break;
        case State.POPUP2:
            // Moving to POPUP2_WAIT right after the call keeps the request from being sent again
            // on later frames; the response sets USR_ERASE_OUT.
            ServerControl.Instance.GetUserInfo(new int[]{UserParameter.Instance.UserID},1102851,string.Empty,
                (text) => {
                    UserParameter.Instance.SetUserParameter(text);
                    state = State.USR_ERASE_OUT;
                }
            );
            state = State.POPUP2_WAIT;
            break;
        case State.POPUP2_WAIT:
            break;
        case State.POPUP_ERROR:
            break;
        }
    }
    
    /// <summary>
    /// disp_mode picks one of six titles and the text layout; modes 2 and 3 show the icon, and
    /// modes 2 to 4 raise the window by 40. button_mode picks the buttons: modes 1 and 4 show the
    /// same Exec button, and 2 and 5 the same pair; they differ only in Update's click handling and
    /// the Exec sound. Values outside these cases leave those objects as the prefab had them.
    /// </summary>
    public void Initialize(string msg, int status, int button_mode, int disp_mode,popupExec callback = null, string icon_name = "") {
        state = State.POPUP_IN;
        buttonMode = button_mode;
        ExecStatus = status;
        PE = callback;

        switch(disp_mode){
        case 0:
            popupObj[TITLE_OBJ].SetActive(true);
            popupObj[TITLE2_OBJ].SetActive(false);
            popupObj[TITLE3_OBJ].SetActive(false);
            popupObj[TITLE4_OBJ].SetActive(false);
            popupObj[TITLE5_OBJ].SetActive(false);
            popupObj[TITLE6_OBJ].SetActive(false);
            popupObj[TEXT_OBJ].SetActive(true);
            popupObj[TEXT2_OBJ].SetActive(false);
            popupObj[ITEM_OBJ].SetActive(false);

            popupText[0].text = msg;

            popupObj[OBJ_MINE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
            break;
        case 1:
            popupObj[TITLE_OBJ].SetActive(false);
            popupObj[TITLE2_OBJ].SetActive(true);
            popupObj[TITLE3_OBJ].SetActive(false);
            popupObj[TITLE4_OBJ].SetActive(false);
            popupObj[TITLE5_OBJ].SetActive(false);
            popupObj[TITLE6_OBJ].SetActive(false);
            popupObj[TEXT_OBJ].SetActive(true);
            popupObj[TEXT2_OBJ].SetActive(false);
            popupObj[ITEM_OBJ].SetActive(false);

            popupText[0].text = msg;

            popupObj[OBJ_MINE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
            break;
        case 2:
            popupObj[TITLE_OBJ].SetActive(false);
            popupObj[TITLE2_OBJ].SetActive(false);
            popupObj[TITLE3_OBJ].SetActive(true);
            popupObj[TITLE4_OBJ].SetActive(false);
            popupObj[TITLE5_OBJ].SetActive(false);
            popupObj[TITLE6_OBJ].SetActive(false);
            popupObj[TEXT_OBJ].SetActive(false);
            popupObj[TEXT2_OBJ].SetActive(true);
            popupObj[ITEM_OBJ].SetActive(true);

            popupText[1].text = msg;

            popupObj[OBJ_MINE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0,40);
            // Resources.Load returns null for a missing sprite, which leaves the icon image empty.
            string icon_path = "images/Icon/" + icon_name;
            Sprite sp = Resources.Load<Sprite>(icon_path);

            popupObj[ITEM_OBJ].GetComponent<Image>().sprite = sp;
            break;
        case 3:
            popupObj[TITLE_OBJ].SetActive(false);
            popupObj[TITLE2_OBJ].SetActive(false);
            popupObj[TITLE3_OBJ].SetActive(false);
            popupObj[TITLE4_OBJ].SetActive(true);
            popupObj[TITLE5_OBJ].SetActive(false);
            popupObj[TITLE6_OBJ].SetActive(false);
            popupObj[TEXT_OBJ].SetActive(false);
            popupObj[TEXT2_OBJ].SetActive(true);
            popupObj[ITEM_OBJ].SetActive(true);

            popupText[1].text = msg;

            popupObj[OBJ_MINE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0,40);
            icon_path = "images/Icon/" + icon_name;
            sp = Resources.Load<Sprite>(icon_path);

            popupObj[ITEM_OBJ].GetComponent<Image>().sprite = sp;
            break;
        case 4:
            popupObj[TITLE_OBJ].SetActive(false);
            popupObj[TITLE2_OBJ].SetActive(false);
            popupObj[TITLE3_OBJ].SetActive(false);
            popupObj[TITLE4_OBJ].SetActive(false);
            popupObj[TITLE5_OBJ].SetActive(true);
            popupObj[TITLE6_OBJ].SetActive(false);
            popupObj[TEXT_OBJ].SetActive(true);
            popupObj[TEXT2_OBJ].SetActive(false);
            popupObj[ITEM_OBJ].SetActive(false);

            popupText[0].text = msg;

            popupObj[OBJ_MINE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0,40);
            break;
        case 5:
            popupObj[TITLE_OBJ].SetActive(false);
            popupObj[TITLE2_OBJ].SetActive(false);
            popupObj[TITLE3_OBJ].SetActive(false);
            popupObj[TITLE4_OBJ].SetActive(false);
            popupObj[TITLE5_OBJ].SetActive(false);
            popupObj[TITLE6_OBJ].SetActive(true);
            popupObj[TEXT_OBJ].SetActive(true);
            popupObj[TEXT2_OBJ].SetActive(false);
            popupObj[ITEM_OBJ].SetActive(false);

            popupText[0].text = msg;

            popupObj[OBJ_MINE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
            break;
        case 6:
            popupObj[TITLE_OBJ].SetActive(false);
            popupObj[TITLE2_OBJ].SetActive(false);
            popupObj[TITLE3_OBJ].SetActive(false);
            popupObj[TITLE4_OBJ].SetActive(true);
            popupObj[TITLE5_OBJ].SetActive(false);
            popupObj[TITLE6_OBJ].SetActive(false);
            popupObj[TEXT_OBJ].SetActive(true);
            popupObj[TEXT2_OBJ].SetActive(false);
            popupObj[ITEM_OBJ].SetActive(false);

            popupText[0].text = msg;

            popupObj[OBJ_MINE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
            break;
        }

        switch(buttonMode){
        case 0:
            popupObj[BACK_BUTTON].SetActive(true);
            popupObj[EXEC_BUTTON].SetActive(false);
            popupObj[OK_BUTTON].SetActive(false);
            popupObj[OK_BUTTONL].SetActive(false);            
            popupObj[BACK_BUTTONR].SetActive(false);            
            break;
        case 1:
            popupObj[BACK_BUTTON].SetActive(false);
            popupObj[EXEC_BUTTON].SetActive(true);
            popupObj[OK_BUTTON].SetActive(false);
            popupObj[OK_BUTTONL].SetActive(false);            
            popupObj[BACK_BUTTONR].SetActive(false);            
            break;
        case 2:
            popupObj[BACK_BUTTON].SetActive(false);
            popupObj[EXEC_BUTTON].SetActive(false);
            popupObj[OK_BUTTON].SetActive(false);
            popupObj[OK_BUTTONL].SetActive(true);            
            popupObj[BACK_BUTTONR].SetActive(true);            
            break;
        case 3:
            // OKのみ
            popupObj[BACK_BUTTON].SetActive(false);
            popupObj[EXEC_BUTTON].SetActive(false);
            popupObj[OK_BUTTON].SetActive(true);
            popupObj[OK_BUTTONL].SetActive(false);            
            popupObj[BACK_BUTTONR].SetActive(false);            
            break;
        case 4:
            // 確認処理肯定OKあり、否定なし
            popupObj[BACK_BUTTON].SetActive(false);
            popupObj[EXEC_BUTTON].SetActive(true);
            popupObj[OK_BUTTON].SetActive(false);
            popupObj[OK_BUTTONL].SetActive(false);            
            popupObj[BACK_BUTTONR].SetActive(false);            
            break;
        case 5:
            // 確認処理肯定OKあり、否定あり
            popupObj[BACK_BUTTON].SetActive(false);
            popupObj[EXEC_BUTTON].SetActive(false);
            popupObj[OK_BUTTON].SetActive(false);
            popupObj[OK_BUTTONL].SetActive(true);            
            popupObj[BACK_BUTTONR].SetActive(true);            
            break;
        }        

       (popupObj[OBJ_MINE].GetComponent<RectTransform>() as Transform).localScale = new Vector2(0.0f,0.0f);
    }

    public bool IsActiveAndEnabled()
    {
        // Returns false only at SCENE_END, so it is also true before Initialize and during
        // USR_ERASE_OUT.
        if(state == State.SCENE_END){
            return false;
        }
        return true;
    }

    public void OnBackButtonClick(){
        // Ignoring clicks during closing keeps the callback from being queued twice; the status
        // given to Initialize is reported unchanged.
        if(state != State.POPUP_OUT && state != State.POPUP_OUT_BEFORE && state != State.POPUP_OUT_WAIT){
            SoundManager.Instance.playSE(5);
            state = State.POPUP_OUT_BEFORE;
        }
    }

    /// <summary>
    /// Reports status 0, and is ignored once closing has started.
    /// </summary>
    public void OnBackButton2Click(){
        if(state != State.POPUP_OUT && state != State.POPUP_OUT_BEFORE && state != State.POPUP_OUT_WAIT){
            SoundManager.Instance.playSE(SoundDefine.SE_CANCEL);
            state = State.POPUP_OUT_BEFORE;
            ExecStatus = 0;
        }
    }
    
    /// <summary>
    /// Reports status 1, and is ignored once closing has started.
    /// </summary>
    public void OnBackButtonExec(){
        if(state != State.POPUP_OUT && state != State.POPUP_OUT_BEFORE && state != State.POPUP_OUT_WAIT){
            // buttonMode 2 plays SE_BUY; every other mode plays SE_OK.
            if (buttonMode == 2) SoundManager.Instance.playSE(SoundDefine.SE_BUY);
            else SoundManager.Instance.playSE(SoundDefine.SE_OK);

            state = State.POPUP_OUT_BEFORE;
            ExecStatus = 1;
        }
    }
}
