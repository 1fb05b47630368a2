/*
 * Runs the terms window as a per-frame state machine. Initialize starts a scale-up open animation.
 * The button handlers start a scale-down close and record in nextState where to go once it ends.
 * Update advances the animation through MovePosition and hands control to the terms or privacy
 * child windows. When a child stops reporting active, the state returns to POLICY_IN and this
 * window reopens. agreeFlag records whether agree or back closed it. SCENE_END makes
 * IsActiveAndEnabled return false.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;


/// <summary>
/// 規約ウィンドウクラス
/// </summary>
public class PolicyWin : MonoBehaviour {
	public enum State
	{
		NONE = 0,
		POLICY_IN,				// 規約画面OPEN中
		POLICY_IN_WAIT,			// 規約画面OPEN待ち
		POLICY,					// 規約画面開いている初期状態
		POLICY_OUT,				// 規約画面CLOSE中
		POLICY_OUT_WAIT,		// 規約画面CLOSE待ち
		POLICY2_IN,				// 利用規約画面OPEN
		POLICY2_IN_WAIT,		// 利用規約画面OPEN待ち
		PRIVACY2_IN,			// プライバシーポリシー画面OPEN
		PRIVACY2_IN_WAIT,		// プライバシーポリシー画面待ち
		SCENE_END,				// シーン終了
	}

	private State state;			// 状態
	/// <summary>
	/// Read only when the close animation ends; it decides whether to end or open a child window.
	/// </summary>
	private State nextState;		// 次の状態
	private MovePosition unitMoveObject = new MovePosition();			// 移動オブジェクト
	public GameObject[] policyObj;		// オブジェクト群
	public Text[] policyText;					// テキストデータ
	private PrivacyWin	privacyObject;		// プライバシーポリシー一時情報
	private	Policy2Win	policyObject;		// 利用規約一時情報
	private	bool	agreeFlag;				// false:拒否 true:同意
	
	public const int OBJ_MINE = 0;			// 自分自身
	public const int BACK_BUTTON = 1;		// 戻るボタン
	public const int POLYCY2_OBJ = 5;		// 利用規約
	public const int PRIVACY2_OBJ = 6;		// プライバシーポリシー
	public const int POLICY_OBJ_MAX = 4;	// 最大数
	
	public const int MOVE_TIME = 10;		// 移動時間
	
	// Use this for initialization
	void Start()
	{
	}
	
	/// <summary>
	/// 規約画面初期化
	/// </summary>
	public void Initialize()
	{
		// Only sets the state; the animation is set up on the next Update.
		state = State.POLICY_IN;
	}

	/// <summary>
	/// 規約画面を閉じる
	/// </summary>
	public void Closed()
	{
		state = State.POLICY_OUT;
		nextState = State.SCENE_END;
	}

	/// <summary>
	/// 規約の有効判定
	/// </summary>
	/// <returns>false:無効 true:有効</returns>
	public bool IsActiveAndEnabled()
	{
		if(State.SCENE_END == state)
		{	// シーン終了時
			return false;
		}

		return true;
	}

	/// <summary>
	/// メニュー動作が可能か判定
	/// </summary>
	/// <returns>false:不可 true:可能</returns>
	public bool IsEnable()
	{
		// False during any animation or while a child window is open.
		if(State.POLICY == state)
		{	// 停止状態
			return true;
		}
		return false;
	}

	/// <summary>
	/// 作業開始の許可を取得
	/// </summary>
	/// <returns></returns>
	public bool IsAgree()
	{
		return agreeFlag;
	}

	/// <summary>
	/// キャンセルボタン押下処理
	/// </summary>
	public void OnBackButtonClick()
	{
		SoundManager.Instance.playSE(5);
		state = State.POLICY_OUT;
		nextState = State.SCENE_END;
		agreeFlag = false;
	}

	/// <summary>
	/// 同意ボタン押下処理
	/// </summary>
	public void OnAgreeButtonClick()
	{
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		state = State.POLICY_OUT;
		nextState = State.SCENE_END;
		agreeFlag = true;
	}

	/// <summary>
	/// プライバシーポリシー押下
	/// </summary>
	public void OnPrivacyButtonClick()
	{
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		// This window closes first; the privacy window opens after the close animation.
		state = State.POLICY_OUT;
		nextState = State.PRIVACY2_IN;
	}

	/// <summary>
	/// 利用規約押下
	/// </summary>
	public void OnPolicyButtonClick()
	{
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		state = State.POLICY_OUT;
		nextState = State.POLICY2_IN;
	}

	// Update is called once per frame
	void Update()
	{
		RectTransform rectBox;
		Vector2	nowVec = new Vector2();
		Vector2	destVec = new Vector2();

		// NONE, POLICY and SCENE_END do nothing, so the window stays idle until a handler changes
		// state.
		switch(state) {
		case State.POLICY_IN:			// ボックスOPEN中
			// 表示初期化
			rectBox = policyObj[OBJ_MINE].GetComponent<RectTransform>();
			// The scale is reset to zero so the window grows from nothing, even if it was shown
			// before.
			rectBox.anchoredPosition = new Vector2(0.0f,0.0f);
			rectBox.localScale = new Vector2(0.0f,0.0f);

			// OPEN初期化
			nowVec = new Vector2(0.0f,0.0f);
			destVec = new Vector2(1.0f,1.0f);
			// Scales from (0,0) to (1,1) over MOVE_TIME.
			unitMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, nowVec, destVec, MOVE_TIME);
			state = State.POLICY_IN_WAIT;
			break;
			
		case State.POLICY_IN_WAIT:			// ボックスOPEN待ち
			if(true == unitMoveObject.IsMoveEnd())
			{
				state = State.POLICY;
				nextState = State.NONE;
			}
			else
			{
				nowVec = unitMoveObject.CalcMoveValue();
				rectBox = policyObj[OBJ_MINE].GetComponent<RectTransform>();			// 初期設定
				rectBox.localScale = new Vector2(nowVec.x,nowVec.y);
			}
			break;
			
		case State.POLICY_OUT:			// ボックスCLOSE中
			// 表示初期化
			rectBox = policyObj[OBJ_MINE].GetComponent<RectTransform>();
			rectBox.anchoredPosition = new Vector2(0.0f,0.0f);
			rectBox.localScale = new Vector2(1.0f,1.0f);

			// CLOSE初期化
			nowVec = new Vector2(1.0f,1.0f);
			destVec = new Vector2(0.0f,0.0f);
			unitMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, nowVec, destVec, MOVE_TIME);
			state = State.POLICY_OUT_WAIT;
			break;
			
		case State.POLICY_OUT_WAIT:
			if(true == unitMoveObject.IsMoveEnd())
			{
				// SCENE_END, PRIVACY2_IN or POLICY2_IN, depending on which handler started the
				// close.
				state = nextState;
			}
			else
			{
				nowVec = unitMoveObject.CalcMoveValue();
				rectBox = policyObj[OBJ_MINE].GetComponent<RectTransform>();			// 初期設定
				rectBox.localScale = new Vector2(nowVec.x,nowVec.y);
			}
			break;

		case State.PRIVACY2_IN:			// プライバシーOPEN中
			privacyObject = policyObj[PRIVACY2_OBJ].GetComponent<PrivacyWin>();
			privacyObject.Initialize();
			state = State.PRIVACY2_IN_WAIT;
			break;

		case State.PRIVACY2_IN_WAIT:			// プライバシーOPEN待ち
			// Polled every frame until the child window reports it has ended.
			if(false == privacyObject.IsActiveAndEnabled())
			{	// 終了時
				// Replays the open animation so this window returns after the child.
				state = State.POLICY_IN;
			}
			break;

		case State.POLICY2_IN:			// 利用規約OPEN中
			policyObject = policyObj[POLYCY2_OBJ].GetComponent<Policy2Win>();
			policyObject.Initialize();
			state = State.POLICY2_IN_WAIT;
			break;
			
		case State.POLICY2_IN_WAIT:			// 利用規約OPEN待ち
			if(false == policyObject.IsActiveAndEnabled())
			{	// 終了時
				state = State.POLICY_IN;
			}
			break;
		}
	}
}
