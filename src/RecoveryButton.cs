/*
 * Creates FontText number displays under children of partObj and shows a value in the first one.
 * Initialize builds the displays once, guarded by dispFlag, then writes num into display 0 and
 * hides display 1 on every call.
 */
using UnityEngine;

public class RecoveryButton : MonoBehaviour {
	private const string PREFAB_FONT_PATH = "Prefab/FontText";
	public GameObject[] partObj;
	private GameObject prefab_font_resource;
	private bool dispFlag;
	private FontManager[] FMobject = new FontManager[3];

	void Start () {
		dispFlag = false;
	}
	void Update () {
	
	}

	private FontManager DispParam(int num, int length, int fontSize, int font_color = 0)
	{
		if (prefab_font_resource == null) {
			prefab_font_resource = Resources.Load (PREFAB_FONT_PATH) as GameObject;
		}

		GameObject Trans = Instantiate(prefab_font_resource) as GameObject;
		// Display num is parented to partObj[num+1], so FMobject[num] pairs with partObj[num+1].
		RectTransform parent = partObj [num+1].GetComponent<RectTransform>();

		// サイズ設定
		Vector2 sizeDelta = parent.sizeDelta;
		// Example: parent width 200 and fontSize 18 give x = -100 + 4.5 = -95.5.
		sizeDelta.x = -sizeDelta.x / 2.0f + fontSize/4f;
		sizeDelta.y = 0;

		Trans.transform.SetParent(partObj [num+1].transform, false);
		FontManager obj = Trans.GetComponent<FontManager>();
		obj.Initialize(length, fontSize, sizeDelta, FontManager.DispState.LEFT);
		obj.SetFontColor(font_color);
		FMobject [num] = obj;

		return obj;
	}

	// 初期化
	public void Initialize(int num, int num2){

		if(!dispFlag){
			if (partObj [1] != null) {
				DispParam (0, 4, 18, 0);
			}
			DispParam (1, 4, 18, 0);
			dispFlag = true;
		}

		if (partObj [1] != null) {
			// Zero is written as the string "0" rather than through SetFigureLong.
			if (num == 0) {
				FMobject [0].SetFigureString ("0");
			}
			else{
				FMobject [0].SetFigureLong (num);
			}
		}
		FMobject [1].gameObject.SetActive (false);
		FMobject [1].enabled = false;
	}
}
