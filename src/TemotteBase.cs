/*
 * Drives one small follower sprite on a UI canvas as a per-frame state machine that trails a
 * parent character. Unity calls Update each frame, and Update runs UpdateState unless ExeStop has
 * paused it. InitBase must run first: it caches the RectTransform, Image and Animator and starts
 * in IMAGE_READY. Once the sprite texture is ready, the follower grows in, chases its parent, and
 * moves to a random spot beside the parent while the parent is in a mine. It attacks there until
 * the parent stops working, then walks home and shrinks out when the parent leaves. Movement works
 * through StartMove, which sets end_pos and the unit vector dir that UpdateMove and UpdateChase
 * step along.
 */
using UnityEngine;
using UnityEngine.UI;
using DataBase;

public class TemotteBase : MonoBehaviour
{
	public enum State
	{
		NONE,

		IMAGE_READY,
		INIT,
		INIT_END,

		APPEAR_WAIT,
		WORLD_IN,
		WORLD_IN_END,

		FIND_MINE,
		AB_MOVE_START,

		AB_MOVE,
		AB_MOVE_END,

		FIND_ENTER,
		ENTER_MINE,
		ENTER_MINE_END,

		WORK,
		WORK_END,

		FIND_NEXT_MINE,

		EXIT_MINE,
		EXIT_MINE_END,

		TIRED,
		TIRED_GOTO_POINT,
		TIRED_GOTO_POINT_END,

		COMMAND,

		GO_HOME,
		GO_HOME_END,

		WORLD_OUT,
		WORLD_OUT_END,

		DESTROY,
		WAIT,
		CATTLEMUTILATION,
		ADD_TEMOTTE,

		PARENT_CHASE,

		BALLOON_TAP_WAIT,
	}

	public enum AnimationType
	{
		NONE,

		WAIT,
		WALK,
		ATTACK,
		TIRED,

		THINK,
		CHEER,
	}

	/// <summary>
	/// The followed character. UpdateChase casts it to ServentChara, and GetSpeed and GetHomePos
	/// read from it, so most states need it non-null.
	/// </summary>
	protected TemotteBase parent = null;
	protected RectTransform parent_rt = null;
	protected RectTransform home_rt = null;
	protected RectTransform rt = null;
	protected Image img = null;
	protected Animator animator = null;
	protected TemotteBase.AnimationType ani_type = TemotteBase.AnimationType.NONE;
	protected TemotteBase.AnimationType ani_type_before = TemotteBase.AnimationType.NONE;
	protected TemotteBase.State state = TemotteBase.State.NONE;

	protected int			id				= 0;
	protected int			idx				= 0;
	/// <summary>
	/// While true, Update skips UpdateState entirely; only ExeStop and ExeStart change it.
	/// </summary>
	protected bool			is_exe_stop		= false;
	protected bool			is_appear		= false;
	protected bool			is_go_home		= false;
	protected bool			is_enter_mine	= false;
	/// <summary>
	/// Set by SetAppear and read once by the INIT state, which then goes to APPEAR_WAIT instead of
	/// INIT_END.
	/// </summary>
	private   bool			is_auto_appear	= false;
	/// <summary>
	/// Unit vector from the current position toward end_pos, rebuilt by ChangeDirection; the sign
	/// of its x also picks which way the grow and shrink steps flip.
	/// </summary>
	protected Vector3		dir				= Vector3.zero;
	/// <summary>
	/// Scale being animated by ExeSmallToBig and ExeBigToSmall; InitExeScale must seed it from the
	/// current scale before either runs.
	/// </summary>
	protected Vector3		work_scale		= Vector3.zero;

	protected Vector3		end_pos			= Vector3.zero;
	/// <summary>
	/// 0 moves at GetSpeed() and 1 at const_spd; any other value gives UpdateMove a speed of 0.
	/// </summary>
	protected int			move_mode		= 0;
	protected float			const_spd		= 0f;
	/// <summary>
	/// Frames to count down in APPEAR_WAIT before growing in.
	/// </summary>
	protected int			appear_wait		= 0;

	/// <summary>
	/// Random offset from the parent that marks the follower's working spot at a mine; it is rolled
	/// again each time the follower arrives there.
	/// </summary>
	private Vector2			mine_offset_pos	= Vector2.zero;
	/// <summary>
	/// Random 0.1 to 10 subtracted from the walk-start distance, so followers of one parent stop at
	/// slightly different distances.
	/// </summary>
	private float			suitable_add_x	= 0f;
	/// <summary>
	/// Near/far flag for UpdateChase; while true the follower waits instead of walking.
	/// </summary>
	private bool			is_near			= false;
	/// <summary>
	/// Frame countdown for WORK_END, set to idx*20 when the follower reaches its mine spot.
	/// </summary>
	private int				wait			= 0;

	protected UsrPlayer		usr_player		= null;


	private void Update()
	{
		if( this.is_exe_stop )
		{
			return;
		}

		UpdateState();
	}

	/// <summary>
	/// Must run before the first Update, because every state uses the cached components. It resets
	/// to IMAGE_READY at zero scale, loads the animator controller and rolls the mine offsets.
	/// </summary>
	public void InitBase( int i_id, int i_idx, RectTransform i_home_rt, TemotteBase i_parent, UsrPlayer i_player = null )
	{
		// 親
		this.parent		= i_parent;

		if( this.parent != null )
		{
			this.parent_rt	= this.parent.GetComponent<RectTransform>();
		}

		this.home_rt	= i_home_rt;

		// レクトトランスフォーム
		this.rt			= GetComponent<RectTransform>();
		this.rt.localScale = Vector3.zero;

		// 画像
		this.img		= GetComponent<Image>();
		this.img.enabled= true;

		// アニメーター
		this.animator	= GetComponent<Animator>();

		// アニメーションタイプ
		this.ani_type	= TemotteBase.AnimationType.NONE;

		// 状態
		this.state		= TemotteBase.State.IMAGE_READY;

		// ID
		this.id			= i_id;

		// インデックス
		this.idx		= i_idx;

		// 停止フラグ
		this.is_exe_stop= false;

		// 出現フラグ
		this.is_appear	= false;

		// ホームに帰還るフラグ
		this.is_go_home	= false;

		// 鉱石にとりつくフラグ
		this.is_enter_mine = false;

		// アニメーションの変更
		ChangeAnimator();

		// アニメーションの再生
		AnimationPlay( GetInitAnimationType() );

		// 鉱石に取りつく時に親の位置に加算する値
		this.mine_offset_pos.x = UnityEngine.Random.Range( -10f * this.idx - 20.1f, -20f );
		// x is drawn from [-10*idx-20.1, -20), so idx 2 gives -40.1 to -20 and higher indexes can
		// stand farther out; y lies between -50 and 0, below the parent.
		this.mine_offset_pos.y = UnityEngine.Random.Range( -50f, 0f );

		// 追従距離の調整値
		this.suitable_add_x = UnityEngine.Random.Range( 0.1f, 10f );

		// ワールドプレイヤーデータ
		this.usr_player = i_player;
	}

	//==============================
	//
	// 解放
	//
	//==============================
	public virtual void Release()
	{
	}

	//==============================
	//
	// 状態更新
	//
	//==============================
	public virtual void UpdateState()
	{
		// Each case does one frame of work and may advance state; states with no case here, such
		// as DESTROY or TIRED, leave the follower idle unless a subclass override handles them.
		switch( this.state )
		{
		case State.NONE:
			{
			}
			break;
		case State.IMAGE_READY:
			{
				// Retries every frame until a sprite texture exists, then sizes the rect to the
				// texture's pixel size.
				if( this.img == null )		break;
				if( this.img.sprite == null )	break;
				if( this.img.sprite.texture == null )	break;

				Vector2		v = new Vector2( this.img.sprite.texture.width, this.img.sprite.texture.height );
				this.rt.sizeDelta = v;

				this.state = State.INIT;
			}
			break;
		case State.INIT:
			{
				// INIT_END idles until Appear or SetState moves it on.
				if( this.is_auto_appear )
				{
					this.is_auto_appear = false;
					this.state = State.APPEAR_WAIT;
				}
				else
				{
					this.state = State.INIT_END;
				}
			}
			break;
		case State.INIT_END:
			{
			}
			break;
		case State.APPEAR_WAIT:
			{
				// Counts frames: an appear_wait of 3 is decremented on three frames and WORLD_IN
				// starts on the fourth.
				if( this.appear_wait <= 0 )
				{
					this.state		= State.WORLD_IN;
					this.appear_wait = 0;
				}
				else
				{
					this.appear_wait--;
				}
			}
			break;
		case State.WORLD_IN:
			{
				// Relies on IMAGE_READY having already found the sprite texture; there is no null
				// check here.
				Vector2		v = new Vector2( this.img.sprite.texture.width, this.img.sprite.texture.height );
				this.rt.sizeDelta = v;

				if( ExeSmallToBig() )
				{
					this.state = State.WORLD_IN_END;
				}
			}
			break;
		case State.WORLD_IN_END:
			{
				this.is_appear	= true;

				this.state = State.PARENT_CHASE;
			}
			break;

		//==================================================
		//
		// 作業中
		//
		//==================================================
		case State.WORK:
			{
				// Mirrors the parent: it keeps attacking while the parent works, follows it into
				// TIRED, and otherwise stops and waits out the WORK_END countdown.
				if( parent.GetState() != State.WORK )
				{
					if( parent.GetState() == State.TIRED )
					{
						AnimationPlay( AnimationType.WAIT );

						this.state = State.TIRED;
					}
					else
					{
						AnimationPlay( AnimationType.WAIT );
						
						this.state = State.WORK_END;
					}
				}
				else
				{
					AnimationPlay( AnimationType.ATTACK );
				}
			}
			break;
		case State.WORK_END:
			{
				// With wait = idx*20, follower idx 3 stands for 60 frames before chasing again, so
				// followers of one parent leave one after another.
				if( this.wait <= 0 )
				{
					this.state = State.PARENT_CHASE;
				}
				else
				{
					this.wait--;
				}

				
			}
			break;
		
		case State.WAIT:
			{
			}
			break;

		//==================================================
		//
		// 帰還
		//
		//==================================================
		case State.GO_HOME:
			{
				// end_pos and dir were set by StartMove when UpdateChase chose GO_HOME.
				if( this.UpdateMove() )
				{
					this.state = State.GO_HOME_END;
				}
			}
			break;
		case State.GO_HOME_END:
			{
				// Seeds work_scale from the current, possibly flipped, scale so the shrink starts
				// from where the sprite is.
				InitExeScale();

				this.state = State.WORLD_OUT;
			}
			break;
		case State.WORLD_OUT:
			{
				if( ExeBigToSmall() )
				{
					this.state = State.WORLD_OUT_END;
				}
			}
			break;
		case State.WORLD_OUT_END:
			{
				this.state = State.DESTROY;
			}
			break;

		//==================================================
		//
		// 自分の親を追いかける
		//
		//==================================================
		case State.PARENT_CHASE:
			{
				UpdateChase();
			}
			break;
		}//switch( this.state )
	}

	//==============================
	//
	// 追跡
	//
	//==============================
	private void UpdateChase()
	{
		// One frame of following. The parent must be a ServentChara or the cast fails. Movement
		// builds up in v, which is written once near the end, after which the parent's state may
		// still send the follower home.
		if( this.parent == null )			return;

		ServentChara	sc = (ServentChara)parent;
		TemotteBase.State cstate = sc.GetState();

		Vector2		v = rt.anchoredPosition;

		{
			Vector2		t = parent_rt.anchoredPosition;
			// Retargets end_pos to the parent every frame, which also refreshes dir and turns the
			// sprite toward the parent.
			StartMove( t, 0 );

			t = t - v;
			// Straight-line distance to the parent, used by the near/far checks below.
			float		l = Mathf.Sqrt( (t.x*t.x)+(t.y*t.y) );

			// While the parent is in a mine, the follower heads for its own offset spot instead of
			// the parent itself.
			if( sc.IsEnterMine() )
			{
				this.is_near = true;

				// 親が鉱石から出る途中なら待機
				if( cstate == State.EXIT_MINE || cstate == State.EXIT_MINE_END )
				{
					AnimationPlay( AnimationType.WAIT );
				}
				else
				{
					Vector2		end = parent_rt.anchoredPosition;

					int			mi = sc.GetEnterMineIdx();
					// Mine slots 0 and 2 keep the negative x offset, putting the follower left of
					// the parent; slots 1 and 3 mirror it to the right; any other slot leaves x on
					// the parent.
					switch( mi )
					{
						case 0:		end.x = end.x + this.mine_offset_pos.x;		break;
						case 1:		end.x = end.x - this.mine_offset_pos.x;		break;
						case 2:		end.x = end.x + this.mine_offset_pos.x;		break;
						case 3:		end.x = end.x - this.mine_offset_pos.x;		break;
					}

					end.y = end.y + this.mine_offset_pos.y;

					// Steps one GetSpeed() toward the spot; a zero-length n, meaning the follower
					// is already on the spot, stays zero in Unity's Normalize.
					Vector2		n = end - v;
					n.Normalize();

					Vector2		vn;
					vn.x = n.x * GetSpeed();
					vn.y = n.y * GetSpeed();
					v = v + vn;

					// The arrival window grows with the step itself: moving right at speed 2 gives
					// vn.x of 2, so x counts as arrived anywhere between end.x-4 and end.x+4.
					if( end.x-vn.x-this.GetSpeed() < v.x && v.x < end.x+vn.x+this.GetSpeed() )
					{
						if( end.y-vn.y-this.GetSpeed() < v.y && v.y < end.y+vn.y+this.GetSpeed() )
						{
							// Rolls new offsets for the next visit, snaps exactly onto the spot
							// and turns toward the parent's target mine.
							this.mine_offset_pos.x = UnityEngine.Random.Range( -10f * this.idx - 20.1f, -20f );
							this.mine_offset_pos.y = UnityEngine.Random.Range( -50f, 0f );

							v  = end;

							AnimationPlay( AnimationType.ATTACK );

							this.ChangeDirection( sc.GetTargetMinePos().x );

							// Sets the WORK_END delay now so it is ready when the work stops.
							this.wait = this.idx * 20;

							this.state = TemotteBase.State.WORK;
						}
						else
						{
							AnimationPlay( AnimationType.WALK );
						}
					}
					else
					{
						AnimationPlay( AnimationType.WALK );
					}
				}
			}
			else
			{
				// is_near turns true at a distance of 30 or less and false again at 10 or more.
				if( this.is_near )
				{
					if( l >= 10f )
					{
						this.is_near = false;
					}
				}
				else
				{
					if( l <= 30f )
					{
						this.is_near = true;
					}
				}

				if( this.is_near == false )
				{
					// Walks along dir only when not near and farther than 50 - suitable_add_x, a
					// threshold between 40 and 49.9; with suitable_add_x 5 the follower walks
					// beyond 45 and waits inside it.
					if( l > 50f - this.suitable_add_x )
					{
						AnimationPlay( AnimationType.WALK );

						v.x = v.x + (dir.x*GetSpeed());
						v.y = v.y + (dir.y*GetSpeed());
					}
					else
					{
						AnimationPlay( AnimationType.WAIT );
					}
				}
				else
				{
					AnimationPlay( AnimationType.WAIT );
				}

				// Faces the parent even while standing still.
				ChangeDirection( parent_rt.anchoredPosition.x );

			}
		}

		rt.anchoredPosition = v;

		//
		//	parentの状態から見て、、帰る？
		//
		{
			// Checked after the move, so a parent that is leaving overrides any WORK entered in
			// this same frame and sends the follower home.
			State		u_pstate = parent.GetState();

			if(	u_pstate == TemotteBase.State.GO_HOME
			||	u_pstate == TemotteBase.State.GO_HOME_END
			||	u_pstate == TemotteBase.State.WORLD_OUT
			||	u_pstate == TemotteBase.State.WORLD_OUT_END
			||	u_pstate == TemotteBase.State.DESTROY )
			{
				AnimationPlay( AnimationType.WALK );

				// Targets the home position at GetSpeed(); GO_HOME then steps with UpdateMove
				// until it arrives.
				StartMove( GetHomePos(), 0 );

				this.state = State.GO_HOME;
				return;
			}
		}
	}

	//==============================
	//
	// ストップ
	//
	//==============================
	public void ExeStop()
	{
		// Pausing turns off taps on the image, freezes the animator and makes Update skip the
		// state machine; repeated calls do nothing.
		if( this.is_exe_stop == false )
		{
			// 画像のレイキャストを切る
			if( this.img != null ) this.img.raycastTarget = false;

			// アニメータストップ
			if( this.animator != null ) this.animator.speed = 0f;

			// 停止中
			this.is_exe_stop = true;
		}
	}

	//==============================
	//
	// スタート
	//
	//==============================
	public void ExeStart()
	{
		// Undoes ExeStop only if the follower is paused.
		if( this.is_exe_stop )
		{
			// 画像のレイキャストをONに
			if( this.img != null ) this.img.raycastTarget = true;

			// アニメータスタート
			if( this.animator != null ) this.animator.speed = 1f;
			
			// 停止解除
			this.is_exe_stop = false;
		}
	}

	//==============================
	//
	// 方向転換
	//
	//==============================
	protected virtual void ChangeDirection( float target_x )
	{
		// ターゲットの方向を向く
		Vector3		scale = this.rt.localScale;
		// Positive x scale for a target on the left and negative for one on the right; only the
		// sign changes, never the size.
		if( target_x < this.rt.anchoredPosition.x )		// ターゲットが左なら
		{
			scale.x = Mathf.Abs( scale.x );				// 左向きに
		}
		else											// ターゲットが右なら
		{
			scale.x = Mathf.Abs( scale.x ) * -1f;		// 右向きに
		}


		// 自分の位置から終わりの位置までの方向ベクトル
		this.dir = this.end_pos;
		this.dir.x -= this.rt.anchoredPosition.x;
		this.dir.y -= this.rt.anchoredPosition.y;
		this.dir.Normalize();

		// 向きを設定
		this.rt.localScale = scale;
	}

	//==============================
	//
	//	現在の縮尺を変えるのに使う
	//
	//==============================
	public void InitExeScale()
	{
		this.work_scale = this.rt.localScale;
	}

	//==============================
	//
	//	DIRに合わせて拡大
	//
	//==============================
	protected bool ExeSmallToBig()
	{
		// Facing right (dir.x > 0) grows toward scale (-1, 1), otherwise toward (1, 1), in steps
		// of 0.05; from zero this takes about 20 calls, and the clamps make the exact-equality
		// checks reachable despite float drift.
		if( dir.x > 0f )
		{
			this.work_scale.x -= 0.05f;
			this.work_scale.y += 0.05f;

			if( this.work_scale.x <= -1f )		this.work_scale.x = -1f;
			if( this.work_scale.y >=  1f )		this.work_scale.y =  1f;			

			if( this.work_scale.x == -1f && this.work_scale.y == 1f )
			{
				this.work_scale = new Vector3( -1f, 1f );
				this.rt.localScale = this.work_scale;
				return true;
			}
		}
		else
		{
			this.work_scale.x += 0.05f;
			this.work_scale.y += 0.05f;

			if( this.work_scale.x >=  1f )		this.work_scale.x = 1f;
			if( this.work_scale.y >=  1f )		this.work_scale.y = 1f;

			if( this.work_scale.x == 1f && this.work_scale.y == 1f )
			{
				this.work_scale = new Vector3( 1f, 1f );
				this.rt.localScale = this.work_scale;
				return true;
			}
		}
		this.rt.localScale = this.work_scale;
		return false;
	}

	//==============================
	//
	//	DIRに合わせて縮小
	//
	//==============================
	protected bool ExeBigToSmall()
	{
		// Reverses ExeSmallToBig: each axis moves 0.05 toward 0 and is clamped there, and the
		// method returns true once both are 0.
		if( dir.x > 0f )
		{
			this.work_scale.x += 0.05f;
			this.work_scale.y -= 0.05f;

			if( this.work_scale.x > 0f )		this.work_scale.x = 0f;
			if( this.work_scale.y < 0f )		this.work_scale.y = 0f;

			if( this.work_scale.x == 0f && this.work_scale.y == 0f )
			{
				this.work_scale = Vector3.zero;
				this.rt.localScale = this.work_scale;
				return true;
			}
		}
		else
		{
			this.work_scale.x -= 0.05f;
			this.work_scale.y -= 0.05f;

			if( this.work_scale.x < 0f )		this.work_scale.x = 0f;
			if( this.work_scale.y < 0f )		this.work_scale.y = 0f;

			if( this.work_scale.x == 0f && this.work_scale.y == 0f )
			{
				this.work_scale = Vector3.zero;
				this.rt.localScale = this.work_scale;
				return true;
			}
		}
		this.rt.localScale = this.work_scale;
		return false;
	}

	//==============================
	//
	// 移動開始
	//
	//==============================
	public void StartMove( Vector2 i_end_pos, int i_mode = 0, float spd = 0f )
	{
		// i_mode 0 uses GetSpeed() on each step and 1 uses spd; ChangeDirection then turns the
		// sprite and computes dir toward the new end.
		this.end_pos	= i_end_pos;
		this.move_mode	= i_mode;
		this.const_spd	= spd;

		ChangeDirection( this.end_pos.x );
	}

	//==============================
	//
	// 更新
	//
	//==============================
	protected bool UpdateMove()
	{
		// Advances one step along dir. Once both axes are within speed of end_pos it snaps exactly
		// onto it and returns true; with speed 2 and an end of (100, 0), it finishes anywhere from
		// x 98 to 102.
		Vector3		v_pos = this.rt.anchoredPosition;

		float		speed = 0f;
		if( this.move_mode == 0 )	speed = GetSpeed();
		else if( this.move_mode == 1 )	speed = this.const_spd;

		v_pos = v_pos + (this.dir * speed);
		if(	end_pos.x-speed <= v_pos.x
		&&	v_pos.x <= end_pos.x+speed
		&&	end_pos.y-speed <= v_pos.y
		&&	v_pos.y <= end_pos.y+speed )
		{
			rt.anchoredPosition = this.end_pos;
			return true;
		}

		rt.anchoredPosition = v_pos;
		return false;
	}

	//==============================
	//
	//	出ておいで
	//
	//==============================
	public virtual void Appear()
	{
		// Starts the grow-in straight from home without APPEAR_WAIT; scale and work_scale are
		// zeroed first so growth starts from nothing.
		this.img.enabled = true;

		Vector2		pos = GetHomePos();
		this.rt.anchoredPosition = pos;

		this.rt.localScale = Vector2.zero;

		InitExeScale();

		this.state = State.WORLD_IN;

		AnimationPlay( AnimationType.WALK );
	}

	//==============================
	//
	// 自分で出てくる
	//
	//==============================
	public void SetAppear( int i_wait )
	{
		// Only takes effect if called before the INIT state runs, since INIT reads is_auto_appear
		// once.
		rt.anchoredPosition = GetHomePos();
		this.appear_wait	= i_wait;
		this.is_auto_appear	= true;
	}

	//==============================
	//
	// 親取得
	//
	//==============================
	public TemotteBase GetParent()
	{
		return this.parent;
	}

	//==============================
	//
	// 状態取得
	//
	//==============================
	public TemotteBase.State GetState()
	{
		return this.state;
	}

	//==============================
	//
	// 状態設定
	//
	//==============================
	public void SetState( TemotteBase.State s )
	{
		this.state		= s;
	}

	//==============================
	//
	// ID取得
	//
	//==============================
	public int GetId()
	{
		return this.id;
	}

	//==============================
	//
	// インデックス取得
	//
	//==============================
	public int GetIdx()
	{
		return this.idx;
	}

	//==============================
	//
	// ポジション取得
	//
	//==============================
	public Vector2 GetPos()
	{
		return this.rt.anchoredPosition;
	}

	//==============================
	//
	// ポジション設定
	//
	//==============================
	public void SetPos( Vector2 pos )
	{
		this.rt.anchoredPosition = pos;
	}

	//==============================
	//
	// ポジション設定
	//
	//==============================
	public void SetGlobalPos( Vector3 pos )
	{
		this.rt.position = pos;
	}

	//==============================
	//
	// 出てきたかい？
	//
	//==============================
	public bool IsAppear()
	{
		return is_appear;
	}

	//==============================
	//
	// 還る？
	//
	//==============================
	public bool IsGoHome()
	{
		return is_go_home;
	}

	//==============================
	//
	// 穴に入ったかい？
	//
	//==============================
	public bool IsEnterMine()
	{
		return is_enter_mine;
	}

	//==============================
	//
	// 速さ取得
	//
	//==============================
	public virtual float GetSpeed()
	{
		// Each level runs 0.2 slower than its parent, so a parent speed of 2 gives 1.8; without an
		// override this needs a parent.
		return this.parent.GetSpeed() - 0.2f;
	}

	//==============================
	//
	// ホームポジション取得
	//
	//==============================
	protected virtual Vector2 GetHomePos()
	{
		Vector2		v = this.home_rt.anchoredPosition;
		// Stacks followers below home: parent idx 1 and own idx 2 lower y by 10 + 1.25 = 11.25.
		v.y -= (10f * this.parent.GetIdx()) + (0.625f * this.GetIdx());
		return v;
	}

	//==============================
	//
	// 鉱石ポジション取得
	//
	//==============================
	protected virtual Vector2 GetMinePos( MineObject mo )
	{
		Vector2		v = mo.GetPos();
		// Same vertical stacking as GetHomePos, applied to the mine's position.
		v.y -= (10f * this.parent.GetIdx()) + (0.625f * this.GetIdx());
		return v;
	}

	//==============================
	//
	// アニメーション変更
	//
	//==============================
	protected virtual string GetAnimatorPath()
	{
		// id is zero-padded to four digits, so id 7 gives t0007/t0007 under Animation/Temotte.
		return string.Format( "Animation/Temotte/t{0:0000}/t{1:0000}", this.id, this.id );
	}

	protected void ChangeAnimator()
	{
		string		ani_path = GetAnimatorPath();

		// Loads the controller from Resources and instantiates a copy; the as-cast yields null if
		// the asset is not a RuntimeAnimatorController.
		RuntimeAnimatorController	ac = Instantiate( Resources.Load( ani_path ) ) as RuntimeAnimatorController;
		this.animator.runtimeAnimatorController = ac;
	}

	//==============================
	//
	// 生成時のアニメーション
	//
	//==============================
	public virtual TemotteBase.AnimationType GetInitAnimationType()
	{
		return TemotteBase.AnimationType.WAIT;
	}

	//==============================
	//
	// アニメーション名取得
	//
	//==============================
	protected virtual string GetAnimationName( TemotteBase.AnimationType a_type )
	{
		switch( a_type )
		{
		case AnimationType.NONE:	return string.Empty;
		// WAIT, THINK, CHEER and TIRED share one state name; NONE and unlisted types return empty,
		// which AnimationPlay and IsAnimationEnd treat as no animation.
		case AnimationType.WAIT:	return string.Format( "a" );
		case AnimationType.WALK:	return string.Format( "b" );
		case AnimationType.ATTACK:	return string.Format( "c" );

		case AnimationType.THINK:	return string.Format( "a" );
		case AnimationType.CHEER:	return string.Format( "a" );

		case AnimationType.TIRED:	return string.Format( "a" );
		}
		return string.Empty;
	}

	//==============================
	//
	// アニメーション再生
	//
	//==============================
	public void AnimationPlay( TemotteBase.AnimationType a_type )
	{
		// Calls with the current type are ignored, so the state machine does not restart the clip
		// every frame.
		if( this.ani_type == a_type )
		{
			return;
		}

		string		name = this.GetAnimationName( a_type );
		if( name == string.Empty ) return;

		this.ani_type_before	= this.ani_type;
		this.ani_type			= a_type;

		this.animator.enabled = true;
		this.animator.Play( name );
	}

	//==============================
	//
	// アニメーションの終了判定
	//
	//==============================
	protected bool IsAnimationEnd( TemotteBase.AnimationType i_type )
	{
		string		name = string.Empty;
		AnimatorStateInfo	animeInfo = this.animator.GetCurrentAnimatorStateInfo(0);

		name = this.GetAnimationName( i_type );

		if( name == string.Empty ) return false;

		// Layer 0 states are matched by full path, so the name gets the layer prefix; a
		// normalizedTime of 1 or more means at least one full play has finished.
		int		hash_code = Animator.StringToHash( string.Format( "{0}.{1}", "Base Layer", name ) );

		if( animeInfo.fullPathHash == hash_code && animeInfo.normalizedTime >= 1f )
		{
			UnityEngine.Debug.Log( "anim : " + animeInfo.normalizedTime );
			return true;
		}
		return false;
	}
}
