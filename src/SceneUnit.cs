using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DataBase;
using SE.NetClient;
using SE.Utility;

/// <summary>
/// The menus SceneMain opens over the island: mode 1 the unit menu, mode 2 the main menu. Opening
/// grows the window (UnitMenuObj[1], or MenuObj[0]) in and moves the side buttons (UnitMenuObj[2])
/// off to the right; closing shrinks the window away, brings the side buttons back to the place
/// setMenuPos gave (unless another menu opens straight after) and ends with IsActiveAndEnabled
/// false, when SceneMain destroys this object. The unit menu lists every player in ssv[0] and shows
/// formation 0 on the FormationWin cards among SubObj, in slot order; dragging a listed unit onto a
/// card puts it in that slot, dragging one card onto another swaps them (DragDropObject), and a
/// tapped unit opens the ServentDetail among SubObj.
/// </summary>
public class SceneUnit : MonoBehaviour {
	private enum State {
		NONE,
		MENU_IN,
		MENU_IN_WAIT,
		MENU,
		DETAIL_WAIT,
		MENU_OUT,
		MENU_OUT_WAIT,
		SCENE_END,
	}
	private State state = State.NONE;

	private const int MOVE_TIME = 10;
	private const float SIDE_OUT_X = 720f;	// サイドボタンの退避先

	private int mode;
	private bool closeNext;				// 別のメニューがすぐ開くので、サイドボタンを戻さない
	private GameObject windowObj;
	private GameObject sideObj;
	private Vector2 menuPos;
	private GameObject[] buttonObj;
	private GameObject[] fadeObj;
	private GameObject[] scrollButton;
	private ServentScrollView unitList;
	private List<FormationWin> cards = new List<FormationWin>();
	private ServentDetail detail;
	private ServentImgControl sic;
	private GameObject[] cranes;
	private int[] formPlayerId = new int[4];
	private MovePosition windowMove = new MovePosition();
	private MovePosition sideMove = new MovePosition();
	private DB_Result err_result = null;

	/// <summary>
	/// Takes what the menu works with and opens it from the next frame. formId is the player shown
	/// in sic's portrait (formation slot 1); MenuFade and sic are only given for mode 1.
	/// </summary>
	public void Init(int mode, GameObject[] UnitMenuObj, GameObject[] unitMenuButtonObj, GameObject[] SubObj, ServentScrollView[] ssv, Text[] TextObject, int formId, ServentImgControl sic, HeaderPanel hp_mod, UnitMenuPanel ump_mod, GameObject rootObj, ScrollRect msvRect, GameObject[] MenuFade, GameObject[] HeadderObj, GameObject[] MenuObj, GameObject[] PopupObj, GameObject[] scrollButtonObj) {
		this.mode = mode;
		windowObj = (mode == 1) ? UnitMenuObj[1] : MenuObj[0];
		sideObj = UnitMenuObj[2];
		menuPos = sideObj.GetComponent<RectTransform>().anchoredPosition;
		buttonObj = unitMenuButtonObj;
		fadeObj = MenuFade;
		scrollButton = scrollButtonObj;
		this.sic = sic;
		formPlayerId[0] = formId;

		if (mode == 1) {
			unitList = ssv[0];
			foreach (GameObject sub in SubObj) {
				FormationWin fw = sub.GetComponent<FormationWin>();
				if (fw != null) {
					cards.Add(fw);
				}
				if (sub.GetComponent<ServentDetail>() != null) {
					detail = sub.GetComponent<ServentDetail>();
				}
			}
		}

		// The cards' recovery item goes to the server without an error callback of its own.
		ServerControl.Instance.SetErrorCallBack((DB_Result res) => {
			if (res == null) {
				res = new DB_Result();
				res.rc = -1;
			}
			Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
			err_result = res;
		});
		state = State.MENU_IN;
	}

	/// <summary>
	/// Closes the menu. With closeNext true another menu opens straight after, so the side buttons
	/// stay out of the way.
	/// </summary>
	public void menuClose(bool closeNext) {
		if (state == State.NONE || state >= State.MENU_OUT) {
			return;
		}
		this.closeNext = closeNext;
		state = State.MENU_OUT;
	}

	/// <summary>
	/// True once the menu has finished opening, until it starts to close.
	/// </summary>
	public bool IsMenuOpen() {
		return state == State.MENU || state == State.DETAIL_WAIT;
	}

	/// <summary>
	/// Where the side buttons go back to on closing.
	/// </summary>
	public void setMenuPos(Vector2 pos) {
		menuPos = pos;
	}

	/// <summary>
	/// The main menu's two gacha cranes take taps while it is open.
	/// </summary>
	public void gachaEnable(GameObject crane_normal, GameObject crane_rare) {
		cranes = new GameObject[] { crane_normal, crane_rare };
		foreach (GameObject crane in cranes) {
			crane.GetComponent<CraneObject>().Enabled();
		}
	}

	/// <summary>
	/// False once the menu has closed.
	/// </summary>
	public bool IsActiveAndEnabled() {
		return state != State.SCENE_END;
	}

	/// <summary>
	/// True while a card's recovery item is at the server.
	/// </summary>
	public bool IsConnect() {
		foreach (FormationWin fw in cards) {
			if (fw.GetStatus() == FormationWin.State.USE_ITEM_WAIT) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The failed server reply while the menu was open, or null.
	/// </summary>
	public DB_Result GetErrResult() {
		return err_result;
	}

	void Update() {
		switch (state) {
		case State.MENU_IN:
			windowObj.SetActive(true);
			if (mode == 1) {
				OpenUnitMenu();
			}
			foreach (GameObject obj in scrollButton) {
				obj.SetActive(false);
			}
			SetButtonEnable(false);
			windowMove.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, windowObj, Vector2.zero, Vector2.one, MOVE_TIME);
			sideMove.SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveX, sideObj, new Vector2(SIDE_OUT_X, 0f), MOVE_TIME);
			state = State.MENU_IN_WAIT;
			break;

		case State.MENU_IN_WAIT:
			if (windowMove.IsMoveEnd()) {
				if (mode == 1) {
					SetDropAreas();
				}
				SetButtonEnable(true);
				state = State.MENU;
			}
			else {
				windowMove.CalcMoveValueGameObjectScale();
				sideMove.CalcMoveValueGameObject();
			}
			break;

		case State.MENU:
			// A drop changes formation 0; the cards and the list follow it.
			if (mode == 1) {
				UsrFormation formation = UserParameter.Instance.GetFormation(0);
				for (int i = 0; i < 4; i++) {
					if (UserParameter.Instance.getPlayerIdFromFormation(formation, i) != formPlayerId[i]) {
						ShowFormation();
						break;
					}
				}
			}
			break;

		case State.DETAIL_WAIT:
			if (!detail.IsDisp()) {
				detail.gameObject.SetActive(false);
				state = State.MENU;
			}
			break;

		case State.MENU_OUT:
			SetButtonEnable(false);
			if (detail != null) {
				detail.gameObject.SetActive(false);
			}
			if (sic != null) {
				sic.SetMoveServent(ServentImgControl.State.UNIT_OUT);
			}
			windowMove.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, windowObj, Vector2.one, Vector2.zero, MOVE_TIME);
			if (!closeNext) {
				sideMove.SetMoveValueForGameObjectNowPosition(MovePosition.MoveState.MoveLinier, MovePosition.MoveDirection.MoveX, sideObj, menuPos, MOVE_TIME);
			}
			state = State.MENU_OUT_WAIT;
			break;

		case State.MENU_OUT_WAIT:
			if (windowMove.IsMoveEnd()) {
				CloseMenu();
				state = State.SCENE_END;
			}
			else {
				windowMove.CalcMoveValueGameObjectScale();
				if (!closeNext) {
					sideMove.CalcMoveValueGameObject();
				}
			}
			break;
		}
	}

	// 編成メニューを作る
	private void OpenUnitMenu() {
		if (fadeObj != null) {
			foreach (GameObject obj in fadeObj) {
				obj.SetActive(true);
			}
		}
		if (sic != null) {
			sic.SetMoveServent(ServentImgControl.State.UNIT_LEFT_MOVE);
		}

		UsrFormation formation = UserParameter.Instance.GetFormation(0);
		unitList.Initialize(OnContentClick);
		unitList.SetFormationIconEnable(true);
		unitList.SetDragDropEnable(true);
		UsrPlayer[] players = UserParameter.Instance.GetPlayerAll();
		for (int i = 0; i < players.Length; i++) {
			unitList.SetMakeServentIcon(i, players[i].character_id, players[i].player_id, FormationSlot(formation, players[i].player_id));
		}

		foreach (FormationWin fw in cards) {
			fw.gameObject.SetActive(true);
			fw.SetDragEnable(true);
		}
		ShowFormation();
	}

	// Card i is drop area i, for the list and for every card; taken once the window has grown to
	// full size (it opens from scale 0, so the cards' corners are only then where they show).
	private void SetDropAreas() {
		for (int i = 0; i < cards.Count; i++) {
			unitList.SetDropPosition(i, cards[i].GetLUPos(), cards[i].GetRDPos());
			foreach (FormationWin fw in cards) {
				fw.SetDropPosition(i, cards[i].GetLUPos(), cards[i].GetRDPos());
			}
		}
	}

	// 編成の表示
	private void ShowFormation() {
		UsrFormation formation = UserParameter.Instance.GetFormation(0);
		int leader = formPlayerId[0];
		for (int i = 0; i < 4; i++) {
			formPlayerId[i] = UserParameter.Instance.getPlayerIdFromFormation(formation, i);
		}
		for (int i = 0; i < cards.Count; i++) {
			cards[i].Release();
			cards[i].Initialize(UserParameter.Instance.GetPlayerFromPlayerID(formPlayerId[i]), i + 1, OnRecovery);
		}
		unitList.rewriteFace(formation);
		if (sic != null && formPlayerId[0] != leader) {
			sic.SetNextServent(UserParameter.Instance.GetPlayerFromPlayerID(formPlayerId[0]).character_id, 0);
		}
	}

	// Slot number (1-4) of the player in the formation, 0 when out of it.
	private int FormationSlot(UsrFormation formation, int player_id) {
		for (int i = 0; i < 4; i++) {
			if (UserParameter.Instance.getPlayerIdFromFormation(formation, i) == player_id) {
				return i + 1;
			}
		}
		return 0;
	}

	// ユニットのタップ：詳細を開く
	private void OnContentClick(ServentContent sc) {
		if (state != State.MENU || detail == null) {
			return;
		}
		detail.gameObject.SetActive(true);
		detail.DispOn(sc.id);
		state = State.DETAIL_WAIT;
	}

	// A card's recovery item has filled a player: its worker on the island and its icon follow.
	private void OnRecovery(int player_id) {
		for (int i = 0; i < 4; i++) {
			if (formPlayerId[i] == player_id) {
				TemotteManager.TemotteAllRecovery(i);
			}
		}
		unitList.rewriteFace2(player_id);
	}

	private void SetButtonEnable(bool enable) {
		foreach (GameObject obj in buttonObj) {
			obj.GetComponent<Button>().interactable = enable;
		}
	}

	// 閉じ終わり：出したものを片付ける
	private void CloseMenu() {
		windowObj.SetActive(false);
		if (mode == 1) {
			if (fadeObj != null) {
				foreach (GameObject obj in fadeObj) {
					obj.SetActive(false);
				}
			}
			unitList.Release();
			foreach (FormationWin fw in cards) {
				fw.Release();
				fw.gameObject.SetActive(false);
			}
		}
		if (cranes != null) {
			foreach (GameObject crane in cranes) {
				crane.GetComponent<CraneObject>().Disabled();
			}
		}
		foreach (GameObject obj in scrollButton) {
			obj.SetActive(true);
		}
		SetButtonEnable(true);
	}
}
