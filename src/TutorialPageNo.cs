/*
 * Shows one tutorial page number. MakeTutorialPageNo instantiates the prefab under a parent and
 * calls Initialize, which stores the number, shows baseObj[1] when active or baseObj[0] when not,
 * and builds a two-digit number display under fontObj through DispParam. changeActive later
 * switches the two base objects and redraws the number, but only when the flag actually changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialPageNo : MonoBehaviour {

	/// <summary>
	/// Passed to SetFontColor in both states, so the number colour does not change with activity.
	/// </summary>
	const int ACTIVE_COLOR = 0;
	const string PREFAB_FONT_PATH = "Prefab/FontText";
	/// <summary>
	/// Needs at least two entries: [0] is shown when inactive and [1] when active.
	/// </summary>
	public GameObject[] baseObj;
	public GameObject fontObj;
	int pageNo;
	bool activeFlag;

	GameObject prefab_font_resource;
	FontManager FMobject;

	/// <summary>
	/// コンテンツ作成
	/// </summary>
	public static TutorialPageNo MakeTutorialPageNo(Transform t_parent, int page_no, bool active_flag, Vector2 dispPos){
		GameObject resourceObj = Resources.Load ("Prefab/TutorialPageNo") as GameObject;
		GameObject tempObj = (GameObject)Instantiate(resourceObj);
		TutorialPageNo pageNoObj = tempObj.GetComponent<TutorialPageNo> ();
		
		// false keeps local layout values, so the anchoredPosition set in Initialize is relative
		// to the new parent.
		tempObj.transform.SetParent (t_parent, false);
		pageNoObj.Initialize (page_no, active_flag, dispPos);
		return pageNoObj;
	}
	
	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	void Initialize(int page_no, bool active_flag, Vector2 dispPos){
		pageNo = page_no;
		activeFlag = active_flag;
		this.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (dispPos.x, dispPos.y);

		// This FontManager is replaced by the one DispParam returns, so later number calls go to
		// the FontText instance's FontManager.
		gameObject.AddComponent<FontManager>();
		FMobject = this.GetComponent<FontManager> ();
	
		if (activeFlag) {
			baseObj [0].SetActive (false);
			baseObj [1].SetActive (true);
		
			DispParam(2, 30, 0);	// 複数桁
			FMobject.SetFigureLong (pageNo);
		} else {
			baseObj [0].SetActive (true);
			baseObj [1].SetActive (false);
		
			DispParam(2, 30, 0);	// 複数桁
			FMobject.SetFigureLong (pageNo);
		}
	}
	public void changeActive(bool active_flag){
		// Calls with the current flag do nothing.
		if (active_flag != activeFlag) {
			activeFlag = active_flag;
			if (activeFlag) {
				baseObj [0].SetActive (false);
				baseObj [1].SetActive (true);
				FMobject.SetFontColor (ACTIVE_COLOR);
				FMobject.SetFigureLong (pageNo);
			} else {
				baseObj [0].SetActive (true);
				baseObj [1].SetActive (false);
				FMobject.SetFontColor (ACTIVE_COLOR);
				FMobject.SetFigureLong (pageNo);
			}
		}
	}

	/// <summary>
	/// 	ページ番号の数字表示を作成
	/// </summary>
	FontManager DispParam(int length, int fontSize, int font_color = 0){
			RectTransform FontRT;
			FontManager.DispState State = FontManager.DispState.CENTER;
			GameObject prefab_font = null;
			FontManager FMTest;
			// Font base
			if (prefab_font_resource == null) {
			prefab_font_resource = Resources.Load (PREFAB_FONT_PATH) as GameObject;
			}
			prefab_font = (GameObject)Object.Instantiate (prefab_font_resource);

			FontRT = fontObj.GetComponent<RectTransform> ();
			Vector2 temp = FontRT.sizeDelta;
			// Shifts left by half the holder's width plus a quarter of the font size: width 100
			// and size 30 give -50 + 7.5 = -42.5.
			temp.x = -temp.x/2 + fontSize/4f;
			temp.y = 0;

			prefab_font.transform.SetParent(fontObj.transform, false);
			FMTest = prefab_font.GetComponent<FontManager> ();

			FMTest.Initialize (length, fontSize, temp, State);
			FMTest.SetFontColor (font_color);
		FMobject = FMTest;
			return FMTest; 
	}
	
}
