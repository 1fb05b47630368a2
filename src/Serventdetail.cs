/*
 * Runs a character detail panel through a state machine that advances once per frame. DispOn loads
 * the character record and sets UNIT_IN. Update then fills the image, texts, rarity and attribute
 * marks, and scales the panel from 0 to 1. From UNIT_WAIT, the button handlers start either the
 * closing scale-down to SCENE_END or the screenshot flow. The screenshot flow moves four sub
 * objects aside, enlarges and moves the character image, and takes the capture with the capture
 * background hidden. It then opens the capture menu, and when the menu closes it tweens everything
 * back to the positions and scale saved in Start. Without storage write permission, an error popup
 * is shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using DataBase;
using SE.Utility;

/// <summary>
/// サーヴァントのステータス詳細画面用クラス.
/// </summary>
public class ServentDetail : MonoBehaviour
{
    /// <summary>
    /// IsDisp treats NONE and SCENE_END as not displayed. The button handlers act only in
    /// UNIT_WAIT, so clicks during any tween, capture or popup step are dropped.
    /// </summary>
    private State state = ServentDetail.State.NONE;

    /// <summary>
    /// Step count shared by every tween here. Because all tweens use it, the waiting states check a
    /// single tween to detect the end of a whole group.
    /// </summary>
    public const int MOVE_TIME = 7;

    private const int OBJ_MINE = 0;
    private const int OBJ_BACK = 1;
    /// <summary>
    /// Indexes into subObject. Start saves positions and creates tweens only for indexes 0 to 3,
    /// and SUB_OBJECT_CAPTURE_BACK is only switched on and off.
    /// </summary>
    private const int SUB_OBJECT_NAME_PLATE = 0;
    private const int SUB_OBJECT_TEXT_BACK = 1;
    private const int SUB_OBJECT_BACK_BACK = 2;
    private const int SUB_OBJECT_VOICE = 3;
    private const int SUB_OBJECT_CAPTURE_BACK = 4;

    public GameObject[] myObject;
    private Vector2[] BackupPos = new Vector2[2];
    /// <summary>
    /// Positions of the first four sub objects as laid out in the scene. CAPTURE_END reads them
    /// back to undo the capture layout.
    /// </summary>
    private Vector2[] BackupOtherPos = new Vector2[4];
    private MovePosition unitMoveObject = new MovePosition();
    private MovePosition unitMoveObject2 = new MovePosition();
    private MovePosition[] moveObject = new MovePosition[5];
    /// <summary>
    /// Targets for the capture layout. Each tween is given one axis: MoveX for the name plate and
    /// MoveY for the background, text and voice objects.
    /// </summary>
    private Vector2 CaptureBackPos = new Vector2(0, -650);
    private Vector2 CaptureTextPos = new Vector2(0, -750);
    private Vector2 CaptureNamePos = new Vector2(800, 0);
    private Vector2 CaptureServentPos = new Vector2(0, 30);
    /// <summary>
    /// Overwritten in Start with the character image's scene position, then used as the return
    /// target in CAPTURE_END.
    /// </summary>
    private Vector2 BackupServentPos = new Vector2(0, 30);
    private Vector2 CaptureVoicePos = new Vector2(240, -660);

    private int srvId;

    public UnityEngine.UI.Image servent_img;
    public UnityEngine.UI.Text detail_text;
    public UnityEngine.UI.Text name_text;
    public UnityEngine.UI.Text name_text2;
    public UnityEngine.UI.Text nick_name_text;

    public GameObject[] subObject;

    public GameObject[] nameObject;

    public GameObject[] textGameObj;

    /// <summary>
    /// Character image scale in the normal layout and in the enlarged capture layout. Start applies
    /// ServentScale, so the capture tween begins from 1.2.
    /// </summary>
    private const float ServentScale = 1.2f;
    private const float ServentScaleL = 1.5f;

    private MstCharacter mstCharacter;

    public GameObject serventObj;
    /// <summary>
    /// Id of the image currently loaded, used by OnVoiceButtonClick. srvId holds the id passed to
    /// DispOn.
    /// </summary>
    private int serventId;

    //	メニュー
    public GameObject CaptureMenuObj;
    private CaptureMenu captureMenu;
    public GameObject CaptureMaskObj;

    //   撮影断りウィンドウ
    private PopupWindow popup_permission;

    public enum State
    {
        NONE,
        UNIT_IN,
        UNIT_IN_WAIT,
        UNIT_WAIT,
        UNIT_OUT,
        UNIT_OUT_WAIT,
        CAPTURE,
        CAPTURE_WAIT1,
        CAPTURE_START,
        CAPTURE_START_WAIT,
        CAPTURE_NEXT,
        CAPTURE_NEXT_WAIT,
        CAPTURE_WAIT2,
        CAPTURE_END,
        CAPTURE_END_WAIT,
        CAPTURE_NOT_PERMISSION,
        CAPTURE_NOT_PERMISSION_WAIT,
        CAPTURE_NOT_PERMISSION_CONFIRM,
        SCENE_END,
    };

    /// <summary>
    /// Must run before any capture. It saves the layout positions and creates moveObject[0] to [3],
    /// which CAPTURE and CAPTURE_END rely on.
    /// </summary>
    void Start()
    {
        for (int j = 0; j < 2; j++)
        {
            RectTransform myRect = myObject[j].GetComponent<RectTransform>();
            BackupPos[j].x = myRect.anchoredPosition.x;
            BackupPos[j].y = myRect.anchoredPosition.y;
        }
        for (int j = 0; j < 4; j++)
        {
            RectTransform myRect = subObject[j].GetComponent<RectTransform>();
            BackupOtherPos[j].x = myRect.anchoredPosition.x;
            BackupOtherPos[j].y = myRect.anchoredPosition.y;

            moveObject[j] = new MovePosition();
        }
        BackupServentPos.x = serventObj.GetComponent<RectTransform>().anchoredPosition.x;
        BackupServentPos.y = serventObj.GetComponent<RectTransform>().anchoredPosition.y;
        serventObj.GetComponent<RectTransform>().localScale = new Vector2(ServentScale, ServentScale);
    }

    /// <summary>
    /// Call order matters: mstCharacter loaded here is read during UNIT_IN by ChangeServentText,
    /// SetRare and SetAttribute.
    /// </summary>
    public void DispOn(int serventId)
    {
        this.srvId = serventId;

        mstCharacter = Parameter.Instance.GetCharacter(serventId);

        if (myObject != null)
        {
            // The voice button is disabled for ids 34 and 35 and whenever voice data has not been
            // loaded, and enabled otherwise. It is reset on every DispOn.
            if (myObject[2] != null)
            {
                //	メモ：ボイス利用可否判定
                if (serventId == 34 ||
                    serventId == 35 ||
                    !SE.NetClient.loadData.Instance.IsAlreadyVoiceLoad())
                {
                    myObject[2].GetComponent<Button>().interactable = false;
                }
                else
                {
                    myObject[2].GetComponent<Button>().interactable = true;
                }
            }
        }

        this.state = State.UNIT_IN;
    }

    /// <summary>
    /// True from DispOn until the closing scale-down ends, including every capture and popup state.
    /// </summary>
    public bool IsDisp()
    {
        if ((this.state != State.NONE) && (this.state != State.SCENE_END))
            return true;

        return false;
    }

    void Update()
    {
        switch(this.state)
        {
            case State.NONE:
                break;
            case State.UNIT_IN:
                {
                    // These run once per DispOn, in the single frame spent in UNIT_IN, so the
                    // content is set before the panel starts growing.
                    ChangeServentImage(srvId);
                    ChangeServentText(srvId);
                    SetRare(mstCharacter.rarity);
                    SetAttribute(mstCharacter.type);

                    // Scales myObject[OBJ_MINE] from (0,0) to (1,1) over MOVE_TIME steps,
                    // advancing one step per Update in UNIT_IN_WAIT.
                    unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(MovePosition.MoveState.MoveLinier, myObject[OBJ_MINE], new Vector2(0f, 0f), new Vector2(1f, 1f), MOVE_TIME);
                    this.state = State.UNIT_IN_WAIT;
                }
                break;
            case State.UNIT_IN_WAIT:
                if (unitMoveObject.IsMoveEnd())
                {
                    this.state = State.UNIT_WAIT;
                }
                else
                    unitMoveObject.CalcMoveValueGameObjectScale();

                break;
            case State.UNIT_WAIT:
                break;
            case State.UNIT_OUT:
                {
                    // Reverse of UNIT_IN, from (1,1) to (0,0). Reaching SCENE_END makes IsDisp
                    // false.
                    unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, myObject[OBJ_MINE], new Vector2(1f, 1f), new Vector2(0f, 0f), MOVE_TIME);
                    this.state = State.UNIT_OUT_WAIT;
                }
                break;
            case State.UNIT_OUT_WAIT:
                if (unitMoveObject.IsMoveEnd())
                {
                    this.state = State.SCENE_END;
                }
                else
                    unitMoveObject.CalcMoveValueGameObjectScale();

                break;
            case State.CAPTURE:
                {
                    // Starts six tweens in the same frame, each from the current state. The four
                    // sub objects go to their capture targets, the image scale goes from 1.2 to
                    // 1.5, and the image y moves toward CaptureServentPos.
                    moveObject[0].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, subObject[SUB_OBJECT_BACK_BACK], CaptureBackPos, MOVE_TIME);
                    moveObject[1].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, subObject[SUB_OBJECT_TEXT_BACK], CaptureTextPos, MOVE_TIME);
                    moveObject[2].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveX, subObject[SUB_OBJECT_NAME_PLATE], CaptureNamePos, MOVE_TIME);
                    moveObject[3].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, subObject[SUB_OBJECT_VOICE], CaptureVoicePos, MOVE_TIME);

                    unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, serventObj, new Vector2(ServentScale, ServentScale), new Vector2(ServentScaleL, ServentScaleL), MOVE_TIME);
                    unitMoveObject2.SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, serventObj, CaptureServentPos, MOVE_TIME);


                    this.state = State.CAPTURE_WAIT1;
                }
                break;
            case State.CAPTURE_WAIT1:
                // Only moveObject[0] is checked. This is enough because all six tweens began in
                // the same frame with the same MOVE_TIME.
                if (moveObject[0].IsMoveEnd())
                {
                    this.state = State.CAPTURE_START;
                }
                else
                {
                    moveObject[0].CalcMoveValueGameObject();
                    moveObject[1].CalcMoveValueGameObject();
                    moveObject[2].CalcMoveValueGameObject();
                    moveObject[3].CalcMoveValueGameObject();

                    unitMoveObject.CalcMoveValueGameObjectScale();
                    unitMoveObject2.CalcMoveValueGameObject();
                }
                break;
            case State.CAPTURE_START:
                {
                    // The capture background stays hidden for the whole screenshot. It is shown
                    // again only once SNSCapture reports the capture finished.
                    subObject[SUB_OBJECT_CAPTURE_BACK].SetActive(false);
                    SNSCapture.Instance.StartCaptureScreenshot();

                    this.state = State.CAPTURE_START_WAIT;
                }
                break;
            case State.CAPTURE_START_WAIT:
                if (SNSCapture.Instance.IsFinishCaptureScreenshot())
                {
                    subObject[SUB_OBJECT_CAPTURE_BACK].SetActive(true);
                    this.state = State.CAPTURE_NEXT;
                }
                break;
            case State.CAPTURE_NEXT:
                {
                    CaptureMenuObj.SetActive(true);
                    // The menu is activated, initialized, and given the user's material value and
                    // the error mask, in that order. CAPTURE_NEXT_WAIT then treats the menu
                    // becoming inactive or disabled as closed.
                    captureMenu = CaptureMenuObj.GetComponent<CaptureMenu>();
                    captureMenu.Initialize();
                    UsrEntry usrEntry = UserParameter.Instance.GetEntry();
                    captureMenu.SetMaterialText(UserParameter.Instance.getMaterial(usrEntry), true);
                    captureMenu.SetErrorMask(CaptureMaskObj);
                    this.state = State.CAPTURE_NEXT_WAIT;
                }
                break;
            case State.CAPTURE_NEXT_WAIT:
                if (!captureMenu.IsActiveAndEnabled())
                {
                    this.state = State.CAPTURE_END;
                }
                break;
            case State.CAPTURE_END:
                {
                    // Tweens everything from wherever it is back to the positions saved in Start,
                    // and the image scale from 1.5 to 1.2, before returning to UNIT_WAIT.
                    moveObject[0].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, subObject[SUB_OBJECT_BACK_BACK], BackupOtherPos[SUB_OBJECT_BACK_BACK], MOVE_TIME);
                    moveObject[1].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, subObject[SUB_OBJECT_TEXT_BACK], BackupOtherPos[SUB_OBJECT_TEXT_BACK], MOVE_TIME);
                    moveObject[2].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveX, subObject[SUB_OBJECT_NAME_PLATE], BackupOtherPos[SUB_OBJECT_NAME_PLATE], MOVE_TIME);
                    moveObject[3].SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, subObject[SUB_OBJECT_VOICE], BackupOtherPos[SUB_OBJECT_VOICE], MOVE_TIME);
                    unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, serventObj, new Vector2(ServentScaleL, ServentScaleL), new Vector2(ServentScale, ServentScale), MOVE_TIME);
                    unitMoveObject2.SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveY, serventObj, BackupServentPos, MOVE_TIME);

                    this.state = State.CAPTURE_END_WAIT;
                }
                break;
            case State.CAPTURE_END_WAIT:
                if (moveObject[0].IsMoveEnd())  
                {
                    this.state = State.UNIT_WAIT;
                }
                else
                {
                    moveObject[0].CalcMoveValueGameObject();
                    moveObject[1].CalcMoveValueGameObject();
                    moveObject[2].CalcMoveValueGameObject();
                    moveObject[3].CalcMoveValueGameObject();

                    unitMoveObject.CalcMoveValueGameObjectScale();
                    unitMoveObject2.CalcMoveValueGameObject();
                }
                break;
            case State.CAPTURE_NOT_PERMISSION:
                {
                    // The popup is parented to this panel's parent and uses an OK-only error
                    // frame. Once it is no longer active and enabled, it is destroyed and the
                    // panel returns to UNIT_WAIT without capturing.
                    this.popup_permission = PopupWindow.MakePopupWindow(this.transform.parent);
                    popup_permission.Initialize("ファイルへのアクセスが許可されていません", (int)PopupWindow.YOTPES.OK, (int)PopupWindow.FRAME.ERROR, 0, null, string.Empty);

                    this.state = State.CAPTURE_NOT_PERMISSION_WAIT;
                }
                break;
            case State.CAPTURE_NOT_PERMISSION_WAIT:
                {
                    if (!this.popup_permission.IsActiveAndEnabled())
                    {
                        this.state = State.UNIT_WAIT;
                        Destroy(popup_permission.gameObject);
                        this.popup_permission = null;
                    }
                }
                break;
            case State.CAPTURE_NOT_PERMISSION_CONFIRM:
                break;
            

        }
    }

    public void ChangeServentImage(int servent_id)
    {
        if (servent_img == null)
            return;


        // The id is zero-padded to six digits, so id 34 loads "images/Servent/000034" from
        // Resources.
        string path = string.Format("images/Servent/{0:000000}", servent_id, 0);
        Texture2D texture = Resources.Load(path) as Texture2D;
        Sprite new_cijin = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        servent_img.sprite = new_cijin;

        // Set only after the sprite is assigned, so OnVoiceButtonClick uses the id whose image is
        // shown.
        serventId = servent_id;
    }

    public void ChangeServentText(int servent_id)
    {
        if (detail_text == null)
            return;

        // (int)State.NONE is 0, so an id of 0 leaves every text and text object unchanged.
        if (servent_id != (int)State.NONE)
        {
            detail_text.text = mstCharacter.msgget.ToString();
            name_text.text = mstCharacter.name.ToString();
            name_text2.text = mstCharacter.name.ToString();
            nick_name_text.text = mstCharacter.nickname.ToString();

            // An empty nickname shows textGameObj[2] and hides [0] and [1]. Any other nickname
            // does the reverse.
            if (nick_name_text.text != string.Empty)
            {
                textGameObj[0].SetActive(true);
                textGameObj[1].SetActive(true);
                textGameObj[2].SetActive(false);
            }
            else
            {
                textGameObj[0].SetActive(false);
                textGameObj[1].SetActive(false);
                textGameObj[2].SetActive(true);
            }
        }
    }

    public void SetRare(string rare)
    {
        // A value missing from the table gives -1, which falls back to index 0, so an unknown
        // rarity shows the first mark.
        int idx = System.Array.IndexOf(Define.rareNameTbl, rare);
        if (idx < 0)
            idx = 0;
        Sprite data = CommonObject.Instance.RareMarkSprite[idx];
        nameObject[1].GetComponent<Image>().sprite = data;
    }

    public void SetAttribute(string type)
    {
        // Same lookup as SetRare, using the attribute table and writing to nameObject[0].
        int idx = System.Array.IndexOf(Define.attrNameTbl, type);
        if (idx < 0)
            idx = 0;
        Sprite data = CommonObject.Instance.AttrMarkSprite[idx];
        nameObject[0].GetComponent<Image>().sprite = data;
    }

    public void SetAllPanel(HeaderPanel header_panel, UnitMenuPanel unit_menu_panel)
    {

    }

    public void OnBackButtonClick()
    {

        if (this.state == State.UNIT_WAIT)
        {
            // Plays the confirm sound and stops any playing voice before starting the scale-down.
            SoundManager.Instance.playSE((int)SEID.SE_SYS_OK);
            SoundManager.Instance.StopAllVOICE();
            this.state = State.UNIT_OUT;
        }
    }

    public void OnCaptureButtonClick()
    {
        if (this.state == State.UNIT_WAIT)
        {
            SoundManager.Instance.playSE((int)SEID.SE_SYS_OK);
            SoundManager.Instance.StopAllVOICE();
            {
                // Without external storage write permission, the popup path is taken instead of
                // the capture layout.
                if (!PermissionUtility.Check(PermissionUtility.EnumPermission.WRITE_EXTERNAL_STORAGE))
                {
                    this.state = State.CAPTURE_NOT_PERMISSION;
                }
                else
                {
                    this.state = State.CAPTURE;
                }
            }
        }
    }

    public void OnVoiceButtonClick()
    {
        if (this.state == State.UNIT_WAIT)
        {
            // Range(0, 2) on ints returns 0 or 1, so half the taps play the friend voice. The
            // other half play the summon voice, except for id 5, which plays the KAKUGO voice.
            // Each clip number is GetVoiceClipId(serventId) plus the chosen index, minus one.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {// フレンド
                SoundManager.Instance.playVOICE(command.PLY_VO_SINGLE, SoundManager.Instance.GetVoiceClipId(serventId) + (int)SoundManager.VoiceNoIndex.FRIEND_INDEX - 1, command.PLY_VO_SYNCID_NONE);
            }
            else if (serventId != 5)
            {// 召喚
                SoundManager.Instance.playVOICE(command.PLY_VO_SINGLE, SoundManager.Instance.GetVoiceClipId(serventId) + (int)SoundManager.VoiceNoIndex.SUMMON_INDEX - 1, command.PLY_VO_SYNCID_NONE);
            }
            else
            {// 幕間
                SoundManager.Instance.playVOICE(command.PLY_VO_SINGLE, SoundManager.Instance.GetVoiceClipId(serventId) + (int)SoundManager.VoiceNoIndex.KAKUGO_INDEX - 1, command.PLY_VO_SYNCID_NONE);
            }
        }
    }
}
