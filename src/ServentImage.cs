/*
 * Slides a single UI image (myObj[0]) left and right using a state machine that runs once per
 * frame. Callers pick a state with SetChangeMove. Update turns each entry state into a linear
 * tween held in moveObject[0] and then writes that tween's position to the image every frame.
 * IsChangeMoveEnd reports when the image has settled (UNIT) or left (SCENE_END). Entry states
 * slide in from x = -800 or from the current x, exit states slide to x = 800 or back to -800, and
 * the INIT states snap without a tween. SetPrio and GetPrio set and read the image's sibling
 * index.
 */
using UnityEngine;
using SE.Utility;

/// <summary>
/// サーヴァントのイメージ制御用クラス.
/// </summary>
public class ServentImage : MonoBehaviour
{
    /// <summary>
    /// SetChangeMove writes this from outside and Update moves it on. A one-shot state such as
    /// UNIT_IN is replaced within a single Update, so it lasts only one frame.
    /// </summary>
    private State state = State.NONE;

    public enum State
    {
        NONE,
        UNIT_IN,
        UNIT_IN_CENTER,
        UNIT_IN_WAIT,
        UNIT_CENTER_IN,
        UNIT_LEFT_IN,
        UNIT,
        UNIT_OUT,
        UNIT_OUT_WAIT,
        UNIT_OUT_WAIT2,
        UNIT_HURRY_OUT,
        UNIT_INIT,
        UNIT_INIT2,
        SCENE_END,
    };

    /// <summary>
    /// Step counts for the tweens: IMG_MOVE_TIME for slides from x = -800 and IMG_MOVE_TIME2 for
    /// both exits. IMG_WAIT_TIME counts the frames of pause before the normal exit.
    /// </summary>
    private const int IMG_MOVE_TIME = 10;
    private const int IMG_WAIT_TIME = 6;
    private const int IMG_MOVE_TIME2 = 8;
    private const int IMG_MOVE_TIME3 = 10;

    /// <summary>
    /// Duration of the UNIT_CENTER_IN and UNIT_LEFT_IN slides. It is refreshed on each of those
    /// SetChangeMove calls and stays until the next one.
    /// </summary>
    private int ImgMoveTime3 = IMG_MOVE_TIME3;

    public GameObject[] myObj = new GameObject[2];
    /// <summary>
    /// Only the x of these points is read. Every move keeps y from the rect's current
    /// anchoredPosition, so the 40 never takes effect.
    /// </summary>
    private Vector2 StartPos = new Vector2(-800, 40);
    private Vector2 DispPos = new Vector2(-110, 40);
    private Vector2 DispPos2 = new Vector2(0, 40);
    private Vector2 EndPos = new Vector2(800, 40);

    private MovePosition[] moveObject = new MovePosition[2];

    private int moveWait;
    private int prioIdx;

    // Use this for initialization
    void Start()
    {
        // Any state set through SetChangeMove before Start runs is reset here. moveObject entries
        // are also null until this loop, so the image cannot be driven before Start.
        state = State.NONE;
        for ( int j = 0; j < 2; j++ )
        {
            moveObject[j] = new MovePosition();
        }
    }

    public void SetChangeMove(State state2, int time = 0)
    {
        state = state2;

        RectTransform myRect;
        Vector2 start = new Vector2();

        // Snapping now puts the image at the start x in the same frame, before the next Update
        // builds the tween from that x.
        if (state == State.UNIT_IN)
        {
            myRect = myObj[0].GetComponent<RectTransform>();
            start.x = StartPos.x;
            start.y = myRect.anchoredPosition.y;
            myRect.anchoredPosition = new Vector2(start.x, start.y);
        }

        if ((state == State.UNIT_CENTER_IN) || (state == State.UNIT_LEFT_IN))
        {
            // For example, SetChangeMove(State.UNIT_LEFT_IN, 20) slides over 20 steps, while a
            // time of 0 or less falls back to 10. Other states ignore time.
            if (time > 0)
            {
                this.ImgMoveTime3 = time;
            }
            else
            {
                this.ImgMoveTime3 = IMG_MOVE_TIME3;
            }
        }
    }
    public void SetPrio(int prio)
    {
        prioIdx = prio;
        // A higher sibling index is drawn later, so the image appears above siblings with lower
        // indexes.
        myObj[0].transform.SetSiblingIndex(prioIdx);
    }

    public bool IsChangeMoveEnd()
    {
        // UNIT_INIT and UNIT_INIT2 end in NONE, so this stays false after those snaps.
        if ((state == State.SCENE_END) || (state == State.UNIT))
            return true;

        return false;
    }

    public int GetPrio()
    {
        // Reads the live index rather than prioIdx, so it reflects any later reordering of
        // siblings.
        return myObj[0].transform.GetSiblingIndex();
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 start = new Vector2();
        Vector2 last = new Vector2();

        switch (state)
        {
            case State.UNIT_IN:
                {
                    // Always starts from x = -800, whatever the current x, and aims for x = -110.
                    // UNIT_IN_CENTER aims for 0.
                    RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                    start.x = StartPos.x;
                    start.y = myRect.anchoredPosition.y;
                    myRect.anchoredPosition = new Vector2(start.x, start.y);
                    last.x = DispPos.x;
                    last.y = start.y;
                    moveObject[0].SetMoveValue(MovePosition.MoveState.MoveLinier, start, last, IMG_MOVE_TIME);
                    state = State.UNIT_IN_WAIT;
                }
                break;
            case State.UNIT_IN_CENTER:
                {
                    RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                    start.x = StartPos.x;
                    start.y = myRect.anchoredPosition.y;
                    myRect.anchoredPosition = new Vector2(start.x, start.y);
                    last.x = DispPos2.x;
                    last.y = start.y;
                    moveObject[0].SetMoveValue(MovePosition.MoveState.MoveLinier, start, last, IMG_MOVE_TIME);
                    state = State.UNIT_IN_WAIT;
                }
                break;

            case State.UNIT_CENTER_IN:
                {
                    // Starts from the current x, so a slide can begin mid-screen, for example from
                    // -110 to 0 over ImgMoveTime3 steps.
                    RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                    start.x = myRect.anchoredPosition.x;
                    start.y = myRect.anchoredPosition.y;
                    myRect.anchoredPosition = new Vector2(start.x, start.y);
                    last.x = DispPos2.x;
                    last.y = start.y;
                    moveObject[0].SetMoveValue(MovePosition.MoveState.MoveLinier, start, last, ImgMoveTime3);
                    state = State.UNIT_IN_WAIT;
                }
                break;

            case State.UNIT_LEFT_IN:
                {
                    RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                    start.x = myRect.anchoredPosition.x;
                    start.y = myRect.anchoredPosition.y;
                    myRect.anchoredPosition = new Vector2(start.x, start.y);
                    last.x = DispPos.x;
                    last.y = start.y;
                    moveObject[0].SetMoveValue(MovePosition.MoveState.MoveLinier, start, last, ImgMoveTime3);
                    state = State.UNIT_IN_WAIT;
                }
                break;

            case State.UNIT_IN_WAIT:
                // Writes the tween's next position each frame until IsMoveEnd reports true.
                if (moveObject[0].IsMoveEnd())
                {
                    state = State.UNIT;
                }
                else
                {
                    for (int j = 0; j < 1; j++)
                    {
                        start = moveObject[j].CalcMoveValue();
                        RectTransform myRect = myObj[j].GetComponent<RectTransform>();
                        myRect.anchoredPosition = new Vector2(start.x, start.y);
                    }
                }
                break;
            case State.UNIT_OUT:
                {
                    // Only arms the pause counter. The slide out starts later, in UNIT_OUT_WAIT.
                    moveWait = IMG_WAIT_TIME;
                    state = State.UNIT_OUT_WAIT;
                }
                break;
            case State.UNIT_HURRY_OUT:
                {
                    // Slides from the current x back to -800 with no pause, then shares
                    // UNIT_OUT_WAIT2 with the normal exit.
                    RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                    start.x = myRect.anchoredPosition.x;
                    start.y = myRect.anchoredPosition.y;
                    last.x = StartPos.x;
                    last.y = start.y;
                    moveObject[0].SetMoveValue(MovePosition.MoveState.MoveLinier, start, last, IMG_MOVE_TIME2);
                    state = State.UNIT_OUT_WAIT2;
                }
                break;
            case State.UNIT_OUT_WAIT:
                {
                    // The decrement comes before the test, so from 6 the counter reaches -1 on the
                    // seventh frame in this state, and the slide to x = 800 starts then.
                    moveWait--;
                    if (moveWait < 0)
                    {
                        RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                        start.x = myRect.anchoredPosition.x;
                        start.y = myRect.anchoredPosition.y;
                        last.x = EndPos.x;
                        last.y = start.y;
                        moveObject[0].SetMoveValue(MovePosition.MoveState.MoveLinier, start, last, IMG_MOVE_TIME2);
                        state = State.UNIT_OUT_WAIT2;
                    }
                }
                break;
            case State.UNIT_OUT_WAIT2:
                if (moveObject[0].IsMoveEnd())
                {
                    state = ServentImage.State.SCENE_END;
                }
                else
                {
                    for (int j = 0; j < 1; j++)
                    {
                        start = moveObject[j].CalcMoveValue();
                        RectTransform myRect = myObj[j].GetComponent<RectTransform>();
                        myRect.anchoredPosition = new Vector2(start.x, start.y);
                    }
                }
                break;
            case State.UNIT_INIT:
                {
                    RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                    start.x = DispPos.x;
                    start.y = myRect.anchoredPosition.y;
                    myRect.anchoredPosition = new Vector2(start.x, start.y);
                    state = State.NONE;
                }
                break;
            case State.UNIT_INIT2:
                {
                    RectTransform myRect = myObj[0].GetComponent<RectTransform>();
                    start.x = StartPos.x;
                    start.y = myRect.anchoredPosition.y;
                    myRect.anchoredPosition = new Vector2(start.x, start.y);

                    // Re-enables the object only after moving it to x = -800, so it reappears at
                    // the start position.
                    myObj[0].SetActive(true);
                    state = State.NONE;
                }
                break;
        }
    }
}
