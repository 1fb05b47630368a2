/*
 * Shows a policy text window built from a Resources prefab, and runs its appearance and dismissal
 * as a state machine that advances once per Update. MakeWindow instantiates and parents the
 * prefab, then calls Initialize, which fills the text from Parameter and sets BUY_POLICY_IN.
 * Update configures a move on the root object and steps it until it ends, then shows the scroll
 * view and fits the content height. OnBackButtonClick starts the reverse move. Once that move
 * ends, the state stays at SCENE_END, where IsActiveAndEnabled returns false for the caller.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyPolicy : MonoBehaviour {
	public enum State{
		NONE = 0,				///<何もない
		BUY_POLICY_IN,			///<アレスのメッセージ開始
		BUY_POLICY_IN_WAIT,		///<アレスのメッセージ中
		BUY_POLICY_IN_WAIT2,	///<アレスのメッセージ表示後
		POLICY,					///<アレス画面
		BUY_POLICY_OUT,			///<アレスのメッセージ終了開始
		BUY_POLICY_OUT_WAIT,	///<アレスのメッセージ終了中
		SCENE_END,				///<次のシーン
	}

	public const int MOVE_TIME = 10;	///<移動時間

	/// <summary>
	/// Indices into buyPolicyObj. Index 2 has no constant here; it is the object whose height the
	/// content copies in Update and Initialize.
	/// </summary>
	public const int OBJ_MINE = 0;		///<オブジェクト
	public const int BACK_BUTTON = 1;	///<戻るボタン
	public const int SCROLL_VIEW = 3;	///<スクロールバー
	public const int BUY_POLICY_OBJ_MAX = 4;	///<BuyPolicyオブジェクト最大数

	/// <summary>
	/// Stays NONE (0) if Initialize is skipped. No Update case handles NONE, POLICY or SCENE_END,
	/// so those states wait for an outside call.
	/// </summary>
	private State state;																///<状態
	public GameObject[] buyPolicyObj;													///<ポリシーObj
	public GameObject content_obj;														///<テキストコンテンツ
	public Text[] buyPolicyText;														///<ポリシーText

	/// <summary>
	/// One move object serves both the in and the out animation. Each state configures it once, and
	/// the next state steps it until IsMoveEnd reports true.
	/// </summary>
	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();		///<移動クラス

	/// <summary>
	/// 親Transformを指定してBuyPolicy生成
	/// </summary>
	/// <param name="t_parent">親Transform</param>
	/// <returns>生成したBuyPolicy</returns>
	public static BuyPolicy MakeWindow(Transform t_parent){
		GameObject res = Resources.Load ("Prefab/BuyPolicy") as GameObject;
		GameObject obj = Instantiate(res);
		BuyPolicy buyPolicy = obj.GetComponent<BuyPolicy>();
		obj.transform.SetParent (t_parent, false);
		buyPolicy.Initialize ();
		return buyPolicy;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		RectTransform rt;
		Vector2 vec2 = new Vector2();

		switch(state){
		case State.BUY_POLICY_IN:
			{
				//!< 出現する
				this.unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(SE.Utility.MovePosition.MoveState.MoveLinier, buyPolicyObj[OBJ_MINE], new Vector2(0f, 0f), new Vector2(1f, 1f), MOVE_TIME);
				this.state = State.BUY_POLICY_IN_WAIT;
				// The scroll view stays hidden while the window grows, and it is reactivated only
				// when the move has ended.
				buyPolicyObj[SCROLL_VIEW].SetActive(false);
			}
			break;
		case State.BUY_POLICY_IN_WAIT:
			{
				//!< 演出を待つ
				if(this.unitMoveObject.IsMoveEnd()){
					this.state = State.BUY_POLICY_IN_WAIT2;
					buyPolicyObj[SCROLL_VIEW].SetActive(true);

					//!< 表示位置修正
					rt = buyPolicyObj[2].GetComponent<RectTransform>();
					vec2 = content_obj.GetComponent<RectTransform>().sizeDelta;
					vec2.y = rt.sizeDelta.y;
					content_obj.GetComponent<RectTransform>().sizeDelta = vec2;
					vec2 = content_obj.GetComponent<RectTransform>().anchoredPosition;
					vec2.y = 0;
					content_obj.GetComponent<RectTransform>().anchoredPosition = vec2;
				}else{
					// The end check comes before the step, so no step runs on the frame the move
					// is reported finished.
					this.unitMoveObject.CalcMoveValueGameObjectScale();
				}
			}
			break;
		case State.BUY_POLICY_IN_WAIT2:
			{
				//!< 表示
				rt = buyPolicyObj[2].GetComponent<RectTransform>();
				vec2 = content_obj.GetComponent<RectTransform>().sizeDelta;
				vec2.y = rt.sizeDelta.y;
				content_obj.GetComponent<RectTransform>().sizeDelta = vec2;
				vec2 = content_obj.GetComponent<RectTransform>().anchoredPosition;
				vec2.y = 0;
				content_obj.GetComponent<RectTransform>().anchoredPosition = vec2;

				this.state = State.POLICY;
			}
			break;
		case State.BUY_POLICY_OUT:
			{
				//!< 消える
				this.unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, buyPolicyObj[OBJ_MINE], new Vector2(1f, 1f), new Vector2(0f, 0f), MOVE_TIME);
				this.state = State.BUY_POLICY_OUT_WAIT;
			}
			break;
		case State.BUY_POLICY_OUT_WAIT:
			{
				//!< 演出終了待ち
				if(this.unitMoveObject.IsMoveEnd()){
					this.state = State.SCENE_END;
				}else{
					this.unitMoveObject.CalcMoveValueGameObjectScale();
				}
			}
			break;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize(){
		this.state = State.BUY_POLICY_IN;
		
		//!< ポリシーに出力するメッセージの取得
		DataBase.MstPolicy tmp = Parameter.Instance.GetPolicy(2);
		this.buyPolicyText[0].text = tmp.message_content;

		//!< 表示位置修正
		RectTransform rt = this.buyPolicyText[0].GetComponent<RectTransform>();

		rt = buyPolicyObj[2].GetComponent<RectTransform>();
		Vector2 vec2 = content_obj.GetComponent<RectTransform> ().sizeDelta;
		vec2.y = rt.sizeDelta.y;
		content_obj.GetComponent<RectTransform>().sizeDelta = vec2;
		vec2 = content_obj.GetComponent<RectTransform>().anchoredPosition;
		vec2.y = 0;
		content_obj.GetComponent<RectTransform>().anchoredPosition = vec2;
	}

	/// <summary>
	/// 呼び出し元
	/// </summary>
	/// <returns>処理終了ならfalse</returns>
	public bool IsActiveAndEnabled(){
		if(this.state == State.SCENE_END){
			return false;
		}else{
			return true;
		}
	}

	/// <summary>
	/// 戻るボタンが押されたとき
	/// </summary>
	public void OnBackButtonClick(){
		SoundManager.Instance.playSE(5);
		// Overwrites any current state. A press during either move restarts the out move from
		// scale (1,1) on the next Update.
		this.state = State.BUY_POLICY_OUT;
	}
}
