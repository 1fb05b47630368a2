/*
 * Drives one servant list entry: a click callback, two status marks, a form icon and gauge masks
 * over the icon. setStatus picks which status mark shows, and setBattleFormNum adds a form prefab
 * chosen by idx. updateBattleStatus sizes a mask from a percent. It also records in moveFlag, read
 * through isMove, whether a mode 0 call left the mask at a height other than 128.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServentContent : MonoBehaviour {
//	状態を持たせる
	public int idx;
	public int id;
	public int playerId;
	public int formId;
	public GameObject iconObj;
	public GameObject[] statusObj;
	public GameObject[] battleMaskObj;
	public GameObject formObj;
	GameObject   prefab_form_resource;
	private bool moveFlag = false;

	/// <summary>
	/// setStatus's values: which status mark shows.
	/// </summary>
	public enum State {
		NORMAL	= 0,	// none
		TIRED	= 1,	// statusObj[0]
		MATCH	= 2,	// statusObj[1]
	}

	public delegate void ContentClick(ServentContent sc);
	/// <summary>
	/// Stays null until SetContentClickListener sets it; ClickButton passes this entry to it and
	/// does nothing when none is set.
	/// </summary>
	public ContentClick cc_method=null;

	public void SetContentClickListener(ContentClick cc){
		cc_method = cc;
	}

	public void ClickButton(){
		if (cc_method != null) {
			cc_method (this);
		}
	}

	public void SetMyObject( GameObject myObject )
	{
		iconObj = myObject;
	}

	public void setStatus(int status){
		// Values other than 0, 1 and 2 leave both marks as they were.
		switch (status) {
		case (int)State.NORMAL:
			statusObj [0].SetActive (false);
			statusObj [1].SetActive (false);
			break;
		case (int)State.TIRED:
			statusObj [0].SetActive (true);
			statusObj [1].SetActive (false);
			break;
		case (int)State.MATCH:
			statusObj [0].SetActive (false);
			statusObj [1].SetActive (true);
			break;
		}
	}

	public void setBattleFormNum() {
		GameObject obj;
		int		i = idx + 1;

		// The prefab is loaded once and cached; idx 0, for example, loads "Prefab/UNIT_1". A later
		// change of idx keeps the first prefab, and each call adds another "form_num" child.
		if( prefab_form_resource == null ) {
			prefab_form_resource = (GameObject)Resources.Load ("Prefab/UNIT_" + i);
		}

		obj = Instantiate(prefab_form_resource) as GameObject;
		obj.transform.SetParent( formObj.transform , false );
		obj.name = "form_num";
	}

	// ゲージきるMask
	// mode:0縦方向
	// mode:1横方向
	public void updateBattleStatus(int mode, int percent) {
		// Reset on every call, so isMove reflects only the latest call, and only mode 0 can set it
		// true.
		moveFlag = false;
		if (mode == 0) {
			if (percent >= 100) {
				battleMaskObj [0].SetActive (false);
				battleMaskObj [1].SetActive (false);
				battleMaskObj [2].SetActive (false);
			} else {
				battleMaskObj [0].SetActive (true);
				battleMaskObj [1].SetActive (false);
				battleMaskObj [2].SetActive (false);
				// The uncovered share is scaled to 128 and made even by the mask. For percent 30
				// this gives 89, then 88, so the mask is 88 high at y = -64 + (64 - 44) = -44.
				int x = (128 * (100 - percent) / 100);

				x &= 254;

				battleMaskObj [0].GetComponent<RectTransform> ().sizeDelta = new Vector2 (128, x);
				battleMaskObj [0].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -64 + (64 - x / 2));
				// At percent 0, x is 128, so a fully covering mask does not set moveFlag.
				if (x != 128) {
					moveFlag = true;
				}

			}
		} else {
			// Mode 1 drives battleMaskObj[2]: it fully covers at 0 or below, is hidden at 100 or
			// above, and otherwise is sized as in mode 0.
			if (percent <= 0) {
				battleMaskObj [1].SetActive (false);
				battleMaskObj [2].SetActive (true);
				battleMaskObj [2].GetComponent<RectTransform> ().sizeDelta = new Vector2 (128, 128);
				battleMaskObj [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -64);
			} else if (percent >= 100) {
				battleMaskObj [1].SetActive (false);
				battleMaskObj [2].SetActive (false);
				battleMaskObj [2].GetComponent<RectTransform> ().sizeDelta = new Vector2 (128, 128);
			} else {
				battleMaskObj [1].SetActive (false);
				battleMaskObj [2].SetActive (true);
				int x = (128 * (100 - percent) / 100);

				x &= 254;

				battleMaskObj [2].GetComponent<RectTransform> ().sizeDelta = new Vector2 (128, x);
				battleMaskObj [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -64 + (64 - x / 2));
			}
		}
	}

	public bool isMove(){
		return moveFlag;
	}
}
