/*
 * Controls two side-by-side cameras that share the screen width, keeping their state in paired
 * arrays: index 0 is the left camera and 1 the right. Init sets the viewports, starting anchored
 * positions, limits and separator; the owner then calls Update each frame to move each camera by
 * its MoveMode. Every position change goes through SetPos or an AddPos method. These run
 * CheckLimitPos to stop camera 0 overlapping camera 1 and to clamp each camera between its start
 * and its limit, then CheckSeparator. Most methods ignore an index outside 0 and 1, but
 * GetMoveMode and SetPosOffsetX/Y index the arrays directly.
 */
using UnityEngine;

public class SplitCamera {
	/// <summary>
	/// TAP_SCROLL has no case in Update, so a camera in that mode is not moved there.
	/// </summary>
	public enum MoveMode{
		NORMAL = 0,
		TARGET = 1,
		TARGET_INERTIA = 2,
		TARGET_INERTIA_POS = 3,
		TAP_SCROLL = 4,
	}

	//!< カメラ
	private RectTransform cam_separator_rt;
	private Camera[] cam = new Camera[2];
	private RectTransform[] cam_rt = new RectTransform[2];
	private Vector2[] cam_init_pos = new Vector2[2];
	private Vector2[] cam_limit = new Vector2[2];
	/// <summary>
	/// Kept equal to the camera's anchoredPosition after every move. Init stores z -50, but
	/// CheckLimitPos assigns a Vector2, so z becomes 0 after the first clamp.
	/// </summary>
	private Vector3[] cam_pos = new Vector3[2];
	private Vector2[] cam_pos_offset = new Vector2[2];
	/// <summary>
	/// Viewport widths in screen pixels. Init and CheckLimitPos multiply them by 1136 /
	/// Screen.height to get anchored units.
	/// </summary>
	private float[] cam_width_size = new float[2];

	//!< ターゲット
	private MoveMode[] move_mode = new MoveMode[2];
	private BattleCharaBase[] move_target = new BattleCharaBase[2];
	private Vector2[] move_target_pos = new Vector2[2];

	/// <summary>
	/// Only the sign of x is read, to detect when a camera has passed its target.
	/// </summary>
	private Vector2[] inertia_dir = new Vector2[2];
	private float[] move_spd = new float[2];

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(Camera i_cam_a, Camera i_cam_b, float cam_a_viewport_w_rate, RectTransform i_cam_separator_rt){
		//!< 画面比率
		float screen_width_ratio = (float)Screen.width - 640f / (1136f / (float)Screen.height);
		// screen_width_rate is the share of screen width outside both viewports. The rects below
		// split it into equal margins on the left and right.
		float screen_width_rate = screen_width_ratio / (float)Screen.width;
		float cam_a_wr = cam_a_viewport_w_rate;
		float cam_b_wr = 1f - cam_a_viewport_w_rate;

		//!< Viewportの設定(本来は不要)
		cam[0] = i_cam_a;
		cam[1] = i_cam_b;
		// Camera 1 starts where camera 0 ends. For example, with margin rate r and
		// cam_a_viewport_w_rate 0.5, camera 0 spans r/2 to 0.5 and camera 1 spans 0.5 to 1 - r/2.
		cam[0].rect = new Rect(screen_width_rate / 2f, 0f, (1 - screen_width_rate) * cam_a_wr, 1f);
		cam[1].rect = new Rect(screen_width_rate / 2f + (1 - screen_width_rate) * cam_a_wr, 0f, (1 - screen_width_rate) * cam_b_wr, 1f);

		this.cam_width_size[0] = ((float)Screen.width * (1 - screen_width_rate)) * cam_a_wr;
		this.cam_width_size[1] = ((float)Screen.width * (1 - screen_width_rate)) * cam_b_wr;

		//!< カメラ設定 左
		this.cam_rt[0] = this.cam[0].GetComponent<RectTransform>();
		// Camera 0's center sits half its width from the origin, in anchored units. For example,
		// Screen.height 640 and a 400-pixel viewport give 200 × 1136 / 640 = 355.
		this.cam_pos[0] = new Vector3(this.cam_width_size[0] / 2f * (1136f / (float)Screen.height), 567f, -50f);
		this.cam_rt[0].anchoredPosition = this.cam_pos[0];
		this.cam_init_pos[0] = cam_rt[0].anchoredPosition;

		//!< カメラ設定 右
		this.cam_rt[1] = this.cam[1].GetComponent<RectTransform>();
		// Camera 1's center is placed one camera-0 width plus half its own width out, so the two
		// views touch at the start.
		this.cam_pos[1] = new Vector3((this.cam_width_size[0] + this.cam_width_size[1] / 2f) * (1136f / (float)Screen.height), 567f, -50f);
		this.cam_rt[1].anchoredPosition = this.cam_pos[1];
		this.cam_init_pos[1] = this.cam_rt[1].anchoredPosition;

		//!< カメラリミット設定
		this.cam_limit[0] = new Vector2(this.cam_init_pos[0].x, this.cam_init_pos[1].y);
		// Each limit starts at that camera's initial x and the starting y of 567. Until a
		// SetCamLimit method raises the limits, CheckLimitPos pins both cameras to their start
		// positions.
		this.cam_limit[1] = new Vector2(this.cam_init_pos[1].x, this.cam_init_pos[1].y);

		//!< セパレーターカメラ設定
		this.cam_separator_rt = i_cam_separator_rt;
		float parent_width = this.cam_separator_rt.parent.GetComponent<RectTransform>().sizeDelta.x;
		cam_separator_rt.anchoredPosition = new Vector2(-320f + parent_width * ((1 - screen_width_rate) * cam_a_wr), 0);

		//!< セパレーター非表示
		this.CheckSeparator();

		//!< ターゲット初期化
		this.cam_pos_offset[0] = Vector2.zero;
		this.cam_pos_offset[1] = Vector2.zero;

		for(int i = 0;i < this.move_mode.Length;i++){
			this.move_mode[i] = MoveMode.NORMAL;
			this.move_target[i] = null;
			this.move_target_pos[i] = Vector2.zero;
		}
	}

	/// <summary>
	/// おわり
	/// </summary>
	public void Release(){
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update(){
		for(int i = 0;i < 2;i++){
			switch(this.move_mode[i]){
			case MoveMode.NORMAL:
				break;
			case MoveMode.TARGET:
				{
					// TARGET snaps on every call: x becomes target x plus offset x, and y becomes
					// target y. Offset y is not used in this mode.
					if(this.move_target[i] != null){
						//!< ターゲットに追従
						this.SetPos(i, this.move_target[i].GetPos().x + this.cam_pos_offset[i].x, this.move_target[i].GetPos().y);
					}
				}
				break;
			case MoveMode.TARGET_INERTIA:
				{
					if(this.move_target != null && this.move_target[i] != null){
						//!< 残像をつけてターゲットに追従
						//!< 方向を見て代入より先に追い越してしまった場合は追従に切り替え
						if(this.inertia_dir[i].x > 0){
							if(this.move_target[i].GetPos().x + this.cam_pos_offset[i].x < this.GetPos(i).x){
								this.SetPos(i, this.move_target[i].GetPos().x + this.cam_pos_offset[i].x, this.move_target[i].GetPos().y);
								this.SetMoveMode(i, MoveMode.TARGET, this.move_target[i]);
								break;
							}
						}else if(this.inertia_dir[i].x < 0){
							if(this.move_target[i].GetPos().x + this.cam_pos_offset[i].x > this.GetPos(i).x){
								this.SetPos(i, this.move_target[i].GetPos().x + this.cam_pos_offset[i].x, this.move_target[i].GetPos().y);
								this.SetMoveMode(i, MoveMode.TARGET, this.move_target[i]);
								break;
							}
						}

						//!< ターゲットに向かう
						Vector2 pos = this.move_target[i].GetPos() + this.cam_pos_offset[i];
						// Moves a tenth of the remaining x distance per call. For example, with
						// the camera at x 100 and target plus offset at 200, x goes 110, then 119,
						// then 127.1 before clamping. Y snaps to target y plus offset y.
						this.move_spd[i] = (pos.x - this.GetPos(i).x) / 10f;
						pos.x = this.GetPos(i).x + this.move_spd[i];
						this.SetPos(i, pos.x, pos.y);
					}
				}
				break;
			case MoveMode.TARGET_INERTIA_POS:
				{
					if(this.move_target_pos != null){
						//!< 位置指定で残像をつけながら追従
						//!< 方向を見て代入より先に追い越してしまった場合は停止
						if(this.inertia_dir[i].x > 0){
							// Within 0.1 of the target x, or past it, the camera snaps to the
							// exact position and returns to NORMAL, which also clears
							// move_target_pos.
							if(this.move_target_pos[i].x - 0.1f < this.GetPos(i).x){
								SetPos(i, this.move_target_pos[i].x, this.move_target_pos[i].y);
								this.SetMoveMode(i, MoveMode.NORMAL);
								break;
							}
						}else if(this.inertia_dir[i].x < 0){
							if(this.move_target_pos[i].x + 0.1f > this.GetPos(i).x){
								SetPos(i, this.move_target_pos[i].x, this.move_target_pos[i].y);
								this.SetMoveMode(i, MoveMode.NORMAL);
								break;
							}
						}

						//!< ターゲットに向かう
						Vector2 pos = this.move_target_pos[i];
						// Uses the same tenth-per-call easing, but y is set directly to the target
						// position's y.
						this.move_spd[i] = (this.move_target_pos[i].x - this.GetPos(i).x) / 10f;
						pos.x = this.GetPos(i).x + this.move_spd[i];
						this.SetPos(i, pos.x, pos.y);
					}
				}
				break;

			}
		}
	}

	/// <summary>
	/// カメラの移動モードを指定
	/// </summary>
	/// <param name="cam_idx">カメラのインデックス</param>
	/// <param name="mode">モード</param>
	/// <param name="target">追従先(TARGET系のみ利用)</param>
	public void SetMoveMode(int cam_idx, MoveMode mode, BattleCharaBase target = null){
		if(!(cam_idx >= 0 && cam_idx <= 1)){
			return;
		}
		// A null target while the current mode is not NORMAL forces NORMAL, whatever mode was
		// requested. From NORMAL, a null target sets the requested mode with no target. The else
		// branch resets speed and target position, and it recomputes inertia_dir only when a
		// target is given.
		if(this.move_mode[cam_idx] != MoveMode.NORMAL && target == null){
			//!< ターゲットModeからノーマルに移動する場合はターゲットをnullに
			this.move_mode[cam_idx] = MoveMode.NORMAL;
			this.move_target[cam_idx] = null;

			this.move_target_pos[cam_idx] = Vector2.zero;
		}else{
			this.move_mode[cam_idx] = mode;
			this.move_target[cam_idx] = target;
			this.move_spd[cam_idx] = 0f;

			this.move_target_pos[cam_idx] = Vector2.zero;

			//!< ターゲットから慣性方向を計算
			if(this.move_target[cam_idx] != null){
				// The direction runs from the camera to the target and ignores the offset.
				this.inertia_dir[cam_idx] = this.move_target[cam_idx].GetPos() - this.GetPos(cam_idx);
			}
		}
	}

	/// <summary>
	/// カメラ移動モードを目的座標に追従(慣性)に
	/// </summary>
	/// <param name="cam_idx">カメラのインデックス</param>
	/// <param name="pos">目的座標</param>
	public void SetMoveModeToInertiaPos(int cam_idx, Vector2 pos){
		if(!(cam_idx >= 0 && cam_idx <= 1)){
			return;
		}

		// Sets the mode directly, bypassing the NORMAL fallback in SetMoveMode, and drops any
		// character target.
		this.move_mode[cam_idx] = MoveMode.TARGET_INERTIA_POS;
		this.move_target[cam_idx] = null;
		this.move_spd[cam_idx] = 0f;
		this.move_target_pos[cam_idx] = pos;

		//!< 目的座標から方向を計算
		this.inertia_dir[cam_idx] = this.move_target_pos[cam_idx] - this.GetPos(cam_idx);
	}

	/// <summary>
	/// カメラのターゲットのみを変更する。
	/// </summary>
	/// <param name="cam_idx">カメラのインデックス</param>
	/// <param name="target">ターゲット</param>
	public void SetCameraTarget(int cam_idx, BattleCharaBase target){
		if(!(cam_idx >= 0 && cam_idx <= 1)){
			return;
		}

		// A null target goes through SetMoveMode and ends in NORMAL. A non-null target only
		// replaces move_target, keeping the mode and inertia_dir.
		if(target == null){
			this.SetMoveMode(cam_idx, MoveMode.NORMAL, null);
		}else{
			this.move_target[cam_idx] = target;
		}
	}

	/// <summary>
	/// カメラのターゲットを取得
	/// </summary>
	/// <returns>カメラのターゲット</returns>
	/// <param name="cam_idx">カメラのインデックス</param>
	public BattleCharaBase GetCameraTarget(int cam_idx){
		if(!(cam_idx >= 0 && cam_idx <= 1)){
			return null;
		}

		return this.move_target[cam_idx];
	}

	/// <summary>
	/// カメラの移動モードを取得
	/// </summary>
	/// <param name="cam_idx">カメラのインデックス</param>
	public MoveMode GetMoveMode(int cam_idx){
		return this.move_mode[cam_idx];
	}

	/// <summary>
	/// カメラの初期座標を取得
	/// </summary>
	/// <returns>カメラの初期座標</returns>
	/// <param name="idx">カメラインデックス</param>
	public Vector2 GetInitPos(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return Vector2.zero;
		}
		return this.cam_init_pos[idx];
	}

	/// <summary>
	/// カメラの初期座標のX軸を取得
	/// </summary>
	/// <returns>カメラの初期座標のX軸</returns>
	/// <param name="idx">カメラインデックス</param>
	public float GetInitPosX(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return 0f;
		}
		return this.cam_init_pos[idx].x;
	}

	/// <summary>
	/// カメラの初期座標のY軸を取得
	/// </summary>
	/// <returns>カメラの初期座標のY軸</returns>
	/// <param name="idx">カメラインデックス</param>
	public float GetInitPosY(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return 0f;
		}
		return this.cam_init_pos[idx].y;
	}

	/// <summary>
	/// カメラの横幅を取得
	/// </summary>
	/// <returns>カメラの横幅</returns>
	/// <param name="idx">カメラインデックス</param>
	public float GetWidth(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return 0f;
		}

		// Returns screen pixels, not anchored units.
		return this.cam_width_size[idx];
	}

	/// <summary>
	/// カメラ位置の制限を設定
	/// </summary>
	/// <param name="lim">位置</param>
	public void SetCamLimit(Vector2 lim){
		this.cam_limit[0] = lim;
		this.cam_limit[1] = lim;
	}

	/// <summary>
	/// カメラ位置の制限を設定
	/// </summary>
	/// <param name="x">x軸</param>
	public void SetCamLimitX(float x){
		this.cam_limit[0].x = x;
		this.cam_limit[1].x = x;
	}

	/// <summary>
	/// カメラ位置の制限を設定
	/// </summary>
	/// <param name="y">y軸</param>
	public void SetCamLimitY(float y){
		this.cam_limit[0].y = y;
		this.cam_limit[1].y = y;
	}

	/// <summary>
	/// カメラ位置の制限を設定
	/// </summary>
	/// <param name="idx">カメラインデックス。</param>
	/// <param name="lim">制限位置</param>
	public void SetCamLimit(int idx, Vector2 lim){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}
		this.cam_limit[idx] = lim;
	}

	/// <summary>
	/// カメラ位置の制限を設定
	/// </summary>
	/// <param name="idx">カメラインデックス。</param>
	/// <param name="x">制限x軸</param>
	public void SetCamLimitX(int idx, float x){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}
		this.cam_limit[idx].x = x;
	}

	/// <summary>
	/// カメラ位置の制限を設定
	/// </summary>
	/// <param name="idx">カメラインデックス。</param>
	/// <param name="y">制限y軸</param>
	public void SetCamLimitY(int idx, float y){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}
		this.cam_limit[idx].y = y;
	}

	/// <summary>
	/// カメラ位置の制限を取得
	/// </summary>
	/// <returns>カメラ位置の制限</returns>
	/// <param name="idx">カメラインデックス。</param>
	public Vector2 GetCamLimit(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return Vector2.zero;
		}

		return this.cam_limit[idx];
	}

	/// <summary>
	/// カメラ位置の制限のX軸を取得
	/// </summary>
	/// <returns>カメラ位置の制限のX軸</returns>
	/// <param name="idx">カメラインデックス。</param>
	public float GetCamLimitX(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return 0f;
		}

		return this.cam_limit[idx].x;
	}

	/// <summary>
	/// カメラ位置の制限のY軸を取得
	/// </summary>
	/// <returns>カメラ位置の制限のY軸</returns>
	/// <param name="idx">カメラインデックス。</param>
	public float GetCamLimitY(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return 0f;
		}

		return this.cam_limit[idx].y;
	}

	/// <summary>
	/// カメラ位置の補正
	/// カメラがリミットを超えている場合は位置を補正
	/// カメラ同士がカメラ幅分離れなければならないのを超えている場合は補正
	/// </summary>
	public void CheckLimitPos(){
		Vector2 pos = this.GetPos(0);
		// Converts pixel widths to anchored units using the same 1136 / Screen.height factor as
		// Init.
		float cam0_width = 1136f / Screen.height * this.cam_width_size[0];
		float cam1_width = 1136f / Screen.height * this.cam_width_size[1];
		// If camera 0's right edge passes camera 1's left edge, camera 0 is pushed left until the
		// two touch; this check never moves camera 1. For example, with both cameras 355 wide and
		// camera 1 at 1065, camera 0 at 800 moves to 710.
		if(pos.x + cam0_width / 2f > this.GetPos(1).x - cam1_width / 2f){
			pos.x = this.GetPos(1).x - cam1_width / 2f - cam0_width / 2f;
		}
		this.cam_rt[0].anchoredPosition = pos;

		for(int i = 0;i < 2;i++){
			pos = this.GetPos(i);

			//!< 初期X位置 < 現在のX位置 < 制限X位置　になるように補正
			if(pos.x < this.cam_init_pos[i].x){
				pos.x = this.cam_init_pos[i].x;
			}else if(this.cam_limit[i].x < pos.x){
				pos.x = this.cam_limit[i].x;
			}

			//!< 初期Y位置 < 現在のY位置 < 制限Y位置　になるように補正
			if(pos.y < this.cam_init_pos[i].y){
				pos.y = this.cam_init_pos[i].y;
			}else if(this.cam_limit[i].y < pos.y){
				pos.y = this.cam_limit[i].y;
			}

			//!< カメラ位置設定
			this.cam_pos[i] = pos;
			this.cam_rt[i].anchoredPosition = pos;
		}
	}

	/// <summary>
	/// カメラの位置を変更
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="pos">カメラの位置</param>
	public void SetPos(int idx, Vector2 pos){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}

		// Writes the requested position first. The clamp that follows can still change it, for
		// either camera.
		this.cam_pos[idx] = pos;
		this.cam_rt[idx].anchoredPosition = pos;

		this.CheckLimitPos();
		this.CheckSeparator();
	}

	/// <summary>
	/// カメラの位置を変更
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="x">カメラのX位置</param>
	/// <param name="y">カメラのY位置</param>
	public void SetPos(int idx, float x, float y){
		this.SetPos(idx, new Vector2(x, y));
	}

	/// <summary>
	/// カメラの位置をオフセットを追加
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="x">追加オフセットX</param>
	public void SetPosOffsetX(int idx, float x){
		// No index check and no immediate move. TARGET and TARGET_INERTIA read the offset on their
		// next Update.
		this.cam_pos_offset[idx].x = x;
	}

	/// <summary>
	/// カメラの位置をオフセットを追加
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="y">追加オフセットY</param>
	public void SetPosOffsetY(int idx, float y){
		this.cam_pos_offset[idx].y = y;
	}

	/// <summary>
	/// カメラの位置を加算
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="add">追加位置</param>
	public void AddPos(int idx, Vector2 add){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}
		// Adds to cam_pos and anchoredPosition separately. The two are equal before the call, so
		// they stay equal.
		this.cam_pos[idx].x += add.x;
		this.cam_pos[idx].y += add.y;
		this.cam_rt[idx].anchoredPosition += add;

		this.CheckLimitPos();
		this.CheckSeparator();
	}

	/// <summary>
	/// カメラの位置を加算
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="add">追加位置</param>
	public void AddPos(int idx, Vector3 add){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}
		this.cam_pos[idx] += add;
		this.cam_rt[idx].anchoredPosition += new Vector2(add.x, add.y);

		this.CheckLimitPos();
		this.CheckSeparator();
	}

	/// <summary>
	/// カメラの位置を加算
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="x">加算位置X</param>
	public void AddPosX(int idx, float x){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}
		this.cam_pos[idx].x += x;
		// Rebuilds anchoredPosition from cam_pos, which relies on CheckLimitPos having kept the
		// two equal.
		this.cam_rt[idx].anchoredPosition = this.cam_pos[idx];

		this.CheckLimitPos();
		this.CheckSeparator();
	}

	/// <summary>
	/// カメラの位置を加算
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="y">加算位置Y</param>
	public void AddPosY(int idx, float y){
		if(!(idx >= 0 && idx <= 1)){
			return;
		}
		this.cam_pos[idx].y += y;
		this.cam_rt[idx].anchoredPosition = this.cam_pos[idx];

		this.CheckLimitPos();
		this.CheckSeparator();
	}

	/// <summary>
	/// カメラの位置を取得
	/// </summary>
	/// <returns>カメラの位置Vector2型</returns>
	/// <param name="idx">カメラのインデックス</param>
	public Vector2 GetPos(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return Vector2.zero;
		}

		return cam_rt[idx].anchoredPosition;
	}

	/// <summary>
	/// カメラの位置のX軸取得
	/// </summary>
	/// <returns>カメラの位置のX軸</returns>
	/// <param name="idx">カメラのインデックス</param>
	public float GetPosX(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return 0f;
		}

		return cam_rt[idx].anchoredPosition.x;
	}

	/// <summary>
	/// カメラの位置のY軸取得
	/// </summary>
	/// <returns>カメラの位置のY軸</returns>
	/// <param name="idx">カメラのインデックス</param>
	public float GetPosY(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return 0f;
		}

		return cam_rt[idx].anchoredPosition.y;
	}

	/// <summary>
	/// カメラの間に出る黒帯の制御
	/// カメラの初期位置が離れている場合はセパレータを表示する
	/// </summary>
	public void CheckSeparator(){
		//!< カメラの距離 <= ±1ピクセル分の距離の誤差のため、(int)にキャストして比較するという、無理やりな条件がある・・・。
		if((int)(this.cam_init_pos[1].x - this.cam_init_pos[0].x + 0.05) >= (int)(this.cam_rt[1].anchoredPosition.x - this.cam_rt[0].anchoredPosition.x + 0.05)){
			cam_separator_rt.gameObject.SetActive(false);
		}else{
			cam_separator_rt.gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// カメラの場所にのタップされた場所を更新。
	/// OnMouseDownだとカメラエリアの他にシーン上の他の要素も反応するため
	/// </summary>
	/// <returns>カメラ上のタップした位置を返す</returns>
	/// <param name="idx">カメラのインデックス</param>
	public Vector2 GetCameraViewTapPos(int idx){
		if(!(idx >= 0 && idx <= 1)){
			return Vector2.zero;
		}

		// Converts the pointer position with this camera's own projection, whether or not the
		// pointer lies inside its viewport. The z of the result is dropped.
		Vector2 vp = cam[idx].ScreenToWorldPoint(Input.mousePosition);
		return vp;
	}
}
