/*
 * Base component for game scenes that switches between scenes loaded additively next to a resident
 * modules scene. StartScene loads the next scene, passes it an Intent through its root object
 * named script, and either hides and stacks the current scene or unloads it. Finish pops the
 * stack, re-enables the previous scene, delivers the result through onSceneResult and unloads the
 * current one. Subclasses hook in through onStart, onCreate, onUpdate and onSceneResult; Update
 * does nothing until the modules scene is ready and onCreate has run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using SE.NetClient;
using SE.Utility;

public class SceneBase : MonoBehaviour {
	/// <summary>
	/// ゲームのステータス
	/// </summary>
	public enum GameStatus{
		NONE = 0,
		POPUP_IN,
		POPUP_WAIT,
		POPUP,
		SCENE_END,
	}

	/// <summary>
	/// 常駐シーンの名前
	/// </summary>
	private const string RESIDENT_SCENE_NAME = "modules";

	/// <summary>
	/// シーンスタック
	/// </summary>
	private static Stack<string> sceneStack = new Stack<string>();

	/// <summary>
	/// シーン終了リザルトコード
	/// </summary>
	protected enum ResultCode {
		RESULT_CANCEL,
		RESULT_OK,
	};

	/// <summary>
	/// シーン終了時に渡す値
	/// </summary>
	protected class Intent {
		private Dictionary<string, object> assoc; // 値の格納先
		private string sceneName;

		public Intent() {
			assoc = new Dictionary<string, object>();
		}

		/// <summary>
		/// 値を設定
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="key">キー</param>
		/// <param name="value">値</param>
		public void Set<T>(string key, T value) {
			// Overwrites any value already stored under the same key.
			assoc[key] = value;
		}

		/// <summary>
		/// 値を取得
		/// </summary>
		/// <typeparam name="T">値の型</typeparam>
		/// <param name="key">キー</param>
		public T Get<T>(string key) {
			// Throws when the key is missing or the stored value is not a T.
			return (T)assoc[key];
		}

		public void SetSceneName(string name) {
			sceneName = name;
		}

		public string GetSceneName() {
			return sceneName;
		}
	};

	/// <summary>
	/// Static, so every scene shares one status.
	/// </summary>
	public static GameStatus gameStatus = GameStatus.NONE;

	private GameObject canvas;
	private View contentView = null;

	private string mySceneName = null;
	private Intent intent = null;
	private int resultCode;
	private Intent result = null;
	/// <summary>
	/// isCreated gates Update until LoadModule completes; isFinished blocks a second StartScene or
	/// Finish once a transition has begun.
	/// </summary>
	private bool isCreated = false;
	private bool isFinished = false;
	/// <summary>
	/// When set, StartScene keeps this scene hidden on the stack instead of unloading it, unless
	/// the target is already stacked.
	/// </summary>
	private bool allowSceneStack = false;

	/// <summary>
	/// おってけてけ回復
	/// </summary>
	private TemotteRecovery temoRecovery;

	#region<返す処理>
	/// <summary>
	/// Set while the Android quit popup is open; Update then skips all other input.
	/// </summary>
	bool is_back_button_show_popup = false;
	PopupWindow popup_win = null;
	#endregion

	/// <summary>
	/// onStart runs before the content view is assigned, so FindView cannot be used there; the
	/// first child of the root Canvas becomes the content view, and a Canvas must exist at the
	/// root.
	/// </summary>
	void Start() {
		onStart();

		canvas = Find("/Canvas");
		foreach (Transform child in canvas.transform) {
			contentView = new View(child.gameObject);
			break;
		}
	
		StartCoroutine(LoadModule());

		TemotteRecovery.recoveryFlag = false;
		// Recovery is enabled only for the main, home and map scenes.
		if(GetMySceneName() == "main" || GetMySceneName() == "home" || GetMySceneName() == "map"){
			TemotteRecovery.recoveryFlag = true;
		}

		TemotteRecovery.Init();

		if (Module.GetInstance() != null)
		{
			Module.GetInstance().HideNowLoading(Module.NowLoadingType.SE);
		}

		Resources.UnloadUnusedAssets();
	}
	
	void Update() {
		if (isCreated == false) {
			return;
		}

		// On Android, holding Escape opens a one-button quit popup; exec_status 0 closes it, and
		// any other value quits the application.
		if (is_back_button_show_popup == false) {
			if (Application.platform == RuntimePlatform.Android) {
				if (Input.GetKey(KeyCode.Escape) == true) {
					is_back_button_show_popup = true;
					popup_win = PopupWindow.MakePopupWindow(Module.GetInstance().canvas.transform.Find("PopupParent"));
					popup_win.Initialize("「毎日こつこつ俺タワー」を終了しますか？", PopupWindow.DISP_TYPE.ONE_BUTTON, 2, 0, (int exec_status) => {
							if (exec_status == 0) {
								is_back_button_show_popup = false;
							} else {
								Application.Quit();
							}
							Destroy(popup_win.gameObject);
							popup_win = null;
					}, "");
					return;
				}
			}
		}
		else {
			return;
		}

		// バックキーを一時的にシーンで対応
		if (Input.GetKeyUp(KeyCode.Escape)) {
			Finish();
		}
		else {
			onUpdate();
		}

		// 追加（おってけてけ回復用設定）
		if(GetMySceneName() == "main" || GetMySceneName() == "home" || GetMySceneName() == "map"){
			TemotteRecovery.Init();
			TemotteRecovery.Recovery();
		}
	}

	protected virtual void onStart() {
	}
	protected virtual void onCreate() {
	}
    protected virtual void onUpdate() {
	}
	protected virtual void onSceneResult(int resultCode, Intent data) {
	}
	

	/// <summary>
	/// Caches the active scene's name on first call; LoadScene presets it for newly loaded scenes,
	/// so later changes of the active scene do not alter it.
	/// </summary>
	protected string GetMySceneName() {
		if (mySceneName == null) {
			mySceneName = SceneManager.GetActiveScene().name;
		}

		return mySceneName;
	}

	protected Intent GetIntent() {
		return intent;
	}

	protected void AllowSceneStack(bool allowed) {
		allowSceneStack = allowed;
	}

	/// <summary>
	/// Searches only this scene's root objects, by exact name after dropping one leading slash, and
	/// returns the first match or null; an empty name throws.
	/// </summary>
	protected GameObject Find(string name) {
		if (name[0] == '/') {
			name = name.Substring(1);
		}
		Scene scene = SceneManager.GetSceneByName(GetMySceneName());
		GameObject[] objs = scene.GetRootGameObjects();
		foreach (GameObject obj in objs) {
			if (obj.name == name) {
				return obj;
			}
		}
		return null;
	}

	protected T FindView<T>(string name) {
		return contentView.FindView<T>(name);
	}

	protected View FindView(string name) {
		return contentView.FindView(name);
	}

	protected GameObject CreateResource(string resourceName, Vector3 position, Quaternion rotation)
    {
		GameObject original = (GameObject)Resources.Load(resourceName);
		return Instantiate(original, position, rotation) as GameObject;
    }
	

	/// <summary>
	/// Destroys the current content view before parenting the new one under the canvas, so the
	/// previous view does not remain there.
	/// </summary>
	protected void SetContentView(View view) {
		if (contentView != null) {
			contentView.Destroy();
			contentView = null;
		}
		
		view.SetParent(canvas.transform);
		contentView = view;
	}
	
	protected void SetContentView(string path) {
		View contentView = new View();
		View.Inflate(path, contentView);
		SetContentView(contentView);
	}
	
	protected void AddView(View view) {
		contentView.AddView(view);
	}
	/// <summary>
	/// シーンを開始
	/// 
	/// 【引数】
	/// sceneName: 開始するシーンの名前.
	/// intent: 開始するシーンに渡すパラメータ.
	/// </summary>
	protected void StartScene(string sceneName, Intent intent = null) {
		// Repeat calls do nothing until this scene is resumed through SetSceneResult.
		if (isFinished) {
			return;
		}

		isFinished = true;
		DisableEventSystem();
		Module.GetInstance().ShowNowLoading(Module.NowLoadingType.SE);
		bool isAllowSceneStack;
		// The stack is static and shared by all scenes. If the target is already stacked, scenes
		// are popped and unloaded down to and including it, and the current scene is then unloaded
		// rather than stacked. For example, with map on top of home, StartScene("home") unloads
		// map and the old home, then loads a fresh home.
		if (sceneStack.Contains(sceneName)) {
			while (0 < sceneStack.Count) {
				string tmp = sceneStack.Pop();
				UnloadScene(tmp);
				if (sceneName == tmp) {
					break;
				}
			}
			isAllowSceneStack = false;
		}
		else {
			isAllowSceneStack = allowSceneStack;
		}

		//	切り替わったらエラーコールバック情報を初期化
		ServerControl.Instance.SetErrorCallBack();

		if (intent == null) {
			intent = new Intent();
		}
		intent.SetSceneName(sceneName);
		// The load runs as a coroutine on this component; LoadScene hides or unloads this scene
		// only after the new one has loaded.
		StartCoroutine(LoadScene(intent, isAllowSceneStack));	
		
		// おってけてけ回復
		TemotteRecovery.recoveryFlag = false;
		if(sceneName == "main" || sceneName == "home" || sceneName == "map"){
			TemotteRecovery.recoveryFlag = true;
		}
	}

	/// <summary>
	/// シーンを終了
	/// </summary>
	protected void Finish() {
		if (isFinished) {
			return;
		}

		isFinished = true;
		DisableEventSystem();

		// With an empty stack there is no scene to return to, so the application quits.
		if (0 < sceneStack.Count) {
			String prevSceneName = sceneStack.Pop();
			EnableScene(prevSceneName, true);
			// The previous scene receives whatever SetResult stored, or 0 (RESULT_CANCEL) and null
			// if SetResult was never called.
			SetSceneResult(prevSceneName, resultCode, result);
			UnloadScene(GetMySceneName());
		}
		else {
			Application.Quit();
		}
	}
	protected void SetResult(ResultCode resultCode, Intent result = null) {
		SetResult((int)resultCode, result);
	}
	protected void SetResult(int resultCode, Intent result = null) {
		this.resultCode = resultCode;
		this.result = result;
	}

	/// <summary>
	/// 常駐シーンが載ったか確認
	/// </summary>
	private IEnumerator LoadModule() {
		// If the modules scene is not loaded yet, loads it additively and waits each frame for
		// Module.IsLoaded before onCreate runs and Update is unlocked.
		Scene scene = SceneManager.GetSceneByName(RESIDENT_SCENE_NAME);
		if (!scene.IsValid()) {
			yield return SceneManager.LoadSceneAsync(RESIDENT_SCENE_NAME, LoadSceneMode.Additive);
			while (!Module.IsLoaded()) {
				yield return null;
			}
		}
		onCreate();
		isCreated = true;
	}

	/// <summary>
	/// シーンの有効／無効を設定
	/// </summary>
	/// <param name="sceneName">名前</param>
	/// <param name="enabled">有効／無効</param>
	private void EnableScene(string sceneName, bool enabled) {
		// Enabling also makes the scene the active one; disabling leaves the active scene
		// unchanged.
		Scene scene = SceneManager.GetSceneByName(sceneName);
		GameObject[] objs = scene.GetRootGameObjects();
		foreach (GameObject obj in objs) {
			obj.SetActive(enabled);
		}
		if (enabled) {
			SceneManager.SetActiveScene(scene);
		}
	}

	/// <summary>
	/// シーンの結果受け取り
	/// </summary>
	private void SetSceneResult(string sceneName, int resultCode, Intent data) {
		// Uses only the first root object named script; its isFinished is cleared so the resumed
		// scene can start or finish again.
		Scene scene = SceneManager.GetSceneByName(sceneName);
		GameObject[] objs = scene.GetRootGameObjects();
		foreach (GameObject obj in objs) {
			if (obj.name == "script") {
				SceneBase script = obj.GetComponent<SceneBase>();
				script.onSceneResult(resultCode, data);
				script.isFinished = false;
				break;
			}
		}
	}

	/// <summary>
	/// イベントシステムを無効に
	/// </summary>
	private void DisableEventSystem() {
		// Disabling the current scene's EventSystem stops further UI input during the transition.
		GameObject obj = Find("/EventSystem");
		if (obj != null) {
			obj.SetActive(false);
		}
	}


	/// <summary>
	/// After the additive load, the new scene's script object receives the intent and its scene
	/// name, which its GetIntent and GetMySceneName then return.
	/// </summary>
	private IEnumerator LoadScene(Intent intent, bool allowSceneStack) {
		string sceneName = intent.GetSceneName();
		yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		Scene loadScene = SceneManager.GetSceneByName(sceneName);
		GameObject[] objs = loadScene.GetRootGameObjects();
		foreach (GameObject obj in objs) {
			if (obj.name == "script") {
				SceneBase script = obj.GetComponent<SceneBase>();
				script.intent = intent;
				script.mySceneName = sceneName;
				break;
			}
		}
		// With stacking, the current scene is hidden and pushed so that Finish in the new scene
		// can return to it; otherwise it is unloaded.
		if (allowSceneStack) {
			EnableScene(GetMySceneName(), false);
			sceneStack.Push(GetMySceneName());
		}
		else {
			UnloadScene(GetMySceneName());
		}
		SceneManager.SetActiveScene(loadScene);
	}

	/// <summary>
	/// Unloads by scene name through SceneManager.UnloadScene.
	/// </summary>
	private void UnloadScene(string className) {
		SceneManager.UnloadScene(className);
	}
}
