/*
 * Shows a popup announcing that a character was obtained, then closes itself. MakeGetWindow loads
 * the prefab, parents it, and calls Init, which resets the tweens and fills in the picture, names,
 * message, rarity and attribute. Open then arms a state machine that Update advances once per
 * frame. The window opens with fade, scale and slide tweens, waits in SHOW for a click or
 * ButtonOK, plays the reverse tweens, and finally destroys its GameObject and returns to NONE.
 * Callers can poll IsShow and IsClose, while star effects fire on per-star frame countdowns during
 * OPEN_END and SHOW.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetWindow : MonoBehaviour
{
	#region define
	// ステート
	public enum State
	{
		NONE,
		OPEN_START,
		OPEN,
		OPEN2,
		OPEN_END,

		SHOW,

		CLOSE_START,
		CLOSE,
		CLOSE_END
	}

	private const int MOVE_TIME = 15;			// 動作時間
	private const int MOVE_TIME_RING1 = 20;		// 動作時間
	private const int MOVE_TIME_RING_WAIT = 15;	// 動作時間
	private const int MOVE_TIME_RING2 = 5;		// 動作時間
	private const int MOVE_TIME_NAME = 15;		// 動作時間
	private const int MOVE_TIME_GET_WAIT = 5;	// 動作時間
	private const int MOVE_TIME_GET = 10;		// 動作時間

	/// <summary>
	/// These are indices into subObj, so the prefab must fill that array in this order. STAR01 to
	/// STAR04 must stay consecutive, because Update reaches them as SUB_OBJ_STAR01 + i for i from 0
	/// to 3.
	/// </summary>
	private const int SUB_OBJ_MINE = 0;
	private const int SUB_OBJ_BACK = 1;
	private const int SUB_OBJ_SERVENT = 2;
	private const int SUB_OBJ_NAMEPLATE = 3;
	private const int SUB_OBJ_GET = 4;
	private const int SUB_OBJ_RING = 5;
	private const int SUB_OBJ_STAR01 = 6;
	private const int SUB_OBJ_STAR02 = 7;
	private const int SUB_OBJ_STAR03 = 8;
	private const int SUB_OBJ_STAR04 = 9;
	private const int SUB_OBJ_RARE = 10;

	private const int STAR_WAIT = 60;
	#endregion

	#region var
	public Image         img;           // イメージ
	public Text          name_text;     // 名前テキスト
	public Button        button;		// ボタン
	private int          servent_id;    // サーバントID

	private State state;	// 状態
	/// <summary>
	/// Slots 0 to 4 of the first array drive the opening and slots 0 to 3 of the second drive the
	/// closing. Init fills both arrays with new instances, so Init must run before Update reaches
	/// OPEN_START or CLOSE_START.
	/// </summary>
	private SE.Utility.MovePosition[] unitMoveObject = new SE.Utility.MovePosition[8];
	private SE.Utility.MovePosition[] unitMoveObject2 = new SE.Utility.MovePosition[8];

	public NamePlate	namePlateObj;	// NamePlate
	public Text			msgText;
	public GameObject	newObj;			// NEW
	private bool		newFlag;		// フラグ

	public GameObject[] subObj;
	/// <summary>
	/// This holds one frame countdown per star; OPEN_START seeds it and Update decrements it.
	/// </summary>
	private int[]	starWait = new int[4];
	/// <summary>
	/// These flags stay true while slot 4 or slot 2 is still in its first, timer-only phase, and
	/// are cleared once the second phase has been started.
	/// </summary>
	private bool	is_get_wait;
	private bool	is_ring_wait;
	#endregion

	#region method
	/// <summary>
	/// 入手ウィンドウを作る
	/// </summary>
	/// <param name="t_parent">表示するTransform</param>
	/// <param name="i_servent_id">サーバントID</param>
	/// <param name="NewFlag">NEW表示するか</param>
	/// <returns></returns>
	public static GetWindow MakeGetWindow(Transform t_parent, int i_servent_id, bool NewFlag = false)
	{
		GameObject prefab = Resources.Load("Prefab/GetWindow") as GameObject;
		// SetParent with worldPositionStays false keeps the prefab's local layout under the new
		// parent. Init must come before Open, because Init sets the state to NONE and would
		// overwrite OPEN_START.
		GameObject gameObject = Instantiate(prefab) as GameObject;
		GetWindow script = gameObject.GetComponent<GetWindow>();
		
		gameObject.transform.SetParent(t_parent, false);
		script.Init( i_servent_id, NewFlag);

		script.Open();
		gameObject.SetActive(true);

		return script;
	}

	// Use this for initialization
	// 初回Updateの前に呼ばれます
	void Start () {
	}
	
	// Update is called once per frame
	// 毎フレーム呼ばれます
	void Update () {
		// 星
		if (state == State.OPEN_END || state == State.SHOW)
		{
			// Each countdown drops by one per frame. When it goes negative, the star is shown and
			// started, and the countdown is reset to a large value so it does not fire again
			// during the window's life. For example, star 1 is seeded with 8 in OPEN_START and
			// fires on its 9th frame in OPEN_END or SHOW.
			for (int i = 0; i < 4; i++)
			{
				this.starWait[i]--;
				if (this.starWait[i] < 0)
				{
					this.starWait[i] = 90000000;

					subObj[SUB_OBJ_STAR01+i].SetActive(true);
					subObj[SUB_OBJ_STAR01+i].GetComponent<GachaStar>().setStart();
				}
			}
		}

		switch (state)
		{
		// なにもしていない
		case State.NONE:
			break;
		// ウィンドウを開く
		case State.OPEN_START:
			// その場にでてくる
			this.unitMoveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, new Vector2(0f, 0f), new Vector2(1f, 1f), GetWindow.MOVE_TIME);
			is_ring_wait = true;
			this.unitMoveObject[1].SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_RING], new Vector2(0f, 0f), new Vector2(3.2f, 3.2f), GetWindow.MOVE_TIME_RING1);
			this.unitMoveObject[2].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, new Vector2(0f, 0f), new Vector2(1f, 1f), GetWindow.MOVE_TIME);
			this.unitMoveObject[3].SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_NAMEPLATE], new Vector2(1f, 0f), new Vector2(1f, 1f), GetWindow.MOVE_TIME);
			is_get_wait = true;
			this.unitMoveObject[4].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, new Vector2(0f, 0f), new Vector2(1f, 1f), GetWindow.MOVE_TIME_GET_WAIT);

			// 星
			for (int i = 0; i < 4; i++)
			{
				this.starWait[i] = (i*5)+3;
			}

			state = State.OPEN;
			break;
		// ウィンドウを開いている
		case State.OPEN:
			{
				// Opening finishes once slots 0 to 3 all report their moves ended; slot 4 is not
				// part of this test.
				bool end = true;
				for (int i = 0; i < 4; i++)
					if (!this.unitMoveObject[i].IsMoveEnd()) end = false;
				if (end)
				{
					state = State.OPEN_END;
				}
				else
				{
					this.unitMoveObject[0].CalcMoveValue();
					subObj[SUB_OBJ_SERVENT].GetComponent<Image>().color = new Color( 1, 1, 1, unitMoveObject[0].pos.x );

					// newが終わった
					if( this.unitMoveObject[0].IsMoveEnd() && this.newFlag )
					{
						// The NEW badge appears only after the fade-in has ended, and only for a
						// new acquisition.
						newObj.SetActive(true);
					}

					this.unitMoveObject[1].CalcMoveValueGameObjectScale();
					this.unitMoveObject[3].CalcMoveValueGameObjectScale();

					// リングを消す
					if (this.unitMoveObject[2].IsMoveEnd() && is_ring_wait)
					{
						// When slot 2's 15-frame timer ends, the slot is reused for a 5-frame fade
						// from 1 to 0, and the flag makes that switch happen once. The ring's
						// alpha is written only after the flag clears, so the ring stays opaque
						// while it grows.
						this.unitMoveObject[2].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, new Vector2(1f, 1f), new Vector2(0f, 0f), GetWindow.MOVE_TIME_RING2);
						is_ring_wait = false;
					}
					if( !this.unitMoveObject[2].IsMoveNone() )
					{
						this.unitMoveObject[2].CalcMoveValue();

						if (!is_ring_wait)
						{
							subObj[SUB_OBJ_RING].GetComponent<Image>().color = new Color( 1, 1, 1, unitMoveObject[2].pos.x );
						}
					}

					// 動かす
					if (this.unitMoveObject[4].IsMoveEnd() && is_get_wait)
					{
						// Slot 4's 5-frame timer is then replaced by a 10-frame slide of the GET
						// object from its current x (800 after Init) to 0. The timer phase
						// advances with CalcMoveValue and the slide phase with
						// CalcMoveValueGameObject.
						this.unitMoveObject[4].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, subObj[SUB_OBJ_GET], new Vector2(0f,0f), GetWindow.MOVE_TIME_GET);
						is_get_wait = false;
					}
					if( !this.unitMoveObject[4].IsMoveNone() )
					{
						if( is_get_wait )
						{
							this.unitMoveObject[4].CalcMoveValue();
						}
						else
						{
							this.unitMoveObject[4].CalcMoveValueGameObject();
						}
					}
				}
			}
			break;
		// ウィンドウを開いた
		case State.OPEN_END:
			// The button is enabled only at this point, so taps during the opening are ignored.
			// The voice clip is chosen as an offset of 3 from the character's base clip id.
			button.enabled = true;
			state = State.SHOW;

			if( this.newFlag )
			{
				SoundManager.Instance.playVOICE(0, SoundManager.Instance.GetVoiceClipId(servent_id)+3, 0 );
			}

			break;
		// ウィンドウを表示中
		case State.SHOW:
			// Any left mouse press anywhere on screen closes the window, not only a press on the
			// button.
			if (Input.GetMouseButtonDown(0))
			{
				SoundManager.Instance.playSE(SoundDefine.SE_OK);
				this.state = State.CLOSE_START;
			}
			break;
		// ウィンドウを閉じる
		case State.CLOSE_START:
			// On close, the character fades out while growing to 1.4, the nameplate collapses
			// vertically, and GET slides to x -800. The NEW badge and the stars are hidden at
			// once.
			this.unitMoveObject2[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, new Vector2(1f, 1f), new Vector2(0f, 0f), GetWindow.MOVE_TIME);
			this.unitMoveObject2[1].SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_SERVENT], new Vector2(1f, 1f), new Vector2(1.4f, 1.4f), GetWindow.MOVE_TIME);
			this.unitMoveObject2[2].SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_NAMEPLATE], new Vector2(1f, 1f), new Vector2(1f, 0f), GetWindow.MOVE_TIME);
			this.unitMoveObject2[3].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, subObj[SUB_OBJ_GET], new Vector2(-800f,0f), GetWindow.MOVE_TIME);

			newObj.SetActive(false);
			for (int i = 0; i < 4; i++)
			{
				subObj[SUB_OBJ_STAR01+i].SetActive(false);
			}
			
			state = State.CLOSE;
			break;
		// ウィンドウを閉じている
		case State.CLOSE:
		{
			bool end = true;
			for (int i = 0; i < 4; i++)
			{
				if( !this.unitMoveObject2[i].IsMoveEnd() ) end = false;
			}
			if (end)
			{
				// The window finishes closing when all four closing slots report their moves
				// ended, the same test used during opening.
				state = State.CLOSE_END;
			}
			else
			{
				this.unitMoveObject2[0].CalcMoveValue();
				subObj[SUB_OBJ_SERVENT].GetComponent<Image>().color = new Color( 1, 1, 1, unitMoveObject2[0].pos.x );

				this.unitMoveObject2[1].CalcMoveValueGameObjectScale();
				this.unitMoveObject2[2].CalcMoveValueGameObjectScale();
				this.unitMoveObject2[3].CalcMoveValueGameObject();
			}
			break;
		}
		// ウィンドウを閉じた
		case State.CLOSE_END:
			// Voices are stopped only when a new acquisition started one. Destroy takes effect at
			// the end of the frame, so the state still becomes NONE and IsClose returns true for
			// anyone holding this reference.
			if (this.newFlag)
			{
				// ボイス停止
				SoundManager.Instance.StopAllVOICE();
			}
			Destroy(this.gameObject);
			state = State.NONE;
			break;
	}
	}

	/// <summary>
	/// Init resets the state to NONE and puts each animated part in its starting pose: the
	/// character transparent, the ring and nameplate at zero scale, GET offscreen at x 800, and
	/// three stars transparent.
	/// </summary>
	public void Init(int i_servent_id, bool NewFlag)
	{
		this.servent_id = i_servent_id;

		// セットアップ
		this.state = State.NONE;
		for (int i = 0; i < 8; i++)
		{
			this.unitMoveObject[i] = new SE.Utility.MovePosition();
			this.unitMoveObject2[i] = new SE.Utility.MovePosition();
		}
		subObj[SUB_OBJ_SERVENT].GetComponent<Image>().color = new Color( 1, 1, 1, 0f );
		subObj[SUB_OBJ_RING].GetComponent<RectTransform>().localScale = new Vector2(0f, 0f);
		subObj[SUB_OBJ_NAMEPLATE].GetComponent<RectTransform>().localScale    = new Vector2(0f, 0f);
		subObj[SUB_OBJ_GET].GetComponent<RectTransform>().anchoredPosition = new Vector2(800f,0f);

		subObj[SUB_OBJ_STAR01].GetComponent<Image>().color = new Color( 1, 1, 1, 0f );
		subObj[SUB_OBJ_STAR02].GetComponent<Image>().color = new Color( 1, 1, 1, 0f );
		subObj[SUB_OBJ_STAR03].GetComponent<Image>().color = new Color( 1, 1, 1, 0f );
		
		// 絵柄を切り替える
		ChangeImage(this.servent_id);

		// Textを切り替える
		this.name_text.text = Parameter.Instance.GetCharacter(this.servent_id).name;
		var data = Parameter.Instance.GetCharacter(this.servent_id);

		// The message is the character's name followed by a fixed Japanese suffix.
		this.msgText.text = data.name + "を手に入れました。";
		this.namePlateObj.SetName(data.nickname, data.name);

		// レアリティセット
		this.SetRare(data.rarity);

		// 属性セット
		this.namePlateObj.SetAttribute(data.type);

		this.newFlag = NewFlag;
		this.newObj.SetActive(false);
	}

	/// <summary>
	/// レアリティセット
	/// </summary>
	/// <param name="rare"></param>
	public void SetRare(string rare)
	{
		// The rarity string is looked up by position in Define.rareNameTbl, and a value not in the
		// table falls back to sprite 0. For example, a match at index 2 uses RareMarkSprite[2].
		var rareNo      = System.Array.IndexOf(Define.rareNameTbl, rare);
		if (rareNo < 0) rareNo = 0;

		Sprite mySprite = CommonObject.Instance.RareMarkSprite[rareNo];

		subObj[SUB_OBJ_RARE].GetComponent<Image>().sprite = mySprite;
	}

	public void ChangeImage(int i_servent_id)
	{
		if (img == null) return;

		// The id is zero-padded to six digits, so 42 loads images/Servent/000042. The sprite
		// covers the whole texture with a centred pivot; if no texture loads, reading
		// texture.width throws.
		string fileName = string.Format("images/Servent/{0:000000}", i_servent_id);
		Texture2D texture = Resources.Load(fileName) as Texture2D;
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		img.sprite = sprite;
	}

	public void Open()
	{
		// Open only arms the state; the tweens are set up on the next Update.
		this.state = State.OPEN_START;
	}

	public bool IsClose()
	{
		// This is also true after Init but before Open, since both leave the state at NONE.
		return this.state == State.NONE;
	}
	public bool IsShow()
	{
		return this.state == State.SHOW;
	}

	// ボタンタップ可能になる
	public void SetButtonActive()
	{
		// This sets interactable, a separate flag from the enabled property that OPEN_END sets.
		button.interactable = true;
	}

	public void ButtonOK()
	{
		// ButtonOK acts only during SHOW, and unlike the mouse path in Update it plays no sound.
		if (state == State.SHOW)
		{
			// ウィンドウを閉じる
			this.state = State.CLOSE_START;
		}
	}
	#endregion
}
