/*
 * Manages up to three character portraits on UI Images, tracked by slot: each slot pairs an Image
 * with a character id, and id 0 marks an empty slot. SetServentImage loads a sprite into the first
 * empty slot and starts its entry move. ChangeServentImage starts further moves on every slot
 * holding a given id; exit moves mark that id in eraseServentId. IsChangeMoveEnd polls the
 * ServentImage2 components and empties the marked slot once its move has finished. SetBlackNot and
 * SetBlackAll set slot alpha to 100 or 50 so one speaker stands out.
 */
using System;
using System.IO;

using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.UI;

public class ServentImg2Control : MonoBehaviour {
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
	const int		serventImageMax = 3;		// 画像最大個数

	/// <summary>
	/// Replaced by the caller's array in Initialize; index i here always pairs with serventId[i].
	/// </summary>
	Image[]			serventImg = new Image[serventImageMax];
	int[]			serventId = new int[serventImageMax];
	/// <summary>
	/// Id whose exit move is running, or -1 for none; only one pending exit is tracked, so a later
	/// exit replaces the mark.
	/// </summary>
	int				eraseServentId = -1;
	int				nextServentId;
	int				nowServentId;
	State			state = State.NONE;			// ステート

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>

	/// 初期化

	/// </summary>

	public void Initialize(Image[] ServentImg, Sprite[] Servent_sprite, bool eraseFlag, int[] Servent_prio){
		// Stores the caller's array reference, so it must hold at least serventImageMax Images,
		// each carrying a ServentImage2.
		serventImg = ServentImg;

		// A null first Image means no portraits for this scene; every public method except
		// IsChangeMoveEnd makes the same check and does nothing.
		if (serventImg[0] == null) {
			return;
		}
		
		// 一旦非表示
		for (int i = 0; i < serventImageMax; i++) {
			// Clearing every id lets SetServentImage reuse all three slots, while each portrait is
			// sent to its initial off-screen state.
			serventId[i] = 0;
			ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
			serventImg_0.SetChangeMove(ServentImage2.State.UNIT_INIT_OUT);
		}

	}

	/// <summary>

	/// 変更・出入り終了を返す
	/// </summary>
	public bool IsChangeMoveEnd(){
		// Returns false at the first occupied slot still moving, so earlier slots may already have
		// been emptied. With slot 0 finishing its exit and slot 1 still moving, slot 0 is freed
		// and false is returned.
		for (int i = 0; i < serventImageMax; i++) {
			if (serventId[i] != 0) {
				ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
				if (!serventImg_0.IsChangeMoveEnd ()) {
					return false;
				}
				// The slot is freed only after its exit move ends, so the portrait keeps its slot
				// while it leaves.
				if (serventId[i] == eraseServentId) {
					eraseServentId = -1;
					serventId[i] = 0;
				}
			}
		}
		return true;
	}

	/// <summary>

	/// エーラント表示セット

	/// </summary>

	public void SetServentImage(int servent_id, int pos){

		if (serventImg[0] == null) {
			return;
		}

		// Uses the first slot whose id is 0; with all three occupied the call does nothing.
		// Showing the same id twice fills a second slot, and later id lookups then act on both.
		for (int i = 0; i < serventImageMax; i++) {
			if (serventId[i] == 0) {
				serventId[i] = servent_id;
				// Re-adding an id whose exit is still pending cancels that erase.
				if (eraseServentId == servent_id) {
					eraseServentId = -1;
				}

				// Id 42 gives "images/EventServent/000042", loaded from a Resources folder.
				string path_img = string.Format("images/EventServent/{0:000000}", servent_id);
				Texture2D texture = Resources.Load( path_img ) as Texture2D;
				Sprite sp = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
				serventImg[i].sprite = sp;

				ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
			
				// Ids 9978 to 9996 inclusive get a fixed offset of (37, 194), full alpha and
				// direction turned off; all other ids get no offset and direction on.
				if (servent_id >= 9978 && servent_id <= 9996) {
					// TEMPO用.
					serventImg[i].SetNativeSize();				// サイズをセット
					serventImg_0.SetOffset(new Vector2(37f, 194f));	// オフセットセット
					serventImg_0.SetAlpha (100);
					serventImg_0.SetDirectionEnable (false);
				}else{
					serventImg[i].SetNativeSize();				// サイズをセット
					serventImg_0.SetOffset(new Vector2(0f, 0f));	// オフセットセット
					serventImg_0.SetDirectionEnable (true);
				}

				// Codes 0 to 8 are three groups of left, right and centre; above 8 only 9, 12, 15
				// and so on up to 30 are mapped. Any other code leaves the sprite set with no move
				// started.
				switch ( pos ) {
					case 0:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_INIT_LEFT);
						break;
					case 1:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_INIT_RIGHT);
						break;
					case 2:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_INIT_CENTER);
						break;
					case 3:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_LIN_LEFT);
						break;
					case 4:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_LIN_RIGHT);
						break;
					case 5:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_LIN_CENTER);
						break;
					case 6:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_RIN_LEFT);
						break;
					case 7:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_RIN_RIGHT);
						break;
					case 8:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_RIN_CENTER);
						break;
					case 9:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_LUIN_LEFT);
						break;
					case 12:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_RUIN_RIGHT);
						break;
					case 15:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_CUIN_CENTER);
						break;
					case 18:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_LBIN_LEFT);
						break;
					case 21:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_RBIN_RIGHT);
						break;
					case 24:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_CBIN_CENTER);
						break;
					case 27:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_LIN_ROUT);
						break;
					case 30:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_RIN_LOUT);
						break;
				}

				// Stops after filling one slot.
				break;
			}
		}
	}

	/// <summary>

	/// エーラント表示変更

	/// </summary>

	public void ChangeServentImage(int servent_id, int posMode){
		if (serventImg[0] == null) {
			return;
		}

		// Only exit modes 3, 4, 6 and 7 set the erase mark; any other mode for the same portrait
		// cancels its erase that is still pending.
		if (eraseServentId == servent_id) {
			eraseServentId = -1;
		}
		// Every slot with a matching id gets the same move.
		for (int i = 0; i < serventImageMax; i++) {
			if (serventId[i] == servent_id) {
				ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
				// Only ids from 9979 up to 999989 are reset to full alpha here.
				if (serventId[i] < 9979 || serventId[i] >= 999990) {
				}else{
					serventImg_0.SetAlpha (100);
				}
				// Modes 0 to 2 enter and 5 jumps; 3, 4, 6 and 7 leave and set the erase mark;
				// other modes start no move.
				switch ( posMode ) {
					case 0:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_LEFT_IN);
						break;
					case 1:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_RIGHT_IN);
						break;
					case 2:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_CENTER_IN);
						break;
					case 3:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_OUT_LEFT);
						eraseServentId = servent_id;
						break;
					case 4:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_OUT_RIGHT);
						eraseServentId = servent_id;
						break;
					case 5:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_JUMP);
						break;
					case 6:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_SWING_OUT);
						eraseServentId = servent_id;
						break;
					case 7:
						serventImg_0.SetChangeMove(ServentImage2.State.UNIT_OUT_UP);
						eraseServentId = servent_id;
						break;
				}
			}
		}
	}
		
	/// <summary>

	/// キャラ向き方向

	/// </summary>
	public int getServentDirection(int servent_id){
		// Reports the direction of the first slot holding the id.
		if (serventImg[0] == null) {
			return 2;	// 基本右向き
		}

		for (int i = 0; i < serventImageMax; i++) {
			if (serventId[i] == servent_id) {
				ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
				return serventImg_0.GetDirection();
			}
		}
		return 2;	// 基本右向き
	}

	/// <summary>

	/// キャラの表示セット 光る版

	/// </summary>

	public void SetBlackNot(int servent_id){
		if (serventImg[0] == null) {
			return;
		}

		// The chosen id goes to full alpha; other occupied slots dim to 50, except ids 9978 to
		// 999989 stay at 100, and 9996 stays at 100 only while id 34 is the speaker. With slots
		// {5, 9980, 12} and speaker 5 the alphas are 100, 100, 50. Empty slots are left alone.
		for (int i = 0; i < serventImageMax; i++) {
			if (serventId[i] == servent_id) {
				ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
				serventImg_0.SetAlpha (100);
			} else if (serventId[i] != 0) {
				ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
				if (serventId[i] == 9996) {
					if (servent_id == 34) {
						serventImg_0.SetAlpha (100);
					}else{
						serventImg_0.SetAlpha (50);
					}
				}else if (serventId[i] < 9978 || serventId[i] >= 999990) {
					serventImg_0.SetAlpha (50);
				}else{
					serventImg_0.SetAlpha (100);
				}
			}
		}
	}
	/// <summary>
	/// 
	/// 全ての人を暗くする
	/// </summary>
	public void SetBlackAll(){
		if (serventImg[0] == null) {
			return;
		}
		for (int i = 0; i < serventImageMax; i++) {
			ServentImage2 serventImg_0 = serventImg[i].GetComponent<ServentImage2> ();
			// Empty slots are included here: id 0 is below 9978, so they go to 50, as does 9996.
			if (serventId[i] < 9978 || serventId[i] >= 999990 || serventId[i] == 9996) {
				serventImg_0.SetAlpha (50);
			}else{
				serventImg_0.SetAlpha (100);
			}
		}
	}
}
