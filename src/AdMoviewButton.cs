/*
 * Slides the ad-movie button up or down between its starting anchored position and the menu
 * object's height, driving a MovePosition helper once per frame, and accepts clicks only after it
 * has slid back in. Start records the starting position as the slide-in target. Update runs a
 * small state machine: OUT and IN each set up one linear Y move and switch to their wait state,
 * and the wait states step the move every frame until it ends, landing in NONE or MAIN. A click
 * plays a sound and calls the registered callback, but only in MAIN.
 */
using UnityEngine;
using UnityEngine.UI;
using DataBase;

/// <summary>
/// //!< 動画広告ボタン.
/// </summary>
public class AdMoviewButton : MonoBehaviour {

	/// <summary>
	/// ステート
	/// </summary>
    public enum State : int {
	    NONE = 0,
        OUT,                            //SE.Utility.MovePosition	
        OUT_WAIT,                       //SE.Utility.MovePosition
        IN,                             //SE.Utility.MovePosition
        IN_WAIT,                        //SE.Utility.MovePosition
        MAIN,
	    SCENE_END,
	};

    /// <summary>
    /// Duration handed to both slides; the wait states advance the move by one step per Update
    /// call.
    /// </summary>
    private const int MOVE_TIME = 10;

    /// <summary>
    /// Starts at the default NONE, where Update does nothing until the state is moved elsewhere.
    /// </summary>
    private State state;

    public GameObject menuObj;

    /// <summary>
    /// Captured in Start and used as the destination of the IN slide, so the button returns to
    /// where it was placed.
    /// </summary>
    private Vector2 dispPos;
    private SE.Utility.MovePosition moveObject = new SE.Utility.MovePosition();
    private AdMovieClickCallback AMC;


    // Use this for initialization
    void Start () {
        dispPos.x = this.GetComponent<RectTransform>().anchoredPosition.x;
        dispPos.y = this.GetComponent<RectTransform>().anchoredPosition.y;
    }

    // Update is called once per frame
    void Update () {
        switch (state)
        {
            case State.OUT:
                {
                    RectTransform rect;
                    Vector2 nowPos;
                    Vector2 newPos = new Vector2();
                    Vector2 menuPos = new Vector2();
                    Vector2 lastPos = new Vector2();
                    //出ていく準備
                    rect = this.GetComponent<RectTransform>();
                    nowPos.x = rect.anchoredPosition.x;
                    nowPos.y = rect.anchoredPosition.y;

                    // Only the menu's Y is taken; the button keeps its own x, so the slide stays
                    // vertical.
                    rect = menuObj.GetComponent<RectTransform>();
                    menuPos.y = rect.anchoredPosition.y;
                    lastPos.y = -568.0f;
                    //あたま悪いので比率を作って・・・
                    newPos.y = menuPos.y;
                    newPos.x = (nowPos.x / (nowPos.y - lastPos.y)) * (newPos.y - lastPos.y);

                    newPos.x = nowPos.x;
                    newPos.y = menuPos.y;
                    moveObject.SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveY,
                        this.gameObject, newPos, MOVE_TIME);

                    // The move is set up once; switching to OUT_WAIT stops the next frame from
                    // restarting it.
                    state = State.OUT_WAIT;
                }
                break;
            case State.OUT_WAIT:
                // The end check comes before the step, so the frame that sees the move finished
                // does no further step.
                if (moveObject.IsMoveEnd())
                {                    
                    // Once out, the button rests in NONE, and clicks are ignored until IN and
                    // IN_WAIT bring it back to MAIN.
                    state = State.NONE;
                }
                else
                {
                    moveObject.CalcMoveValueGameObject();
                }
                break;
            case State.IN:
                moveObject.SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveY,
                    this.gameObject, dispPos, MOVE_TIME);
                state = State.IN_WAIT;
                break;

            case State.IN_WAIT:

                if (moveObject.IsMoveEnd())
                {                    
                    state = State.MAIN;
                }
                else
                {
                    moveObject.CalcMoveValueGameObject();
                }
                break;

            default:
			    break;
        }
    }

    /// <summary>
    /// 動画広告ボタンが押されたとき
    /// </summary>
    void OnAdMovieButtonClick() {
        // Clicks during a slide or while the button is out are dropped.
        if (state == State.MAIN)
        {
            SoundManager.Instance.playSE(SoundDefine.SE_OK);
            // The callback is optional; without SetButtonClick the click only plays the sound.
            if (AMC != null)
            {
                AMC();
            }
        }
    }

    /// <summary>
    /// ボタンが押されたとき用にコールバックを登録する
    /// ボタンが押されたらサーバーに通知したいので・・・
    /// </summary>
    public void SetButtonClick(AdMovieClickCallback amc)
    {
        // Stored here and invoked by the click handler in MAIN state.
        AMC = amc;        
    }


}
