/*
 * Slides a menu panel horizontally between its shown position and x = ±430 using a MovePosition
 * helper, driven by a state machine that Update advances each frame. scrollMenuIn and
 * scrollMenuOut request a slide. Each slide state sets the move target once and passes to a wait
 * state, which steps the move until it ends. While the menu rests in SCROLL_MENU, a held mouse
 * button inside the triangle spanned by three marker objects sets one of two push flags, chosen
 * from scrollLeft and the user's scroll_button option. Otherwise both flags clear and the scene's
 * map scroll is unlocked. scrollMenuRedisp places or hides the panel for a given mode.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;

public class scrollMenu : MonoBehaviour 
{
    public enum State{
        NONE,
        SCROLL_MENU_IN,//画面外から表示まで移動
        SCROLL_MENU_IN_WAIT,
        SCROLL_MENU_IN2,//画面外から表示まで移動
        SCROLL_MENU_IN2_WAIT,
        SCROLL_MENU,
        SCROLL_MENU_OUT,//画面から画面外まで移動
        SCROLL_MENU_OUT_WAIT,
        SCROLL_MENU_OUT2,//画面から画面外まで移動
        SCROLL_MENU_OUT2_WAIT,
    };

    public State state;
    private MovePosition unitMoveObject = new MovePosition();
    /// <summary>
    /// The duration handed to MovePosition for every slide, in and out.
    /// </summary>
    private const int MOVE_TIME = 10;
    public bool scrollLeft = true;
    /// <summary>
    /// Slide-out targets: SCROLL_MENU_OUT goes to x 430 and SCROLL_MENU_OUT2 to x -430, with y 0 in
    /// both.
    /// </summary>
    Vector2 endPos = new Vector2(430, 0);
    Vector2 endPos2 = new Vector2(-430, 0);
        
    /// <summary>
    /// Must hold at least three objects; the world x and y of the first three are the corners of
    /// the hit triangle.
    /// </summary>
    public GameObject[] pointObj;
    private int scrollMode;
    public ScrollRect msv;
    /// <summary>
    /// The anchored position at Start. Slide-ins return to it, with the sign of x forced by the
    /// slide direction.
    /// </summary>
    private Vector2 backupPos;
    private triangleDirect td;
    private bool scrollEnable;
    private DataBase.UsrOption usrOption;
    private bool is_push_right;
    private bool is_push_left;

    public bool IsPushRight{ get{ return is_push_right; } }
    public bool IsPushLeft { get { return is_push_left; } }


    // Use this for initialization
    void Start () 
    {
        backupPos = this.GetComponent<RectTransform>().anchoredPosition;
        td = new triangleDirect();
        state = State.SCROLL_MENU;
        scrollEnable = true;

    }
	
	// Update is called once per frame
	void Update () 
    {
        // The option is fetched lazily because UserParameter may not exist yet when this component
        // starts. SCROLL_MENU reads it, so it must be loaded by the time that state is active.
        if ( usrOption == null && UserParameter.Instance != null)
        {
            usrOption = UserParameter.Instance.GetOption();
        }


        switch (state)
        {
            case State.SCROLL_MENU_IN://画面外から表示まで移動
                // A slide-in from the right uses positive x and one from the left uses negative x.
                // For example, a saved x of -200 becomes 200 here and stays -200 in
                // SCROLL_MENU_IN2.
                if(backupPos.x < 0)
                {
                    backupPos.x = -backupPos.x;
                }

                unitMoveObject.SetMoveValueForGameObjectNowPosition
                    (
                        MovePosition.MoveState.MoveLinier,
                        MovePosition.MoveDirection.MoveX,
                        this.gameObject,
                        backupPos,
                        MOVE_TIME
                    );

                // The target is set only once, here; the wait state then steps the move on each
                // later frame.
                state = State.SCROLL_MENU_IN_WAIT;
            break;

            case State.SCROLL_MENU_IN2://画面外から表示まで移動
                if (backupPos.x > 0)
                {
                    backupPos.x = -backupPos.x;
                }
                unitMoveObject.SetMoveValueForGameObjectNowPosition
                    (
                        MovePosition.MoveState.MoveLinier,
                        MovePosition.MoveDirection.MoveX,
                        this.gameObject,
                        backupPos,
                        MOVE_TIME
                    );

                // Both slide-in directions share the same wait state.
                state = State.SCROLL_MENU_IN_WAIT;
            break;


            case State.SCROLL_MENU_IN_WAIT:
                // On the frame the move ends, state returns to SCROLL_MENU and no further step is
                // taken.
                if (unitMoveObject.IsMoveEnd() == true)
                {
                    state = State.SCROLL_MENU;
                    return;
                }
                unitMoveObject.CalcMoveValueGameObject();
            break;


            case State.SCROLL_MENU_OUT://画面から画面外まで移動
                unitMoveObject.SetMoveValueForGameObjectNowPosition
                    (
                        MovePosition.MoveState.MoveLinier,
                        MovePosition.MoveDirection.MoveX,
                        this.gameObject,
                        endPos,
                        MOVE_TIME
                    );
                state = State.SCROLL_MENU_OUT_WAIT;
            break;
                
            case State.SCROLL_MENU_OUT2:
                unitMoveObject.SetMoveValueForGameObjectNowPosition
                    (
                        MovePosition.MoveState.MoveLinier,
                        MovePosition.MoveDirection.MoveX,
                        this.gameObject,
                        endPos2,
                        MOVE_TIME
                    );
                state = State.SCROLL_MENU_OUT_WAIT;
            break;

   
            case State.SCROLL_MENU_OUT_WAIT:
                if (unitMoveObject.IsMoveEnd() == true)
                {
                    // NONE has no case, so the panel stays idle until scrollMenuIn is called.
                    state = State.NONE;
                    return;
                }
                unitMoveObject.CalcMoveValueGameObject();
            break;



            case State.SCROLL_MENU:
                // GetMouseButton is true on every frame the button is held, so the flags and the
                // unlock call are refreshed each frame.
                if ( Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) )
                {
                    if( hitCheck() == true )
                    {
                        // scrollLeft true with scroll_button 0 sets the left flag, and any other
                        // value sets the right flag; scrollLeft false reverses both. Only the
                        // chosen flag is set here, and the other is left as it was.
                        if (scrollLeft)
                        {
                            if (usrOption.scroll_button == 0)
                                is_push_left = true;
                            else
                                is_push_right = true;
                        }
                        else
                        {
                            if (usrOption.scroll_button == 0)
                                is_push_right = true;
                            else
                                is_push_left = true;
                        }
                    }
                    else
                    {
                        is_push_right = false;
                        is_push_left = false;
                        if( SceneMain.GetInstance() != null )
                        {
                            // A press outside the triangle, or no press at all, clears both flags
                            // and unlocks map scrolling on every such frame.
                            SceneMain.GetInstance().MapScrollUnLockToButton();
                        }
                    }
                }
                else
                {
                    is_push_right = false;
                    is_push_left = false;
                    if (SceneMain.GetInstance() != null)
                    {
                        SceneMain.GetInstance().MapScrollUnLockToButton();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Uses the same mapping as Update, so it returns true exactly when a hit would set
    /// is_push_left; usrOption must already be loaded.
    /// </summary>
    public bool IsLeft()
    {
        if (scrollLeft)
        {
            if (usrOption.scroll_button == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (usrOption.scroll_button == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    public void scrollMenuIn( int scroll_mode)
    {
        scrollMode = scroll_mode;
        // Mode 0 slides in toward positive x, mode 2 leaves the state unchanged, and any other
        // value slides in toward negative x.
        switch (scrollMode)
        {
            case 0:
                state = State.SCROLL_MENU_IN;
            break;

            case 2:
            break;

            default:
                state = State.SCROLL_MENU_IN2;
            break;
        }
    }

    public void scrollMenuOut(int scroll_mode)
    {

        scrollMode = scroll_mode;
        // Mode 0 slides out to x 430, mode 2 does nothing, and any other value slides out to x
        // -430.
        switch (scrollMode)
        {
            case 0:
                state = State.SCROLL_MENU_OUT;
            break;

            case 2:
            break;

            default:
                state = State.SCROLL_MENU_OUT2;
            break;
        }
    }

    public bool IsScrollMenuDisp()
    {
        // Wait states count as not shown. Because SCROLL_MENU_IN switches to its wait state within
        // one Update, this returns false while the panel is still sliding in.
        if (state == State.SCROLL_MENU_IN ||
            state == State.SCROLL_MENU_IN2 ||
                state == State.SCROLL_MENU)
        {
            return true;
        }
        return false;
    }

    public void scrollMenuRedisp(int scroll_mode)
    {
        scrollMode = scroll_mode;
        Vector2 newPos;

        Vector2 pos;
        pos = this.GetComponent<RectTransform>().anchoredPosition;

        // Read directly here, so UserParameter.Instance must exist when this is called.
        usrOption = UserParameter.Instance.GetOption();

        switch (scrollMode)
        {
            case 0:
                this.GetComponent<UnityEngine.UI.Image>().enabled = true;
                scrollEnable = true;
                
                // Mode 0 keeps the panel on the positive side: x 300 stays as it is, and x -300
                // becomes 300 with unmirrored scale. The scale is only reset when x flips.
                if (pos.x < 0 )
                {
                    newPos = new Vector2(-(pos.x), pos.y);
                    this.GetComponent<RectTransform>().anchoredPosition = newPos;
                    this.GetComponent<RectTransform>().localScale = new Vector3(1.0f,1.0f);

                    
                }
            break;

            case 1:
                this.GetComponent<UnityEngine.UI.Image>().enabled = true;
                scrollEnable = true;

                if (pos.x > 0)
                {
                    newPos = new Vector2(-(pos.x), pos.y);
                    this.GetComponent<RectTransform>().anchoredPosition = newPos;
                    // A negative x scale mirrors the panel horizontally; for example, x 300
                    // becomes -300 and is drawn flipped.
                    this.GetComponent<RectTransform>().localScale = new Vector3(-1.0f, 1.0f);
                }
            break;

            default:
                // Any mode other than 0 or 1 hides the image and makes hitCheck always return
                // false.
                this.GetComponent<UnityEngine.UI.Image>().enabled = false;
                scrollEnable = false;
            break;
        }
    }

    public void scrollMenuEnable( bool enable )
    {
        scrollEnable = enable;
    }

   

    public void onClickButton()
    {
    }

    public bool hitCheck()
    {
        if (scrollEnable == false) return false;

        Vector3 screenPoint , worldPoint ;
        triangleDirect.TRIANGLE_t triSet = new triangleDirect.TRIANGLE_t();

        screenPoint = Input.mousePosition;
        screenPoint.z = 10;
        screenPoint = Input.mousePosition;
        // Camera.main must exist. Only the x and y of the converted point are compared with the
        // triangle.
        worldPoint = Camera.main.ScreenToWorldPoint(screenPoint);

        triSet.point_a.x = pointObj[0].transform.position.x;
        triSet.point_a.y = pointObj[0].transform.position.y;

        triSet.point_b.x = pointObj[1].transform.position.x;
        triSet.point_b.y = pointObj[1].transform.position.y;

        triSet.point_c.x = pointObj[2].transform.position.x;
        triSet.point_c.y = pointObj[2].transform.position.y;

        // A PointInTriangle result of 0 counts as outside; any other value counts as a hit.
        if (td.PointInTriangle(worldPoint, triSet) == 0) {
            return false;
        }
        return true;

    }
}
