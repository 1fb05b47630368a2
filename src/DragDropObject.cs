using UnityEngine;
using DataBase;

/// <summary>
/// The copy of a unit icon being dragged, from the unit list (ServentScrollView, mode 0) or from a
/// formation card (FormationWin, mode 1). It follows the pointer while the button is held. Let go
/// over drop area k (the k-th formation card), it puts its player into slot k+1 of formation 0,
/// and the player who was there into the slot the dragged one came from (formId; 0 for a unit out
/// of the formation, who simply takes the place). Then the hidden original shows again and the copy
/// goes. Both kinds of drag drop alike, so mode is not kept.
/// </summary>
public class DragDropObject : MonoBehaviour {
	private int formId;
	private int playerId;
	private Vector3 startPointer;
	private Vector3 startPos;
	private int[] dropPosUse;
	private Vector2[] dropPositionLU;
	private Vector2[] dropPositionRD;
	private GameObject originalObj;

	public void Initialize(int mode, int formId, Vector3 oldScreenToWorldPointPosition, int[] DropPosUse, Vector2[] DropPositionLU, Vector2[] DropPositionRD, GameObject DragDropObj, int playerId) {
		this.formId = formId;
		this.playerId = playerId;
		startPointer = oldScreenToWorldPointPosition;
		startPos = transform.position;
		dropPosUse = DropPosUse;
		dropPositionLU = DropPositionLU;
		dropPositionRD = DropPositionRD;
		originalObj = DragDropObj;
	}

	void Update() {
		Vector3 pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		if (Input.GetMouseButton(0)) {
			transform.position = startPos + (pointer - startPointer);
			return;
		}

		// The areas are registered with either corner first, so each is taken between its two
		// corners whichever way round.
		for (int i = 0; i < dropPosUse.Length; i++) {
			if (dropPosUse[i] != 1) {
				continue;
			}
			Vector2 lu = dropPositionLU[i];
			Vector2 rd = dropPositionRD[i];
			if (pointer.x > System.Math.Min(lu.x, rd.x) && pointer.x < System.Math.Max(lu.x, rd.x)
			 && pointer.y > System.Math.Min(lu.y, rd.y) && pointer.y < System.Math.Max(lu.y, rd.y)) {
				Drop(i + 1);
				break;
			}
		}
		originalObj.SetActive(true);
		Destroy(gameObject);
	}

	private void Drop(int slot) {
		if (slot == formId) {
			return;
		}
		UsrFormation formation = UserParameter.Instance.GetFormation(0);
		int other = UserParameter.Instance.getPlayerIdFromFormation(formation, slot - 1);
		SetSlot(formation, slot, playerId);
		if (formId != 0) {
			SetSlot(formation, formId, other);
		}
		UserParameter.Instance.SetFormation(0, formation);
	}

	private void SetSlot(UsrFormation formation, int slot, int player_id) {
		switch (slot) {
		case 1: formation.player_id_1 = player_id; break;
		case 2: formation.player_id_2 = player_id; break;
		case 3: formation.player_id_3 = player_id; break;
		case 4: formation.player_id_4 = player_id; break;
		}
	}
}
