/*
 * Drives a capture menu that slides in, lets the player share the current screenshot to Twitter or
 * Facebook or save it to storage, and then slides back out. Initialize must run first: it records
 * the menu's resting position, checks which SNS apps are installed, creates the two MovePosition
 * helpers and the font text, and sets the state to UNIT_IN. Update then advances the state machine
 * once per frame. The button handlers only change the state, and Update does the work on its next
 * frame. Reaching SCENE_END makes IsActiveAndEnabled return false, so a caller can poll it to see
 * that the menu has closed.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;

// <summary>
// 撮影メニュークラス
// </summary>
public class CaptureMenu : MonoBehaviour
{
    //*************************************************
    // 定数宣言
    //*************************************************
    private const string PREFAB_PATH = "Prefab/FontText";

    /// <summary>
    /// The menu and the back object are given this same frame count for both the slide-in and the
    /// slide-out.
    /// </summary>
    public const int MENU_MOVE_TIME = 10;        // メニュー移動のフレーム数

    /// <summary>
    /// Passed as the target index to both SNSManager.IsInstalledApp and SNSManager.Share.
    /// </summary>
    private const int SNSTARGET_TWITTER  = 0;       // SNSの指定(Twitter)
    private const int SNSTARGET_FACEBOOK = 1;       // SNSの指定(Facebook)

    //*************************************************
    // 列挙型宣言
    //*************************************************
    public enum State
    {
        NONE,

        UNIT_IN,            // 登場
        UNIT_IN_WAIT,       // 登場待機
        UNIT,
        UNIT_OUT,
        UNIT_OUT_WAIT,

        TWITTER,            // twitter
        FACEBOOK,           // facebook
        TWITTER_NOT_WAIT,   // 失敗

        SAVE,               // 保存
        SAVE_WAIT,          // 保存待機

        SCENE_END
    };

    //*************************************************
    // メンバ変数宣言
    //*************************************************
    private State state;                                        // 現在の状態

    private GameObject prefab_resource;                         // フォントプレハブ
    private FontManager FM;                                     // フォントマネージャ

    public GameObject material_text_obj;                        // 素材の数字表示オブジェクト
    private GameObject materialObject;                          // 素材の数字表示オブジェクト


    public GameObject back_obj;                                 // バックオブジェクト

    private Vector2 CapturePos = new Vector2(0.0f, 88.0f);      // 撮影メニュー位置
    /// <summary>
    /// Initialize fills this with the menu's anchored position at that moment, and UNIT_OUT moves
    /// the menu back to it.
    /// </summary>
    private Vector2[] BackupMenuPos = new Vector2[1];           // 撮影メニュー位置

    /// <summary>
    /// Index 0 moves this menu along Y and index 1 moves back_obj along X. Only index 0 is checked
    /// for completion, and the two share MENU_MOVE_TIME.
    /// </summary>
    private MovePosition[] moveObject = new MovePosition[2];    // 撮影メニュー移動オブジェクト

    /// <summary>
    /// back_obj slides between CaptureStartPos2 (x 720) and this position (x 200), a move of 520
    /// units to the left on entry.
    /// </summary>
    private Vector2 CapturePos2 = new Vector2(200.0f, 180.0f);   // 撮影メニュー位置        
    private Vector2 CaptureStartPos2 = new Vector2(720.0f, 180.0f);   // 撮影メニュー位置        

    /// <summary>
    /// Set once in Initialize, so a share click checks these cached values rather than querying
    /// SNSManager again.
    /// </summary>
    private bool isInstallTW;
    private bool isInstallFB;

    public GameObject root_obj;

    private PopupWindow popupObj;

    /// <summary>
    /// Shown while a not-installed popup is open and hidden when it closes, and null means there is
    /// no mask. Initialize resets it to null, so SetErrorMask only takes effect when called after
    /// Initialize.
    /// </summary>
    private GameObject errorMask = null;


    //=============================================
    // 起動処理
    //=============================================
    void Start()
    {
    
    }

    //=============================================
    // 更新処理
    //=============================================
    void Update()
    {
        Vector2 move_pos = new Vector2();

        // 各状態ごとに分割
        switch (this.state)
        {
            case State.UNIT_IN:
                {
                    move_pos.y = CapturePos.y;

                    // Placing back_obj at CaptureStartPos2 first means its X move always starts
                    // from 720 and heads toward 200.
                    this.back_obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(this.CaptureStartPos2.x, this.CaptureStartPos2.y);

                    // ムーブ情報格納
                    this.moveObject[0].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveRetarded, MovePosition.MoveDirection.MoveY, this.gameObject, move_pos, CaptureMenu.MENU_MOVE_TIME);
                    this.moveObject[1].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveRetarded, MovePosition.MoveDirection.MoveX, this.back_obj, this.CapturePos2, CaptureMenu.MENU_MOVE_TIME);

                    // UNIT_IN sets up the moves in a single frame and hands over at once, so the
                    // setup is not repeated.
                    this.state = State.UNIT_IN_WAIT;
                }
                break;

            case State.UNIT_IN_WAIT:
                {
                    // ムーブ終了か?
                    if (this.moveObject[0].IsMoveEnd())
                    {
                        this.state = State.UNIT;
                    }
                    else
                    {
                        // Both helpers advance one step per frame, and the wait ends only when
                        // moveObject[0] reports done.
                        moveObject[0].CalcMoveValueGameObject();
                        moveObject[1].CalcMoveValueGameObject();
                    }
                }
                break;

            // This is the idle state, and the menu stays in place until a button handler changes
            // the state.
            case State.UNIT:
                {
                    // 処理なし

                }
                break;

            case State.UNIT_OUT:
                {
                    // ムーブ情報格納
                    move_pos.x = BackupMenuPos[0].x;
                    move_pos.y = BackupMenuPos[0].y;

                    // The slide-out uses MoveAccel to return the menu to the position recorded by
                    // Initialize and back_obj to x 720.
                    this.moveObject[0].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveAccel, MovePosition.MoveDirection.MoveY, this.gameObject, move_pos, CaptureMenu.MENU_MOVE_TIME);
                    this.moveObject[1].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveAccel, MovePosition.MoveDirection.MoveX, this.back_obj, this.CaptureStartPos2, CaptureMenu.MENU_MOVE_TIME);

                    state = State.UNIT_OUT_WAIT;
                }
                break;

            case State.UNIT_OUT_WAIT:
                {
                    // ムーブ終了する?
                    if (this.moveObject[0].IsMoveEnd())
                    {
                        // Removing the listener added in Initialize keeps a later Initialize call
                        // from registering OnBackButtonClick a second time.
                        this.back_obj.GetComponent<Button>().onClick.RemoveListener(OnBackButtonClick);

                        // From here Update does nothing further and IsActiveAndEnabled returns
                        // false.
                        this.state = State.SCENE_END;
                    }else{
                        moveObject[0].CalcMoveValueGameObject();
                        moveObject[1].CalcMoveValueGameObject();
                    }
                }
                break;

            case State.TWITTER:     // Twitter
                {
                    // When the app is installed, the share runs on the first TWITTER frame and the
                    // state returns to UNIT, so the menu stays open. Otherwise a popup is shown
                    // instead.
                    if( isInstallTW == true)
                    {
                        SNSManager.Share(SNSTARGET_TWITTER, "メッセージ", string.Empty, SNSCapture.Instance.GetScreenshotFilePath());
                        state = State.UNIT;
                    }
                    else
                    {
                        if (errorMask != null)
                        {
                            errorMask.SetActive(true);
                        }

                        // ポップアップ表示
                        popupObj = PopupWindow.MakePopupWindow(root_obj.transform);

                        // Define.notInstallTW is the popup's message, and the remaining arguments
                        // are passed as zeros, null and an empty string.
                        popupObj.Initialize(Define.notInstallTW, 0, 0, 0 ,null ,string.Empty );

                        state = State.TWITTER_NOT_WAIT;
                    }
                }
                break;

            case State.TWITTER_NOT_WAIT:    // Twitter待機
                {
                    // This is polled each frame. Once the popup is no longer active, the mask is
                    // hidden and the popup object destroyed before the state returns to UNIT.
                    if (popupObj.IsActiveAndEnabled() == false)
                    {
                        if (errorMask != null)
                        {
                            errorMask.SetActive(false);
                        }

                        Destroy(popupObj.gameObject);

                        state = State.UNIT;
                    }
                }
                break;

            case State.FACEBOOK:        // FaceBook
                {
                    if (isInstallFB == true)
                    {
                        SNSManager.Share(SNSTARGET_FACEBOOK, "メッセージ", string.Empty, SNSCapture.Instance.GetScreenshotFilePath());
                        state = State.UNIT;
                    }
                    else
                    {
                        if (errorMask != null)
                        {
                            errorMask.SetActive(true);
                        }

                        // ポップアップ表示
                        popupObj = PopupWindow.MakePopupWindow(root_obj.transform);

                        popupObj.Initialize(Define.notInstallFB, 0, 0, 0, null, string.Empty);

                        // A Facebook failure reuses the Twitter wait state, because the waiting
                        // and cleanup steps are the same for both popups.
                        state = State.TWITTER_NOT_WAIT;
                    }
                }
                break;

            case State.SAVE:        // ストレージに保存
                {
                    SNSCapture.Instance.SaveStorage();

                    // Unlike sharing, saving closes the menu, because after SaveStorage the state
                    // goes straight to UNIT_OUT.
                    state = State.UNIT_OUT;
                }
                break;
        }
    }

    //***********************************
    // 初期化
    //***********************************
    public void Initialize()
    {
        // This must run before any move, because the position read here is where UNIT_OUT later
        // returns the menu.
        this.BackupMenuPos[0].x = GetComponent<RectTransform>().anchoredPosition.x;
        this.BackupMenuPos[0].y = GetComponent<RectTransform>().anchoredPosition.y;

        isInstallTW = SNSManager.IsInstalledApp(SNSTARGET_TWITTER);
        isInstallFB = SNSManager.IsInstalledApp(SNSTARGET_FACEBOOK);

        // 移動
        this.moveObject[0] = new MovePosition();
        this.moveObject[1] = new MovePosition();

        //プレハブをロードする
        if (prefab_resource == null)
        {
            // The prefab is loaded once and cached. Later Initialize calls reuse it but still
            // instantiate a new text object each time.
            prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
        }

        this.materialObject = Instantiate(this.prefab_resource);
        // Passing false keeps the prefab's local layout under material_text_obj instead of its
        // world position.
        this.materialObject.transform.SetParent(this.material_text_obj.transform, false);
        this.FM = this.materialObject.GetComponent<FontManager>();
        this.FM.Initialize(16, 32);
        this.FM.SetFontColor(2);

        // This is paired with the RemoveListener call in UNIT_OUT_WAIT.
        this.back_obj.GetComponent<Button>().onClick.AddListener(OnBackButtonClick);

        // Setting UNIT_IN starts the slide-in on the next Update. Before this call the state is
        // NONE and Update does nothing.
        state = State.UNIT_IN;

        this.errorMask = null;
    }

    //***********************************
    // 素材数表示
    //***********************************
    public void SetMaterialText(double num, bool is_force = false)
    {
        // This requires Initialize to have run first, since FM is created there.
        this.FM.SetFigureDouble(num);
    }

    //***********************************
    // エラーマスク設定処理
    //***********************************
    public void SetErrorMask(GameObject error_mask)
    {
        this.errorMask = error_mask;
    }

    //***********************************
    // 有効判定
    //***********************************
    public bool IsActiveAndEnabled()
    {
        // SCENE_END is reached only after the slide-out finishes, and every other state, NONE
        // included, counts as active.
        if (this.state == State.SCENE_END)
        {
            return false;
        }

        return true;
    }

    //***********************************
    // Facebook
    //***********************************
    public void OnFacebookButtonClick()
    {
        SoundManager.Instance.playSE(SoundDefine.SE_OK);            // SE再生

        // Update acts on this state on its next frame.
        state = State.FACEBOOK;
    }

    //***********************************
    // Twitter
    //***********************************
    public void OnTwitterkButtonClick()     
    {
        SoundManager.Instance.playSE(SoundDefine.SE_OK);            // SE再生

        state = State.TWITTER;
    }

    //***********************************
    // Picture
    //***********************************
    public void OnPictureButtonClick()  
    {
        SoundManager.Instance.playSE(SoundDefine.SE_OK);            // SE再生

        state = State.SAVE;
    }

    //***********************************
    // Back
    //***********************************
    public void OnBackButtonClick()  
    {
        SoundManager.Instance.playSE(SoundDefine.SE_CANCEL);            // SE再生

        // This starts the slide-out and is also the back object's click listener registered in
        // Initialize.
        state = State.UNIT_OUT;
    }
}
