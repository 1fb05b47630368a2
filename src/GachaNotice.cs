/*
 * Shows a short notice that the player lacks a currency. The factory loads the prefab under a
 * parent, and Initialize makes one of two sub-objects visible: the material one for mode 0, the
 * jewel one otherwise. Update scales the notice in over MOVE_TIME frames, holds it, scales it out
 * and then sets END. IsActiveAndEnabled reports END as false so the owner can destroy the object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DataBase;
using SE.NetClient;

public class GachaNotice : MonoBehaviour {

	const int SUB_OBJ_MINE = 0;
	const int SUB_OBJ_MATERIAL = 1;
	const int SUB_OBJ_JEWEL = 2;

	public GameObject[] subObj;
	public enum State
	{
		NONE,
		NOTICE_IN,
		NOTICE_IN_WAIT,
		NOTICE_OUT,
		NOTICE_OUT_WAIT,
		DISP,
		ERASE,
		END,
	}

	State state;
	public const int MOVE_TIME = 10;
	int dispMode;	// 0 === material 成長のカケラ 1 === jewel 成長のカギ
	int timer;

	SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();

	// Use this for initialization
	public static GachaNotice makeGachaNoticeObj(Transform t_parent, int mode)
	{
		GameObject prefab = Resources.Load("Prefab/GachaNotice") as GameObject;
		GameObject obj = Instantiate(prefab);
		GachaNotice mine = obj.GetComponent<GachaNotice>(); ;
		obj.transform.SetParent(t_parent, false);
		mine.Initialize(mode);
		return mine;
	}

	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
		switch(state)
		{
			// Scales subObj 0 from zero to full size over MOVE_TIME frames.
			case State.NOTICE_IN:
				unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					subObj[SUB_OBJ_MINE],
					new Vector2(0.0f, 0.0f),
					new Vector2(1.0f, 1.0f),
					MOVE_TIME);
				state = State.NOTICE_IN_WAIT;
				break;

			case State.NOTICE_IN_WAIT:
				if(unitMoveObject.IsMoveEnd())
				{
					// The hold lasts until timer drops below zero, which takes 46 Update calls
					// from 45.
					state = State.DISP;
					// タイマー
					timer = 45;
				}
				
				else
				{
					unitMoveObject.CalcMoveValueGameObjectScale();
				}
				break;

			case State.DISP:
				timer--;
				if(timer < 0)
				{
					state = State.NOTICE_OUT;
				}
				break;

			case State.NOTICE_OUT:
				unitMoveObject.SetMoveValueForGameObjectScale(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					subObj[SUB_OBJ_MINE],
					new Vector2(1.0f, 1.0f),
					new Vector2(0.0f, 0.0f),
					MOVE_TIME);
				state = State.NOTICE_OUT_WAIT;
				break;

			case State.NOTICE_OUT_WAIT:
				if(unitMoveObject.IsMoveEnd())
				{
					state = State.END;
				}
				else
				{
					unitMoveObject.CalcMoveValueGameObjectScale();
				}
				break;

		}
	}

	public void Initialize(int mode)
	{
		dispMode = mode;
		state = State.NOTICE_IN;

		// 初期化
		{
            RectTransform rect = gameObject.GetComponent<RectTransform>();
            // The root starts at zero scale.
            rect.localScale = new Vector2(0.0f, 0.0f);
		}
		if(mode == 0)
		{
			subObj[SUB_OBJ_MATERIAL].SetActive(true);
			subObj[SUB_OBJ_JEWEL].SetActive(false);
		}
		else
		{
			subObj[SUB_OBJ_MATERIAL].SetActive(false);
			subObj[SUB_OBJ_JEWEL].SetActive(true);
		}
	}

	/// <summary>
	/// Returns false only after the scale-out has ended; the object is not destroyed here.
	/// </summary>
	public bool IsActiveAndEnabled()
	{
		if (state == State.END)
			return false;
		return true;
	}
}
