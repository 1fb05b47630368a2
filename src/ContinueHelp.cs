/*
 * Shows a randomly chosen battle help text in a panel that scales in, stays open, then scales out.
 * makeContinueHelp instantiates the prefab under the parent. Initialize picks the text, collapses
 * the panel to scale 0 and starts the scale-in. Update steps a state machine that sets up a
 * MovePosition scale tween and advances it every frame until it reports finished. setClose starts
 * the scale-out, and IsActiveAndEnabled returns false once that has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;

public class ContinueHelp : MonoBehaviour {
	MovePosition unitMoveObject = new MovePosition();
	
	const int MOVE_TIME = 10;

	public enum State
	{
		NONE,
        CONTINUE,
        CONTINUE_IN,
        CONTINUE_IN_WAIT,
        CONTINUE_OUT,
        CONTINUE_OUT_WAIT,
        END,
	}
	State state, nextState;

    const int SUB_OBJ_MINE = 0;
    const int SUB_OBJ_TEXT = 1;

    public GameObject[] subObj;

    DataBase.MstBattleHelp[] mstBattleHelp;

	static public ContinueHelp makeContinueHelp(Transform t_parent)
	{
		Object resource = Resources.Load("Prefab/ContinueHelp");
		GameObject obj = Instantiate(resource) as GameObject;
		ContinueHelp scr = obj.GetComponent<ContinueHelp>();
		
		obj.transform.SetParent(t_parent,false);			
		scr.Initialize();
		
		return scr;
	}
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		switch(state)
		{
			case State.CONTINUE_IN:
				// Sets up a MOVE_TIME-frame linear tween of the panel from scale 0 to 1, then only
				// waits for it; CONTINUE holds the open panel until setClose is called.
				unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_MINE], new Vector2(0,0), new Vector2(1,1), MOVE_TIME);
                state = State.CONTINUE_IN_WAIT;
                break;

            case State.CONTINUE_IN_WAIT:
                if (unitMoveObject.IsMoveEnd()) {
                    state = State.CONTINUE;
                }
                else {
                    unitMoveObject.CalcMoveValueGameObjectScale();
                }
                break;

            case State.CONTINUE_OUT:
                unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_MINE], new Vector2(1, 1), new Vector2(0, 0), MOVE_TIME);
                state = State.CONTINUE_OUT_WAIT;
                break;

            case State.CONTINUE_OUT_WAIT:
                if (unitMoveObject.IsMoveEnd()) {
                    state = State.END;
                }
                else {
                    unitMoveObject.CalcMoveValueGameObjectScale();
                }
                break;
		}
	}
		
	public void Initialize()
	{
        mstBattleHelp = Parameter.Instance.GetBattleHelp();
        // The int overload of Random.Range excludes the maximum, so any entry of the help list can
        // be chosen.
        int rand = UnityEngine.Random.Range(0, mstBattleHelp.GetLength(0));
        subObj[SUB_OBJ_TEXT].GetComponent<Text>().text = mstBattleHelp[rand].help;

        subObj[SUB_OBJ_MINE].GetComponent<RectTransform>().localScale = new Vector2(0, 0);

        state = State.CONTINUE_IN;
    }

	public bool IsActiveAndEnabled()
	{
		if (state == State.END)
		{
			return false;
		}
		
		return true;
	}

    public void setClose()
    {
        state = State.CONTINUE_OUT;
    }
}
