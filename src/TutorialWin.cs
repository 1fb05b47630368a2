/*
 * Shows a multi-page tutorial balloon built from the master rows of one tutorial id, with a
 * full-screen tap mask behind it, and walks it through a per-frame state machine: scale in, wait
 * on page taps, an optional reward popup and server save, scale out, and end. MakeTutorialWindow
 * creates the shared tap mask and the window, and Initialize then loads the pages, picks the small
 * or large window from win_size, builds page dots and wires the mask to onOkButton. onOkButton and
 * onBackButton change pageNo, and rewriteTutorial refreshes text, buttons, dots, image and finger
 * hint; going past the last page lets item_id choose the ending path. Callers poll
 * IsActiveAndEnabled for SCENE_END and IsConnect/GetErrResult for the save, then call Release.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DataBase;
using SE.NetClient;
using SE.Utility;

/// <summary>
/// チュートリアルの吹き出し
/// </summary>
public class TutorialWin : MonoBehaviour
{

    /// <summary>
    /// 状態のenum
    /// </summary>
    public enum State : int {
		NONE = 0,
        TUTORIAL_IN,                //フェードイン
        TUTORIAL_IN_WAIT,           //フェードイン待ち
        TUTORIAL,                   //次へボタン待ち
        TUTORIAL_TAP,               //タップマスクタッチ
        TUTORIAL_WAIT,              //メソッド待ちなど
        TUTORIAL_OUT_BEFORE,        //必要な場合の処理
        TUTORIAL_OUT,               //フェードアウト
        TUTORIAL_OUT_WAIT,          //フェードアウト待ち
        TUTORIAL_ERROR,             //エラー
        TUTORIAL_ERROR_WAIT,        //エラー待ち
        TUTORIAL_POPUP,             //ジュエル入手ポップアップ
        TUTORIAL_POPUP2,             //回復薬入手ポップアップ
        TUTORIAL_POPUP_WAIT,
        TUTORIAL_SAVE,              //セーブなど処理
        TUTORIAL_SAVE_WAIT,
        SCENE_END,                  //シーン終了
     };


    /// <summary>
    /// Frame count for both the scale-in and scale-out animations.
    /// </summary>
    public const int MOVE_TIME = 10;

    /// <summary>
    /// Prefix for Resources.Load of title and illustration sprites; the master's file names are
    /// appended to it.
    /// </summary>
    public const string currentImageDir = "images/Tutorial/";

    private State state;

    /// <summary>
    /// These arrays hold the small and large variant pair, indexed by tutorialWinId, so each needs
    /// at least two elements.
    /// </summary>
    public GameObject[] tutorialWinObj;             // WIN_Offset
    public GameObject[] tutorialTitleObj;           // TitleImage
    public GameObject[] tutorialTextObj;            // Text
    public GameObject[] tutorialButtonObj;          // NextButton
    public GameObject[] tutorialPageObj;            // PageIndicator
    public GameObject[] tutorialImageObj;           // illust

    private Transform parent;

    private MstTutorial mstTutorial;                //チュートリアルマスター
    private MstTutorial[] mstTutorialAll;           //チュートリアルマスター

    private int tutorialId;                         //tutorialのid
    private int tutorialWinId;                      //0なら小さい、1なら大きい
    private int pageNo;                             //現在ページ数
    private int pageNoMax;                          //総ページ数
    private int pageNoOld;                          //前ページ数

    private PopupWindow popupObject;

    private DB_Result purchase_shop_res;             //アイテム取得結果

    private UsrEntry usrEntry;
    
    /// <summary>
    /// Set by setPosition; once true, rewriteTutorial stops moving the window to each page's master
    /// position.
    /// </summary>
    private bool setPosFlag;

    /// <summary>
    /// Page dots per window variant, as [variant, page index]; a tutorial can have at most ten
    /// pages for these indexes to stay in range.
    /// </summary>
    private TutorialPageNo[,] tutorialPageNoObj = new TutorialPageNo[2,10];

    private dispFinger DF;

    private mainMenuControl MMC;

    /// <summary>
    /// Static, so all instances share it: MakeTutorialWindow replaces it and Release destroys
    /// whichever mask is current.
    /// </summary>
    private static GameObject tapObj = null;

    /// <summary>
    /// Filled by GetItem with Dictionary.Add, which throws on a repeated key, so one instance can
    /// fill it only once.
    /// </summary>
    private Dictionary<string, string> itemList = new Dictionary<string, string>();
	private int buttonCount;            //次へボタンが押せるまでの時間入れておく


    /// <summary>
    /// One mover is reused for both the scale-in and the scale-out, because they never overlap.
    /// </summary>
    private MovePosition unitMoveObject = new MovePosition();                // 移動用

    /// <summary>
    /// 通信中かどうか
    /// </summary>
    private bool is_connect = false;

    /// <summary>
    /// エラー結果
    /// </summary>
    private DB_Result err_result = null;

    /// <summary>
    /// 通信中かどうか
    /// </summary>
    /// <returns>通信中ならtrue</returns>
    public bool IsConnect()
    {
        return is_connect;
    }


    /// <summary>
    /// エラー結果の取得
    /// </summary>
    /// <returns>エラー結果</returns>
    public DB_Result GetErrResult()
    {
        return err_result;
    }

    /// <summary>
    /// 結果のクリア
    /// </summary>
    public void ClearConnect()
    {
        // Lets the caller reset the connection flag and error after it has read the result.
        is_connect = false;
        err_result = null;
    }

    /// <summary>
    /// チュートリアルの吹き出しを作成
    /// </summary>
    /// <param name="t_parent"></param>
    public static TutorialWin MakeTutorialWindow(Transform t_parent, int tutorial_id)
    {
        // The mask is parented first, so the window added after it under the same parent draws on
        // top of it.
        GameObject prefab = Resources.Load("Prefab/TapMask") as GameObject;
        tapObj = Instantiate(prefab) as GameObject;
        tapObj.transform.SetParent(t_parent, false);

        prefab = Resources.Load("Prefab/TutorialWin") as GameObject;
        GameObject obj = Instantiate(prefab) as GameObject;
        TutorialWin script = obj.GetComponent<TutorialWin>();
        obj.transform.SetParent(t_parent, false);
        // Initialize needs tapObj already set, because it adds the OK listener to it.
        script.Initialize(t_parent, tutorial_id);

        return script;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    void Start()
    {

    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        // When the menu-control callback returns false, the whole state machine, animations
        // included, pauses for that frame.
        if (MMC != null)
        {
            if(!MMC(tutorialId, mstTutorial.menu))
            {
                return;
            }
        }

        switch (state)
        {
            case State.TUTORIAL_IN:
                // The chosen variant is activated before it scales from 0 to 1.
                tutorialWinObj[tutorialWinId].SetActive(true);
                {
                    unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier,
                        tutorialWinObj[tutorialWinId], new Vector2(0.0f, 0.0f), new Vector2(1.0f,1.0f),
                        MOVE_TIME);
                }

                state = State.TUTORIAL_IN_WAIT;

                break;
            case State.TUTORIAL_IN_WAIT:

                //移動が終わったか、メソッド待ち処理などの終了の判定
                if (unitMoveObject.IsMoveEnd())
                {
                    // The finger hint appears only once the window has fully scaled in.
                    if(DF != null)
                    {
                        DF(tutorialId, mstTutorial.finger);
                    }

                    state = State.TUTORIAL;
                }
                else
                {
                    unitMoveObject.CalcMoveValueGameObjectScale();
                }
                break;
            // Nothing runs here yet; the state passes straight on to the scale-out.
            case State.TUTORIAL_OUT_BEFORE:
                //消える前の必要な処理
                state = State.TUTORIAL_OUT;
                break;
            case State.TUTORIAL_OUT:
                {
                    unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier,
                        tutorialWinObj[tutorialWinId], new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f),
                        MOVE_TIME);
                }

                state = State.TUTORIAL_OUT_WAIT;
                break;
            case State.TUTORIAL_OUT_WAIT:

                //移動が終わったか、メソッド待ち処理などの終了の判定
                if (unitMoveObject.IsMoveEnd())
                {
                    state = State.SCENE_END;
                }
                else
                {
                    unitMoveObject.CalcMoveValueGameObjectScale();
                }
                break;
            case State.TUTORIAL_POPUP:
                popupObject = PopupWindow.MakePopupWindow(parent);
                popupObject.Initialize("300ジュエルを入手しました", 1, 4, 0, null, string.Empty);

                // Both variants' buttons are disabled while the popup is up, so the page cannot
                // change underneath it.
                tutorialButtonObj[0].GetComponent<Button>().interactable = false;
                tutorialButtonObj[1].GetComponent<Button>().interactable = false;
                state = State.TUTORIAL_POPUP_WAIT;
                break;

            case State.TUTORIAL_POPUP2:
                popupObject = PopupWindow.MakePopupWindow(parent);
                popupObject.Initialize("回復薬を入手しました", 1, 4, 0, null, string.Empty);
                tutorialButtonObj[0].GetComponent<Button>().interactable = false;
                tutorialButtonObj[1].GetComponent<Button>().interactable = false;
                state = State.TUTORIAL_POPUP_WAIT;
                break;
            case State.TUTORIAL_POPUP_WAIT:
                // Waits until the popup reports itself inactive, then destroys it and chooses the
                // next state.
                if (popupObject.IsActiveAndEnabled() == false)
                {
                    Destroy(popupObject.gameObject);

                    // Traced: item_id -1 goes TUTORIAL_POPUP, then here, then TUTORIAL_OUT;
                    // item_id 1 goes TUTORIAL_POPUP2, then TUTORIAL_SAVE, and leaves only when
                    // GetItem succeeds.
                    if(mstTutorial.item_id == 1)
                    {
                        state = State.TUTORIAL_SAVE;
                    }
                    else
                    {
                        state = State.TUTORIAL_OUT;

                    }

                }
                break;
                
            case State.TUTORIAL_SAVE:
                // The state changes before GetItem so the request is sent once; SAVE_WAIT idles,
                // and only the success callback moves on to TUTORIAL_OUT, so after an error the
                // window stays here and the caller must read GetErrResult.
                state = State.TUTORIAL_SAVE_WAIT;
                GetItem();
                break;
            case State.TUTORIAL_SAVE_WAIT:
                break;

            // Idles; page changes come from the button and tap-mask handlers, not from Update.
            case State.TUTORIAL:
                break;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="t_parent"></param>
    /// <param name="tutorial_id"></param>
    private void Initialize(Transform t_parent, int tutorial_id)
    {
        tutorialId = tutorial_id;
        parent = t_parent;
        pageNo = 1;
        // The page count is the highest page_no, not the row count: rows for pages 1, 2 and 4 give
        // pageNoMax 4. It starts at 1, so an empty result still counts one page.
        mstTutorialAll = Parameter.Instance.GetTutorial(tutorialId);
        pageNoMax = 1;

        foreach (MstTutorial mst in mstTutorialAll)
        {
            if (pageNoMax < mst.page_no)
            {
                pageNoMax = mst.page_no;
            }
        }

        // The first page decides the window variant and starting position.
        mstTutorial = Parameter.Instance.GetTutorialByPageNo(tutorialId, pageNo);
        tutorialWinId = mstTutorial.win_size;

        this.GetComponent<RectTransform>().anchoredPosition = new Vector2(mstTutorial.pos_x, mstTutorial.pos_y);
        setTitle();

        // Both variants start hidden; TUTORIAL_IN activates only the chosen one.
        tutorialWinObj[0].SetActive(false);
        tutorialWinObj[1].SetActive(false);
        setMessage();
        setImage();

        pageNoDisp();

        state = State.TUTORIAL_IN;

        setPosFlag = false;

        // A tap anywhere on the mask acts like the OK button.
        tapObj.GetComponent<Button>().onClick.AddListener(onOkButton);
    }

    /// <summary>
    /// 指示画像の調整
    /// </summary>
    /// <param name="disp_finger"></param>
    public void setFinger(dispFinger disp_finger)
    {
        DF = disp_finger;
    }

    /// <summary>
    /// メインメニュー制御をセットする
    /// </summary>
    /// <param name="main_menu_control"></param>
    public void setMainMenuControl(mainMenuControl main_menu_control)
    {
        MMC = main_menu_control;
    }

    /// <summary>
    /// メッセージをセットする
    /// </summary>
    private void setMessage()
    {
        // On the opening page the button is disabled; rewriteTutorial enables it on pages after
        // the first.
        if(tutorialWinId == 0)
        {
            tutorialTextObj[0].GetComponent<Text>().text = mstTutorial.message_content;
            tutorialButtonObj[0].GetComponent<Button>().interactable = false;
        }
        else
        {
            tutorialTextObj[1].GetComponent<Text>().text = mstTutorial.message_content;
            tutorialButtonObj[1].GetComponent<Button>().interactable = false;
        }
    }

    private void pageNoDisp()
    {
        Vector2 startPos;
        // Dots are 44 apart, and the last one always lands at x 418: for pageNoMax 3, start is
        // (11-3)*44-22 = 330, giving 330, 374 and 418.
        startPos.x = ((11 - pageNoMax) * 44.0f) - 22.0f;

        for(int loop = 0; loop < pageNoMax; loop++)
        {
            // Dots are built in both variants so that a window switch in rewriteTutorial finds
            // them ready; only the current page's dot is lit.
            if((loop + 1) == pageNo)
            {
                tutorialPageNoObj[0, loop] = TutorialPageNo.MakeTutorialPageNo(tutorialPageObj[0].transform, loop + 1,
                    true, new Vector2(startPos.x + (loop * 44.0f), 0.0f));
            }
            else
            {
                tutorialPageNoObj[0, loop] = TutorialPageNo.MakeTutorialPageNo(tutorialPageObj[0].transform, loop + 1,
                    false, new Vector2(startPos.x + (loop * 44.0f), 0.0f));
            }


            if ((loop + 1) == pageNo)
            {
                tutorialPageNoObj[1, loop] = TutorialPageNo.MakeTutorialPageNo(tutorialPageObj[1].transform, loop + 1,
                    true, new Vector2(startPos.x + (loop * 44.0f), 0.0f));
            }
            else
            {
                tutorialPageNoObj[1, loop] = TutorialPageNo.MakeTutorialPageNo(tutorialPageObj[1].transform, loop + 1,
                    false, new Vector2(startPos.x + (loop * 44.0f), 0.0f));
            }
        }
    }


    /// <summary>
    /// タイトル画像をセットする
    /// </summary>
    private void setTitle()
    {
        Sprite sprite = Resources.Load<Sprite>(currentImageDir + mstTutorial.title);
        tutorialTitleObj[0].GetComponent<Image>().sprite = sprite;
        tutorialTitleObj[1].GetComponent<Image>().sprite = sprite;
    }

    /// <summary>
    /// 画像があるか調べてある場合セットする
    /// </summary>
    private void setImage()
    {
        // Hidden first, so a page without an image clears the one from the previous page.
        tutorialImageObj[0].SetActive(false);

        if(mstTutorial.img_name != null && mstTutorial.img_name != string.Empty)
        {
            Sprite sprite = Resources.Load<Sprite>(currentImageDir + mstTutorial.img_name);

            // Only the small window shows an illustration; the large variant's image is never set
            // here.
            if (tutorialWinId == 0)
            {
                tutorialImageObj[0].SetActive(true);
                tutorialImageObj[0].GetComponent<Image>().sprite = sprite;
                tutorialImageObj[0].GetComponent<Image>().SetNativeSize();
            }
        }
    }

    /// <summary>
    /// 自身のオブジェクトがアクティブかどうか
    /// </summary>
    /// <returns></returns>
    public bool IsActiveAndEnabled()
    {
		// Every state except SCENE_END, NONE included, counts as active.
		if (state == State.SCENE_END) {
            return false;
		}

		return true;
    }

    public void Release()
    {
        // Also destroys the shared static mask, so a later window must be made through
        // MakeTutorialWindow again.
        Destroy(tapObj);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// 戻るボタン押したとき
    /// </summary>
    public void onBackButton()
    {
        // Back works only while a page is waiting for input; on page 1 the button is already
        // non-interactable, set by setMessage or rewriteTutorial.
        if (state == State.TUTORIAL || state == State.TUTORIAL_TAP)
        {

            SoundManager.Instance.playSE(5);

            pageNoOld = pageNo;
            pageNo--;
            rewriteTutorial();
            state = State.TUTORIAL;

        }
    }

    /// <summary>
    /// OKボタン押したとき
    /// </summary>
    public void onOkButton()
    {
        if (state == State.TUTORIAL || state == State.TUTORIAL_TAP)
        {
            nextPage();

        }
    }

    /// <summary>
    /// ストーリーの切り替え
    /// </summary>
    private void nextPage()
    {
        SoundManager.Instance.playSE(SoundDefine.SE_OK);

        pageNoOld = pageNo;
        pageNo++;

        // False means no master row exists for the new pageNo, so the last page was passed; pageNo
        // stays one past it, and the last page's item_id picks the ending: below zero gives the
        // jewel popup, 1 the recovery popup, anything else a plain scale-out.
        if(rewriteTutorial() == false)
        {
            if (mstTutorial.item_id < 0)
            {
                state = State.TUTORIAL_POPUP;
            }
            else if(mstTutorial.item_id == 1)
            {
                state = State.TUTORIAL_POPUP2;

            }
            else
            {
                state = State.TUTORIAL_OUT;

            }

            return;
        }
    }

    /// <summary>
    /// チュートリアル情報を書き換え
    /// </summary>
    /// <returns></returns>
    private bool rewriteTutorial()
    {
        //マスターデータを再取得して内容を書き換える
        MstTutorial m = Parameter.Instance.GetTutorialByPageNo(tutorialId, pageNo);

        // Returns before touching the UI, so mstTutorial keeps the last valid page.
        if(m == null)
        {
            return false;
        }

        mstTutorial = m;

        int tutorialWin = mstTutorial.win_size;

        // A change of window size swaps the visible variant at once, with no scale animation.
        if (tutorialWinId != tutorialWin)
        {
            tutorialWinObj[tutorialWinId].SetActive(false);
            tutorialWinObj[tutorialWin].SetActive(true);
            tutorialWinId = tutorialWin;
        }

        if (tutorialWinId == 0)
        {
            tutorialTextObj[0].GetComponent<Text>().text = mstTutorial.message_content;

            if(pageNo == 1)
            {
                tutorialButtonObj[0].GetComponent<Button>().interactable = false;
            }
            else
            {
                tutorialButtonObj[0].GetComponent<Button>().interactable = true;
            }
        }
        else
        {
            tutorialTextObj[1].GetComponent<Text>().text = mstTutorial.message_content;


            if (pageNo == 1)
            {
                tutorialButtonObj[1].GetComponent<Button>().interactable = false;
            }
            else
            {
                tutorialButtonObj[1].GetComponent<Button>().interactable = true;
            }
        }

        if(setPosFlag == false)
        {
            this.GetComponent<RectTransform>().anchoredPosition = new Vector2(mstTutorial.pos_x, mstTutorial.pos_y);
        }


        // Only the dots of the current variant are updated; pageNo is 1-based, hence the index
        // pageNo-1.
        for (int loop = 0; loop < pageNoMax; loop++)
        {
            tutorialPageNoObj[tutorialWinId, loop].changeActive(false);
        }

        tutorialPageNoObj[tutorialWinId, pageNo-1].changeActive(true);
        
        setImage();

        // The finger hint is refreshed for every page shown.
        if (DF != null)
        {
            DF(tutorialId, mstTutorial.finger);
        }

        return true;

    }

    /// <summary>
    /// ポジションをセットする
    /// </summary>
    /// <param name="pos"></param>
    public void setPosition(Vector2 pos)
    {
        this.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x, pos.y);
        // Keeps the caller's position from being overwritten by each page's master coordinates.
        setPosFlag = true;
    }

    /// <summary>
    /// アイテム取得
    /// </summary>
    private void GetItem()
    {
        // Stays true until either the error callback or the success callback clears it.
        is_connect = true;
        err_result = null;

        // Registered before the request is sent. A null result is recorded as rc -1; every listed
        // return code leads to the same handling, which logs the code and stores the result.
        ServerControl.Instance.SetErrorCallBack((DB_Result res) =>
        {
            //異常が発生した場合
            if (res == null)
            {
                Debug.Log(this.ToString() + " : rc-1");
                err_result = new DB_Result();
                err_result.rc = -1;
            }
            else
            {
                switch (res.rc)
                {
                    //=============共通のエラー===============
                    case (int)Protocol.UnitReturnCode.SUCCESS:       //成功
                        break;
                    case (int)Protocol.ReturnCode.LACK_OF_GOLD:    //お金足りない
                        break;
                    case (int)Protocol.ReturnCode.LACK_OF_JEWEL:   //宝石足りない
                        break;
                    case (int)Protocol.ReturnCode.LACK_OF_STAMINA: //スタミナ足りない
                        break;
                    case (int)Protocol.ReturnCode.LACK_OF_ITEM:    //アイテム足りない
                        break;
                    case (int)Protocol.ReturnCode.NO_USER:         //ユーザーがいないとき
                        break;
                }

                Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
                err_result = res;
            }

            is_connect = false;

        });

        // Builds one item entry whose keys all end in the suffix "1".
        string mId = "1";
        itemList.Add("it_tp" + mId, "1");
        itemList.Add("it_id" + mId, "1");
        itemList.Add("it_nm" + mId, "1");
        itemList.Add("it_lv" + mId, "0");
        itemList.Add("it_ex" + mId, "0");


        // On success the JSON is read as a plain result and as an item result, the item list is
        // updated only when it has entries, the window moves to TUTORIAL_OUT, and the error
        // callback is removed.
        ServerControl.Instance.GetItem(0, 0, 1, itemList, null, (string jsonStr) =>
        {
                //通信終了を通知
                Debug.Log("jsonStrGetItem" + jsonStr);
                purchase_shop_res = Json.Deserialize<DB_Result>(jsonStr);

                Debug.Log("get success!!");

                //アイテムの情報に更新がある場合
                BuyOrGetItem_Res get_res = Json.Deserialize<BuyOrGetItem_Res>(jsonStr);

                //更新した方が良い情報があれば更新
                if (get_res.item_list != null && get_res.item_list.GetLength(0) != 0)
                {
                    UserParameter.Instance.SetItem(get_res.item_list);
                }


                //次の状態へ
                state = State.TUTORIAL_OUT;

                // コールバック破棄
                ServerControl.Instance.SetErrorCallBack(null);

                // Cleared last, so a caller that sees is_connect false with no error knows the
                // save succeeded.
                is_connect = false;
                err_result = null;

        });


    }
}
