/*
 * Slides a header panel up and down and shows two counters, orbs and jewels, through FontManager
 * digit objects. Initialize must run first: it records the start position, creates the mover and
 * both digit displays, and resets the counter state. HeaderPanelOut and HeaderPanelIn only set a
 * state; Update then starts a linear move and steps it once per frame until the mover reports the
 * end. SetOrbText and SetJewelText are meant to be called repeatedly, each call moving the shown
 * value one step toward its target.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeaderPanel : MonoBehaviour {
	//	プレハブのパス
	const string PREFAB_PATH = "Prefab/FontText";

	enum State{
		NONE,
		PANEL_IN,
		PANEL_IN_WAIT,
		PANEL,
		PANEL_OUT,
		PANEL_OUT_WAIT,
		PANEL_OUT_WAIT2,
	}

	/// <summary>
	/// Duration handed to every SetMoveValue call in Update.
	/// </summary>
	public const int MENU_MOVE_TIME2 = 10;

	//	元の座標
	private Vector2[]	BackupPos = new Vector2[1];
	//	パネルの表示の座標
	private Vector2		PanelPos = new Vector2(0,120);
	//	オブジェクト移動用
	private SE.Utility.MovePosition[] moveObject = new SE.Utility.MovePosition[1];

	/// <summary>
	/// All counter fields are static, so every HeaderPanel instance shares one target, one shown
	/// value and one step per counter.
	/// </summary>
	static long add_orb_num;
	static int	add_jewel_num;

	//	現在のオーブの値
	static long	current_orb_num = -1;
	//	現在のジュエルの値
	static int	current_jewel_num = -1;
	//	前回のオーブの値
	static long	bef_orb_num = -1;
	//	前回のジュエルの値
	static int	bef_jewel_num = -1;

	public Text	orb_text;
	public Text	jewel_text;

	public GameObject orb_text_obj;
	public GameObject jewel_text_obj;
	public GameObject jewel_panel;

	//	ロードしたリソース
	GameObject   prefab_resource;
	GameObject   orbObject;
	GameObject   jewelObject;
	//	フォントマネージャー
	FontManager	FM;
	FontManager	FM2;
	State	state = State.NONE;

	// Use this for initialization
	void Start () {
	}

	public void Initialize()
	{
		BackupPos[0].x = ((RectTransform)transform).anchoredPosition.x;
		BackupPos[0].y = ((RectTransform)transform).anchoredPosition.y;

		moveObject[0] = new SE.Utility.MovePosition();

		if( prefab_resource == null ) {
			prefab_resource = (GameObject)Resources.Load (PREFAB_PATH);
		}

		// Both displays are copies of one prefab, one under each text holder; SetParent with false
		// keeps the prefab's local layout instead of its world position.
		orbObject = Instantiate(prefab_resource) as GameObject;
		orbObject.transform.SetParent( orb_text_obj.transform , false );
		FM = ((FontManager)orbObject.GetComponent ("FontManager"));
		FM.Initialize(16, 24);

		jewelObject = Instantiate(prefab_resource) as GameObject;
		jewelObject.transform.SetParent( jewel_text_obj.transform , false );
		FM2 = ((FontManager)jewelObject.GetComponent ("FontManager"));
		FM2.Initialize(16, 24);

		// -1 means nothing is shown yet, and a later unforced call counts up from it: target 100
		// gives a step of 101/10 = 10, showing 9, 19, ... 99, then 100.
		bef_orb_num = -1;
		bef_jewel_num = -1;
		current_orb_num = -1;
		current_jewel_num = -1;
	}

	// Update is called once per frame
	void Update () {
		RectTransform rt;
		var p1 = new Vector2();
		var p2 = new Vector2();
		switch (state) {
		case State.PANEL_OUT:
			rt = transform.GetComponent<RectTransform> ();
			p1.x = rt.anchoredPosition.x;
			p1.y = rt.anchoredPosition.y;
			p2.x = p1.x;
			p2.y = PanelPos.y;
			// Only y changes: the slide starts wherever the panel is now, keeps its x and heads to
			// PanelPos.y.
			moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, p1, p2, MENU_MOVE_TIME2);
			state = State.PANEL_OUT_WAIT;
			break;
		case State.PANEL_OUT_WAIT:
			if (moveObject[0].IsMoveEnd ()) {
				state = State.PANEL_OUT_WAIT2;
			} else {
				// Copies the mover's value for this frame into the panel's anchoredPosition.
				for (int i = 0; i < 1; i++) {
					p1 = moveObject[i].CalcMoveValue ();
					rt = transform.GetComponent<RectTransform> ();
					rt.anchoredPosition = new Vector2 (p1.x, p1.y);
				}
			}
			break;

		case State.PANEL_OUT_WAIT2:
			break;
	
		case State.PANEL_IN:
			rt = transform.GetComponent<RectTransform> ();
			p1.x = rt.anchoredPosition.x;
			p1.y = rt.anchoredPosition.y;
			p2.x = p1.x;
			p2.y = BackupPos[0].y;
			moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, p1, p2, MENU_MOVE_TIME2);
			state = State.PANEL_OUT_WAIT;
			break;
		case State.PANEL_IN_WAIT:
			if (moveObject[0].IsMoveEnd ()) {
				state = State.NONE;
			} else {
				for (int i = 0; i < 1; i++) {
					p1 = moveObject[i].CalcMoveValue ();
					rt = transform.GetComponent<RectTransform> ();
					rt.anchoredPosition = new Vector2 (p1.x, p1.y);
				}
			}
			break;
		}
	}

	public void HeaderPanelOut()
	{
		state = State.PANEL_OUT;
	}

	public void HeaderPanelIn()
	{
		state = State.PANEL_IN;
	}

	public bool IsHeaderPanelMove()
	{
		// True in every state except NONE and PANEL_OUT_WAIT2, including the single frame between
		// a request and Update starting the move.
		if( state == State.PANEL_OUT_WAIT2 || state == State.NONE ) {
			return false;
		}
		return true;
	}

	public void JewelButtonEnabled()
	{
		((Button)jewel_panel.GetComponent("Button")).enabled = true;
	}

	public void JewelButtonDisabled()
	{
		((Button)jewel_panel.GetComponent("Button")).enabled = false;
	}

	/// <summary>
	/// True tints both this panel's Image and jewel_panel's Image to 0.8 grey, and false restores
	/// full white. Alpha is kept because Color is a struct that is read, changed and written back.
	/// </summary>
	public void DisablePanel(bool flag)
	{
		Color col;
		if( flag ) {
			col = ((Image)GetComponent("Image")).color;
			col.b = 0.8f;
			col.g = 0.8f;
			col.r = 0.8f;
			((Image)GetComponent("Image")).color = col;

			col = ((Image)jewel_panel.GetComponent("Image")).color;
			col.b = 0.8f;
			col.g = 0.8f;
			col.r = 0.8f;
			((Image)jewel_panel.GetComponent("Image")).color = col;
		} else {
			col = ((Image)GetComponent("Image")).color;
			col.b = 1;
			col.g = 1;
			col.r = 1;
			((Image)GetComponent("Image")).color = col;

			col = ((Image)jewel_panel.GetComponent("Image")).color;
			col.b = 1;
			col.g = 1;
			col.r = 1;
			((Image)jewel_panel.GetComponent("Image")).color = col;
		}
	}

	public void SetOrbText( long num , bool is_force = false)
	{
		// The forced path jumps straight to num with no counting and makes it both the target and
		// the shown value.
		if( is_force ) {
			FM.SetFigureDouble(num);
			bef_orb_num = num;
			current_orb_num = num;
			return;
		}

		// Only a changed target recomputes the step, so repeated calls with the same num keep the
		// step chosen by the first of them.
		if( num != bef_orb_num ) {
			bef_orb_num = num;
			// Example: from 100 to 1100 the step is +100, so the count reaches the target in 10
			// calls. A gap under 10 uses a step of 1 toward the target.
			add_orb_num = (bef_orb_num - current_orb_num) / 10;
			if( add_orb_num == 0 ) add_orb_num = (bef_orb_num > current_orb_num) ? 1 : -1;
		}

		if( current_orb_num != bef_orb_num ) {
			current_orb_num += add_orb_num;
			// The clamp follows the step's sign. An overshoot is cut back to the target, as when
			// 99 plus a step of 10 heading for 100 lands on exactly 100.
			if( add_orb_num < 0 ) {
				if (current_orb_num <= bef_orb_num) {
					current_orb_num = bef_orb_num;
				}
			} else {
				if (current_orb_num >= bef_orb_num) {
					current_orb_num = bef_orb_num;
				}
			}
			FM.SetFigureLong(current_orb_num);
		}
	}

	public void SetJewelText( int num , bool is_force = false)
	{
		if( is_force ) {
			FM2.SetFigureDouble(num);
			bef_jewel_num = num;
			current_jewel_num = num;
			return;
		}

		if( num != bef_jewel_num ) {
			bef_jewel_num = num;
			// Counts the same way as the orbs: from 0 to 25 the step is 25/10 = 2, showing 2, 4,
			// ... 24, then 26 clamped to 25.
			add_jewel_num = (bef_jewel_num - current_jewel_num) / 10;
			if( add_jewel_num == 0 ) add_jewel_num = (bef_jewel_num > current_jewel_num) ? 1 : -1;
		}
		if( current_jewel_num != bef_jewel_num ) {
			current_jewel_num += add_jewel_num;
			if( add_jewel_num < 0 ) {
				if (current_jewel_num <= bef_jewel_num) {
					current_jewel_num = bef_jewel_num;
				}
			} else {
				if (current_jewel_num >= bef_jewel_num) {
					current_jewel_num = bef_jewel_num;
				}
			}
			FM2.SetFigureDouble(current_jewel_num);
		}
	}
}
