/*
 * Runs the boot splash as a frame-counted state machine: the panel starts opaque, waits a few
 * frames, fades to clear, holds the logo, fades back to black and then requests the title scene.
 * Timings count onUpdate calls, not seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneBoot : SceneBase {
	
	public enum State
	{
		START,
		START_WAIT,
		FADE_IN,
		FADE_IN_WAIT,
		LOGO_WAIT,
		FADE_OUT,
		FADE_OUT_WAIT,
		END,
		END2
	};

	public GameObject fadeObj;				// フェードパネル
	public GameObject[] otherObj;			// 未作成として非表示にされる
	private State state;					// シーンステート
	private float fadeTime;					// フェードに必要な時間
	private float fadeTimeMax = 30.0f;		// フェードに必要な時間
	private int logoTime;					// ロゴ表示に必要な時間
	private int logoTimeMax = 90;			// ロゴ表示に必要な時間
	private int bootWait;
	private int bootWaitMax = 5;
	private int charId;
	private bool AssetBundleLoad = false;
	private bool voiceLoadFlag = false;
	// Use this for initialization
	
	protected override void onStart () {
	}

	// 起動時一発のみ
	protected override void onCreate() {
		Module.GetInstance().SideMaskDisabled();
		bootWait = bootWaitMax;

		SE.NetClient.loadData.Instance.Initialize();
	}

	protected override void onUpdate () {
		switch( state ) {
			case State.START:
				fadeObj.GetComponent<Image>().color = new Color(0, 0, 0, 1);
				bootWait = bootWaitMax;
				ABMBufferManager.Initialize(100);
				charId = 0;
				state = State.START_WAIT;
				break;
			case State.START_WAIT:
				bootWait--;
				// bootWait starts at 5 and the test is below zero, so this wait lasts six updates.
				if(bootWait < 0) {
					fadeTime = fadeTimeMax;
					state = State.FADE_IN_WAIT;
				}
				break;
			case State.FADE_IN_WAIT:
				fadeTime--;
				// Alpha is fadeTime / 30; at fadeTime 15 the panel is half transparent.
				fadeObj.GetComponent<Image>().color = new Color(0, 0, 0, ((fadeTime / fadeTimeMax)) * 1);
				if( fadeTime <= 0) {
					state = State.LOGO_WAIT;
					logoTime = logoTimeMax;
				}
				break;
			case State.LOGO_WAIT:
				logoTime--;
				if(logoTime <= 0) {
					state = State.FADE_OUT_WAIT;
				}
				// A click skips the logo only after 30 of its 90 frames have passed, when logoTime
				// is below 60.
				if(logoTime < (logoTimeMax - 30) && Input.GetMouseButtonDown(0)) {
					state = State.FADE_OUT_WAIT;
				}
				break;
			case State.FADE_OUT_WAIT:
				// fadeTime is left at 0 by the fade-in, so alpha climbs back to 1 over 30 frames.
				fadeTime++;
				fadeObj.GetComponent<Image>().color = new Color(0, 0, 0, ((fadeTime / fadeTimeMax)) * 1);
				if( fadeTime >= fadeTimeMax) {
					Fade.FadeOutEnd();
					state = State.END;
				}
				break;
			case State.END:
				otherObj[0].SetActive(false);
				otherObj[1].SetActive(false);
				StartScene("title");
				// END2 has no case, so the title scene is requested once and later updates do
				// nothing.
				state = State.END2;
				break;
		}
	}
}
