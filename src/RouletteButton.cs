/*
 * A button that slides vertically out of view to menuObj's y position and back to the position it
 * had at Start, and that can be greyed out. DispOut and DispIn only set a state. Update then sets
 * up a linear Y move through MovePosition and uses OUT_WAIT, for both directions, to step it each
 * frame until it ends. After that the state returns to NONE.
 */
using UnityEngine;
using UnityEngine.UI;

public class RouletteButton : MonoBehaviour {
    const int MOVE_TIME = 10;

    public enum State {
        NONE,
        OUT,                        // 隠れる
        OUT_WAIT,                   // 隠れるのが終わるのを待つ
        IN,                         // でる
        IN_WAIT,                    // でるのが終わるのを待つ
        SCENE_END                   // 終了
    }
    State state;

    public GameObject menuObj;
    Vector2 dispPos;
    SE.Utility.MovePosition moveObject = new SE.Utility.MovePosition();

    private void Start() {
        // The anchored position at Start is the shown position that the IN state returns to.
        dispPos.x = GetComponent<RectTransform>().anchoredPosition.x;
        dispPos.y = GetComponent<RectTransform>().anchoredPosition.y;
    }

    private void Update() {
        switch( state ) {
        case State.OUT:
            {
                RectTransform rt;
                Vector2 now, after, menuSize = new Vector2(), tmp;

                rt = GetComponent<RectTransform>();
                now.x = rt.anchoredPosition.x;
                now.y = rt.anchoredPosition.y;
                rt = menuObj.GetComponent<RectTransform>();
                menuSize.y= rt.anchoredPosition.y;
                tmp.y = -568f;
                // The hide target keeps the button's current x and takes menuObj's anchored y.
                after.y = menuSize.y;
                after.x = now.x / ( now.y - tmp.y ) * ( after.y - tmp.y );
                after.x = now.x;
                after.y = menuSize.y;

                moveObject.SetMoveValueForGameObjectNowPosition( SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveY, this.gameObject, after, MOVE_TIME );

                state = State.OUT_WAIT;
            }
            break;
        case State.OUT_WAIT:
            // The move is advanced once per frame until MovePosition reports that it has ended.
            if ( moveObject.IsMoveEnd() == true ) {
                state = State.NONE;
            } else {
                moveObject.CalcMoveValueGameObject();
            }
            break;

        case State.IN:
            // Showing starts from the current position and reuses the OUT_WAIT state to wait for
            // the move to finish.
            moveObject.SetMoveValueForGameObjectNowPosition( SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveY, this.gameObject, dispPos, MOVE_TIME );

            state = State.OUT_WAIT;
            break;

        }
    }
    public void DispOut() {
        state = State.OUT;
    }

    public void DispIn() {
        state = State.IN;
    }

    public void DisableButton( bool flag ) {
        // Disabling tints the image to 0.8 grey and keeps its alpha. Enabling restores full white,
        // and the Button's interactable flag follows the same choice.
        Color color = GetComponent<Image>().color;
        if ( flag == true ) {
            {
                color.b = 0.8f;
                color.g = 0.8f;
                color.r = 0.8f;
                GetComponent<Image>().color = color;
            }
            GetComponent<Button>().interactable = false;
        } else {
            {
                color.b = 1f;
                color.g = 1f;
                color.r = 1f;
                GetComponent<Image>().color = color;
            }
            GetComponent<Button>().interactable = true;
        }
    }
}
