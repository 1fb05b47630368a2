/*
 * Swaps between two portraits using a pair of Images: activeServentImg indexes the one on screen
 * and 1 - activeServentImg the spare. SetNextServent picks a state; on the next frame Update calls
 * ChangeServentImage, which loads the new sprite into the spare Image and moves it in while the
 * shown one moves out. Update then waits for the incoming move, swaps the active index, records
 * nowServentId and reaches SCENE_END, which IsChangeMoveEnd reports. SetMoveServent drives moves
 * of the shown portrait the same way, and SetServentImage or SetServentImage2 place a portrait at
 * once and reset the state to NONE.
 */
using System;
using System.IO;

using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.UI;

public class ServentImgControl : MonoBehaviour {
	public enum State {
		NONE,
		UNIT_CHANGE,
		UNIT_CHANGE_CENTER,
		UNIT_CHANGE_WAIT,
		UNIT_CENTER_MOVE,
		UNIT_LEFT_MOVE,
		UNIT_CHANGE_WAIT2,
		UNIT_OUT,
		SCENE_END,
	};

	// Unit画像用.
	Image[]			serventImg = new Image[2];
	/// <summary>
	/// Always 0 or 1, so 1 - activeServentImg is the other Image.
	/// </summary>
	int				activeServentImg;
	int				nextServentId;
	int				nowServentId;

	State			state = State.NONE;			// ステート

	/// <summary>
	/// Filled by SetServentImage2 and applied again by ChangeServentImage.
	/// </summary>
	int[]			serventPrio = new int[2];	// 重ね合わせ優先度
	/// <summary>
	/// Move time passed to ServentImage for centre, left and hurry-out moves; SetMoveServent can
	/// overwrite it, and the new value stays for later moves.
	/// </summary>
	int IMG_MOVE_TIME3 = 10;	// 画像の移動時間

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		// NONE and SCENE_END do nothing, so the machine idles until a setter changes state.
		switch (state) {
		case State.UNIT_CHANGE:
			// Mode 0 is the plain entry; UNIT_CHANGE_CENTER below passes 1 for a centre entry.
			ChangeServentImage(nextServentId, 0);
			state = State.UNIT_CHANGE_WAIT;
			break;
		case State.UNIT_CHANGE_CENTER:
			ChangeServentImage(nextServentId, 1);
			state = State.UNIT_CHANGE_WAIT;
			break;
		case State.UNIT_CHANGE_WAIT:
			// Only the incoming spare Image is polled; the outgoing move is not waited for.
			ServentImage serventImg_1 = serventImg[1-activeServentImg].GetComponent<ServentImage> ();
			if (serventImg_1.IsChangeMoveEnd()) {
				state = State.SCENE_END;
				// The swap happens only after the entry ends, so until then nowServentId still
				// holds the old id.
				activeServentImg = 1-activeServentImg;
				nowServentId = nextServentId;
			}
			break;
		case State.UNIT_CENTER_MOVE:
			ServentImage serventImg_2 = serventImg[activeServentImg].GetComponent<ServentImage> ();
		    serventImg_2.SetChangeMove(ServentImage.State.UNIT_CENTER_IN, IMG_MOVE_TIME3);
			state = State.UNIT_CHANGE_WAIT2;
			break;
		case State.UNIT_LEFT_MOVE:
			ServentImage serventImg_3 = serventImg[activeServentImg].GetComponent<ServentImage> ();
		    serventImg_3.SetChangeMove(ServentImage.State.UNIT_LEFT_IN, IMG_MOVE_TIME3);
			state = State.UNIT_CHANGE_WAIT2;
			break;
		case State.UNIT_CHANGE_WAIT2:
			ServentImage serventImg_4 = serventImg[activeServentImg].GetComponent<ServentImage> ();
			if (serventImg_4.IsChangeMoveEnd()) {
				state = State.SCENE_END;
			}
			break;
		case State.UNIT_OUT:
			ServentImage serventImg_5 = serventImg[activeServentImg].GetComponent<ServentImage> ();
		    serventImg_5.SetChangeMove(ServentImage.State.UNIT_HURRY_OUT, IMG_MOVE_TIME3);
			state = State.UNIT_CHANGE_WAIT2;
			break;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(Image[] ServentImg, bool eraseFlag){
		activeServentImg = 0;
		// Keeps the caller's array reference and starts with slot 0 shown; nowServentId is left as
		// it was.
		serventImg = ServentImg;
	}

	/// <summary>
	/// キャラ変更
	/// </summary>
	public void SetNextServent(int serventId, int posMode){
		// Asking for the id already shown skips the animation and reports finished at once; any
		// nonzero posMode means a centre entry.
		if (serventId == nowServentId) {
			state = State.SCENE_END;
		}else{
			nextServentId = serventId;
			if ( posMode == 0 ) {
				state = State.UNIT_CHANGE;
			}else{
				state = State.UNIT_CHANGE_CENTER;
			}
		}
	}

	/// <summary>
	/// キャラの移動
	/// </summary>
	public void SetMoveServent(State State, int time = 0)
	{
		// Any state may be set, including UNIT_CHANGE. time is stored only for the centre and left
		// moves and only when above 0, so UNIT_OUT uses whichever time was stored last.
		state = State;
		if (time > 0) {
			switch (state) {
				case State.UNIT_CENTER_MOVE:
					IMG_MOVE_TIME3 = time;
					break;
				case State.UNIT_LEFT_MOVE:
					IMG_MOVE_TIME3 = time;
					break;
			}
		}
	}

	/// <summary>

	/// 変更・出入り終了を返す
	/// SCENE_ENDになったら終了

	/// </summary>

	public bool IsChangeMoveEnd()
	{
		if (state == State.SCENE_END) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// キャラの表示セット 急造
	/// </summary>
	public void SetServentImage(int servent_id){
		if (serventImg[activeServentImg] == null) {
			return;
		}
		ServentImage serventImg_0;
		
		// Id 7 gives "images/Servent/000007".
		string path_img = string.Format("images/Servent/{0:000000}", servent_id, 0);
		Texture2D texture = Resources.Load( path_img ) as Texture2D;
		Sprite sp = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
		serventImg[activeServentImg].sprite = sp;
		
		serventImg_0 = serventImg[activeServentImg].GetComponent<ServentImage> ();
		// The shown Image takes UNIT_INIT and the spare UNIT_INIT2; setting NONE below drops any
		// transition in progress.
		serventImg_0.SetChangeMove(ServentImage.State.UNIT_INIT, 0);
		
		serventImg_0 = serventImg[1-activeServentImg].GetComponent<ServentImage> ();
		serventImg_0.SetChangeMove(ServentImage.State.UNIT_INIT2, 0);

		nowServentId = servent_id;
		state = State.NONE;
	}

	/// <summary>
	/// キャラの表示セット
	/// </summary>
	public void SetServentImage2(int servent_id){
		if (serventImg[activeServentImg] == null) {
			return;
		}
		ServentImage serventImg_0;
		
		string path_img = string.Format("images/Servent/{0:000000}", servent_id, 0);
		Texture2D texture = Resources.Load( path_img ) as Texture2D;
		Sprite sp = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
		serventImg[activeServentImg].sprite = sp;
		
		serventImg_0 = serventImg[activeServentImg].GetComponent<ServentImage> ();
		serventImg_0.SetChangeMove(ServentImage.State.UNIT_INIT2, 0);
		// Records each slot's priority so ChangeServentImage can hand them out again.
		serventPrio[activeServentImg] = serventImg_0.GetPrio ();
		
		serventImg_0 = serventImg[1-activeServentImg].GetComponent<ServentImage> ();
		serventImg_0.SetChangeMove(ServentImage.State.UNIT_INIT2, 0);
		serventPrio[1-activeServentImg] = serventImg_0.GetPrio ();

		nowServentId = servent_id;
		state = State.NONE;
	}

	/// <summary>
	/// キャラ変更
	/// </summary>
	public void ChangeServentImage(int servent_id, int posMode){
		if (serventImg[1-activeServentImg] == null) {
			return;
		}
		ServentImage serventImg_0;
		
		string path_img = string.Format("images/Servent/{0:000000}", servent_id);
		Texture2D texture = Resources.Load( path_img ) as Texture2D;
		Sprite sp = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
		serventImg[1-activeServentImg].sprite = sp;
		
		serventImg_0 = serventImg[1-activeServentImg].GetComponent<ServentImage> ();
		if (posMode == 0) {
			serventImg_0.SetChangeMove(ServentImage.State.UNIT_IN, 0);
		} else {
			serventImg_0.SetChangeMove(ServentImage.State.UNIT_IN_CENTER, 0);
		}
		// Priorities go by fixed index: the incoming Image takes serventPrio[0] and the outgoing
		// one serventPrio[1], whichever slot is active.
		serventImg_0.SetPrio (serventPrio [0]);
		
		serventImg_0 = serventImg[activeServentImg].GetComponent<ServentImage> ();
		serventImg_0.SetChangeMove(ServentImage.State.UNIT_OUT, 0);
		serventImg_0.SetPrio (serventPrio [1]);
	}

}
