/*
 * Builds a base for battle characters drawn as UI images. Each frame, Update dispatches on a State
 * value to virtual hooks that subclasses override, while public request methods such as Appear,
 * Go, Home, BattleStart, Attack, Damage and Die switch the state only when their guards on
 * initialization, visibility, appearance and the current state pass. Init must run first: it wires
 * the image, animator, attack effects and attribute mark, then sets READY. After that, Update
 * waits for a loaded sprite texture before moving to INITIALIZED and then WAIT. Every request
 * resets seq to 0, so each subclass hook starts its own step counter fresh, and Lock freezes both
 * updating and animation until UnLock.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 戦闘キャラ基本クラス
/// </summary>
public class BattleCharaBase : TapObject
{
	/// <summary>
	/// Each value picks the hook that Update calls. NONE and DEATH run no hook, and BATTLE_WAIT has
	/// no case in Update, so nothing runs per frame while in it.
	/// </summary>
	public enum State
	{
		NONE = 0,
		READY,				// 読み込み中
		INITIALIZED,		// 初期化済み
		WAIT,				// 待機中
		APPEAR,				// 出現中
		GO,					// 進軍中
		HOME,				// 帰投中
		FORCE_HOME,			// 強制帰投中
		LINE_CHANGE,		// 位置変更中

		BATTLE_START,		// 戦闘開始中
		BEFORE_ATTACK,		// 攻撃前
		ATTACK,				// 攻撃中
		BATTLE_WAIT,		// 戦闘中
		ATTACK_WAIT,		// 攻撃終了待ち
		AFTER_ATTACK,		// 攻撃後
		DAMAGE,				// ダメージ中
		KNOCK_BACK,			// ノックバック中
		BATTLE_END,			// 戦闘終了中

		DIE,				// 死亡中(演出)
		DEATH,              // 死亡確定

		LEAVE,              // 帰還中
	}

	/// <summary>
	/// Passed to GetAnimationName, which maps each type to an animator state name. NONE only marks
	/// that nothing has been played since Init.
	/// </summary>
	public enum AnimationType
	{
		NONE = 0,

		WAIT,
		WALK,
		ATTACK,
		TIRED,
		THINK,
		CHEER,
	}

    /// <summary>
    /// Its anchoredPosition follows pos through SetPos, and the sign of its localScale.x holds the
    /// facing chosen by ChangeDirection.
    /// </summary>
    protected RectTransform rt;
	protected Image image;				// 画像
	protected Animator animator;		// アニメーター
	protected AttackEffect attack_effect;			// エフェクト
	protected AttackEffect attack_effect_back;		// バックエフェクト
	protected HpGage hp_gage;						// Hpゲージ
	protected AttributeMark attribute_mark;		// 属性マーク

	protected State state = State.NONE;
	/// <summary>
	/// Reset to 0 by every state request method, so a subclass hook can use it as a per-state step
	/// counter.
	/// </summary>
	protected int seq = 0;
	protected int frame_cnt = 0;

	/// <summary>
	/// Becomes true only once Update has passed READY and INITIALIZED, and Release clears it again.
	/// Most request methods return early while it is false.
	/// </summary>
	protected bool is_initialized = false;

	// アニメーション
	protected AnimationType ani_type = AnimationType.NONE;			// 現在(もしくは最後)のアニメーションタイプ
	/// <summary>
	/// Changes only when AnimationPlay actually starts a different animation type.
	/// </summary>
	protected AnimationType ani_type_before = AnimationType.NONE;	// その前のアニメーションタイプ

	// 座標
	protected Vector2 start_pos = Vector2.zero;		// 出現場所座標
	/// <summary>
	/// Written only through SetPos, which first copies the old value into pos_before.
	/// </summary>
	protected Vector2 pos;
	protected Vector2 pos_before;					// 1つ前の座標

	protected bool is_blink = false;		// 明滅させるか
	/// <summary>
	/// Counts frames down; UpdateBlink toggles the colour each time it reaches 0 and then reloads
	/// it with 5.
	/// </summary>
	protected int blink_cnt = 0;			// 明滅管理カウンター


	// ライン変更
	protected int new_line_idx = 0;          // 変更先Lineのインデックス
	/// <summary>
	/// LineChange copies this straight into inner_line_idx, while new_line_idx and new_line_y are
	/// only stored for the LINE_CHANGE hook. line_idx itself is not changed here.
	/// </summary>
	protected int new_inner_line_idx = 0;    // 変更後の並びの中での位置
	protected float new_line_y = 0.0f;       // 変更先Lineの位置

	// ノックバック
	protected BattleCharaBase battle_target = null;    // バトル相手キャラ(バトル終了/ノックバックのとき自身を保管する際に使用する参照)
	/// <summary>
	/// Written by both KnockBack and AfterAttackWait.
	/// </summary>
	protected Vector2 knock_back_start_pos = Vector2.zero;    // ノックバック時に最初の位置を保存

	protected bool is_scale_anim = false;		// スケールアニメさせるか
	protected float scale_size_max = 0.0f;	// 最大スケールサイズ
	protected float scale_accele = 0.0f;		// 加速度
	/// <summary>
	/// Each frame, both axes move toward scale_size_max by scale_accele until they reach it.
	/// </summary>
	protected Vector2 scale_size = Vector2.zero;			// 現在スケールサイズ

	/// <summary>
	/// When true, Update returns before anything runs, including BeforeUpdate and AfterUpdate.
	/// </summary>
	protected bool is_exe_lock;				// ロックフラグ
	protected bool is_anim_lock;			// アニメーションロック
	/// <summary>
	/// Init sets this to false. Go, Home, ForceHome, LineChange, BattleStart and Leave return while
	/// it is false, and Appear returns once it is true.
	/// </summary>
	protected bool is_appear;				// 出現処理を行ったかどうか
	protected bool is_leave;				// 撤退処理を行ってるかどうか

	// ステータス
	protected int id = 0;
	protected int idx = 0;

	protected int line_idx = 0;
	protected int inner_line_idx = 0;
	protected int attribute = 0;
	protected float hp = 0;
	protected float attack = 0;
	protected float defence = 0;
	protected float speed = 0.0f;

	/// <summary>
	/// Filled in Init by casting attribute, so attribute numbers share their values with
	/// AttackEffect.EffectType.
	/// </summary>
	protected AttackEffect.EffectType attack_effect_type = AttackEffect.EffectType.NONE;
	




	// 初期化.
	protected void Init( RectTransform i_rt, RectTransform i_hp_gage, RectTransform[] i_attack_effect_rt, RectTransform i_attribute_rt, int i_id, int i_idx, int i_attribute, int i_line_idx, int i_inner_line_idx, Vector2 i_pos )
	{
		// Needs a non-null i_rt and an i_attack_effect_rt array of at least two entries. The image
		// and animator are the first matching components on i_rt or its children, and either may
		// be null.
		this.rt = i_rt;
		this.image = this.rt.GetComponentInChildren<Image>();
		this.animator = this.rt.GetComponentInChildren<Animator>();
		this.hit_dot = new Vector2[2];

		this.id = i_id;
		this.idx = i_idx;
		this.line_idx = i_line_idx;
		this.attribute = i_attribute;
		this.inner_line_idx = i_inner_line_idx;
		this.start_pos = i_pos;
		this.pos = this.start_pos;

		this.attack_effect_type = (AttackEffect.EffectType)this.attribute;

		this.MakeAttackEffect( i_attack_effect_rt );

		// Resetting both types to NONE keeps the AnimationPlay(WAIT) below from being skipped by
		// its same-type check.
		this.ani_type = this.ani_type_before = AnimationType.NONE;
		this.ChangeAnimator();
		this.AnimationPlay( AnimationType.WAIT );
		
		// target_x is one more than the current x, so ChangeDirection always takes its else branch
		// and makes localScale.x negative.
		this.ChangeDirection( this.rt.anchoredPosition.x + 1.0f );	// 最初は左向きなので右端を起点にしてどちらに向かせるか決める
		// attribute_mark does not exist yet, so SetPos skips it; the mark is positioned explicitly
		// right after it is made.
		this.SetPos( this.pos );

		// The character starts hidden. Requests that check image.enabled, such as Go, Die and
		// Attack, do nothing until it is shown again.
		this.Visible( false );
		this.MakeAttributeMark( i_attribute_rt );
		this.attribute_mark.SetPos( this.pos );

		this.is_exe_lock = false;
		this.is_anim_lock = false;
		this.is_appear = false;

		// Update now polls each frame until a sprite texture is present.
		this.state = State.READY;
	}

	// 解放
	public virtual void Release()
	{
		// Clearing this first turns the guarded request methods into no-ops. rt, image and
		// animator are not destroyed here.
		this.is_initialized = false;
		
		if( this.hp_gage != null )
		{
			this.hp_gage.Release();
			this.hp_gage = null;
		}

		this.ReleaseAttributeMark();
		this.ReleaseAttackEffect();
	}

	// 更新.
	public virtual void Update()
	{
		if( this.is_exe_lock == true )
			return;

		this.BeforeUpdate();

		switch( this.state )
		{
			case State.NONE:
				break;

			case State.READY:
				// Each null check breaks out, so READY is simply retried on the next frame until
				// the sprite and its texture have loaded.
				if( this.image == null )
					break;
				if( this.image.sprite == null )
					break;
				if( this.image.sprite.texture == null )
					break;
				// Sizes the rect to the texture in pixels; a 256x128 texture gives sizeDelta (256,
				// 128).
				this.rt.sizeDelta = new Vector2( image.sprite.texture.width, image.sprite.texture.height );
				this.state = State.INITIALIZED;
				break;

			// 初期化(表示用座標設定等)ここで調整できるようにする
			case State.INITIALIZED:
				// Only one transition happens per frame, so READY to WAIT takes two Update calls,
				// and WaitUpdate first runs on the third.
				this.is_initialized = true;
				this.state = State.WAIT;
				break;

			// 待機中
			case State.WAIT:
				this.WaitUpdate();
				break;

			// 画面に出現
			case State.APPEAR:
				this.AppearUpdate();
				break;

			// 進軍
			case State.GO:
				this.GoUpdate();
				break;

			// 帰還
			case State.HOME:
				this.HomeUpdate();
				break;

			// 強制帰投
			case State.FORCE_HOME:
				this.ForceHomeUpdate();
				break;

			// 位置変更
			case State.LINE_CHANGE:
				this.LineChangeUpdate();
				break;
			
			// バトル開始
			case State.BATTLE_START:
				this.BattleStartUpdate();
				break;

			// 攻撃前
			case State.BEFORE_ATTACK:
				this.BeforeAttackUpdate();
				break;
			
			// 攻撃中
			case State.ATTACK:
				this.AttackUpdate();
				break;

			// 攻撃終了待ち
			case State.ATTACK_WAIT:
				this.AttackWaitUpdate();
				break;

			// ダメージ中.
			case State.DAMAGE:
				this.DamageUpdate();
				break;

			// ノックバック中.
			case State.KNOCK_BACK:
				this.KnockBackUpdate();
				break;

			// 攻撃終了後.
			case State.AFTER_ATTACK:
				this.AfterAttackWaitUpdate();
				break;

			// 戦闘終了.
			case State.BATTLE_END:
				this.BattleEndUpdate();
				break;

			// 死亡中.
			case State.DIE:
				this.DieUpdate();
				break;
			
			// 死亡.
			case State.DEATH:
				break;

			// 撤退.
			case State.LEAVE:
				this.LeaveUpdate();
				break;
		}

		// Runs for every state, including NONE and DEATH.
		this.AfterUpdate();
    }

	// 更新前
	protected virtual void BeforeUpdate()
	{
		// Blinking and scaling are skipped until initialization has finished.
		if( this.state != State.NONE && this.state != State.READY && this.state != State.INITIALIZED )
		{
			this.UpdateBlink();
			this.ScaleAnimationUpdate();
		}
	}
	
	// 出現
	protected virtual void AppearUpdate()
	{
	}

	// 待機中
	protected virtual void WaitUpdate()
	{
	}

	// 進軍
	protected virtual void GoUpdate()
	{
	}

	// 帰還
	protected virtual void HomeUpdate()
	{
	}

	// 強制帰投
	protected virtual void ForceHomeUpdate()
	{
	}
	
	// 位置変更中
	protected virtual void LineChangeUpdate()
	{
	}

	// バトル開始
	protected virtual void BattleStartUpdate()
	{
	}

	// 攻撃前
	protected virtual void BeforeAttackUpdate()
	{
	}
	
	// 攻撃中
	protected virtual void AttackUpdate()
	{
	}

	// 攻撃終了待ち
	protected virtual void AttackWaitUpdate()
	{
	}

	// ダメージ中.
	protected virtual void DamageUpdate()
	{
	}

	// ノックバック中.
	protected virtual void KnockBackUpdate()
	{
	}

	// 攻撃終了後.
	protected virtual void AfterAttackWaitUpdate()
	{
	}
	
	// 戦闘終了.
	protected virtual void BattleEndUpdate()
	{
	}

	// 死亡中.
	protected virtual void DieUpdate()
	{
	}

	// 撤退
	protected virtual void LeaveUpdate()
	{
	}

	// 更新後
	protected virtual void AfterUpdate()
	{
		if( this.hp_gage != null )
		{
			// Pushes the value from GetHp to the gauge every frame, so a subclass override of
			// GetHp decides what the gauge shows.
			this.hp_gage.SetHp( this.GetHp() );
		}
	}


	// 停止
	public void Lock()
	{
		// Also sets is_anim_lock, so UnLock restarts the animator even when AnimationStop was
		// called on its own before Lock.
		this.AnimationStop();
		this.is_exe_lock = true;
	}

	// 再開
	public void UnLock()
	{
		this.AnimationStart();
		this.is_exe_lock = false;
	}


	// アニメーターのパスを取得(オーバーライド必須メソッド)
	protected virtual string GetAnimatorPath()
	{
		// ChangeAnimator passes this path to Resources.Load.
		return string.Empty;
	}

	// アニメーターの設定(リソースの取得等)
	protected void ChangeAnimator()
	{
		if( this.animator == null )
			return;

		string animPath = this.GetAnimatorPath();
		// Instantiate gives each character its own copy of the controller. Unity's
		// Object.Instantiate throws if Resources.Load found nothing at the path.
		this.animator.runtimeAnimatorController = (RuntimeAnimatorController)UnityEngine.Object.Instantiate(
			Resources.Load( animPath )
		);
	}

	// アニメーション名を取得(オーバーライド必須メソッド)
	protected virtual string GetAnimationName( AnimationType a_type )
	{
		return string.Empty;
	}

	// アニメーション再生
	protected void AnimationPlay( AnimationType a_type )
	{
		if( this.animator == null )
			return;

		// Asking for the type that is already playing does not restart it.
		if( this.ani_type == a_type )
			return;

		string aniName = this.GetAnimationName( a_type );
		// An empty name leaves ani_type and the animator unchanged.
		if( aniName == string.Empty )
			return;
		
		this.ani_type_before = this.ani_type;
		this.ani_type = a_type;

		this.animator.enabled = true;
		animator.Play( aniName );
	}

	// アニメーションが終了しているか？
	protected bool IsAnimationEnd( AnimationType i_type )
	{
		string aniName = string.Empty;

		if( this.animator == null )
			return false;

		// Only layer 0 is checked.
		AnimatorStateInfo stateInfo = this.animator.GetCurrentAnimatorStateInfo( 0 );
		
		// 現在のアニメーションを取得
		aniName = this.GetAnimationName( i_type );
		if( aniName == string.Empty )
			return false;
		
		// Compares against the hash of "Base Layer.<name>". normalizedTime 1.3 on that state
		// returns true, and any other current state returns false.
		int stateID = Animator.StringToHash( string.Format( "{0}.{1}", "Base Layer", aniName ) );
		if( stateInfo.fullPathHash == stateID && stateInfo.normalizedTime >= 1.0f )
		{
			return true;
		}

		return false;
	}

	// アニメーション停止
	public void AnimationStop()
	{
		// The is_anim_lock flag keeps repeated stops and starts paired. Speed 0 freezes the
		// current frame without changing which state is playing.
		if( this.is_anim_lock == true )
			return;
		
		if( this.animator == null )
			return;

		this.animator.speed = 0;
		this.is_anim_lock = true;
	}

	// アニメーション再開
	public void AnimationStart()
	{
		if( this.is_anim_lock == false )
			return;
		
		if( this.animator == null )
			return;

		this.animator.speed = 1;
		this.is_anim_lock = false;
	}

	// 画像変更
	public void ChangeImage( string path )
	{
		Sprite sprite = Resources.Load<Sprite>( path );
		// Resources.Load returns null for an unknown path, which leaves the image without a
		// sprite.
		this.image.sprite = sprite;
	}
	
	/// <summary>
	/// A target at a lower x gives a positive scale.x; an equal or higher x gives a negative one.
	/// The magnitude is kept through Mathf.Abs.
	/// </summary>
	protected virtual void ChangeDirection( float target_x )
	{
		Vector3 scale = this.rt.localScale;

		if( target_x < this.rt.anchoredPosition.x )
		{
			// 向きを対象に向かせる
			scale.x = Mathf.Abs( scale.x );
			this.ChangeHitDotDirectionX( true );
		}
		else
		{
			// 向きを対象から離す
			scale.x = Mathf.Abs( scale.x ) * -1;
			this.ChangeHitDotDirectionX( false );
		}

		this.rt.localScale = scale;
	}

	// 明滅アニメーション処理
	protected void UpdateBlink()
	{
		if( this.is_blink == false )
			return;

		this.blink_cnt--;
		if( this.blink_cnt <= 0 )
		{
			// Starting from white with blink_cnt 0, the first frame turns gray, the sixth turns
			// white again, and so on. Only an exact white counts as white, so any other tint
			// becomes white on the next toggle.
			this.blink_cnt = 5;
			if( this.image.color.r == 1.0f && this.image.color.g == 1.0f && this.image.color.b == 1.0f )
			{
				this.image.color = new Vector4( 0.3f, 0.3f, 0.3f, 1.0f );
			}
			else
			{
				this.image.color = new Vector4( 1.0f, 1.0f, 1.0f, 1.0f );
			}
		}
	}

	// スケールアニメーション
	void ScaleAnimationUpdate()
	{
		// Each axis steps toward the target on its own and is clamped so it never overshoots. From
		// 1.0 toward 1.5 with accele 0.2, the steps are 1.2, 1.4 and then 1.5.
		if( this.is_scale_anim == false )
			return;
		
		// Xサイズ変更
		if( this.scale_size_max < this.scale_size.x )
		{
			this.scale_size.x -= this.scale_accele;
			if( this.scale_size_max > this.scale_size.x )
			{
				this.scale_size.x = this.scale_size_max;
			}
		}
		else if( this.scale_size_max > this.scale_size.x )
		{
			this.scale_size.x += this.scale_accele;
			if( this.scale_size_max < this.scale_size.x )
			{
				this.scale_size.x = this.scale_size_max;
			}
		}

		// Yサイズ変更
		if( this.scale_size_max < this.scale_size.y )
		{
			this.scale_size.y -= this.scale_accele;
			if( this.scale_size_max > this.scale_size.y )
			{
				this.scale_size.y = this.scale_size_max;
			}
		}
		else if( this.scale_size_max > this.scale_size.y )
		{
			this.scale_size.y += this.scale_accele;
			if( this.scale_size_max < this.scale_size.y )
			{
				this.scale_size.y = this.scale_size_max;
			}
		}

		// The implicit Vector2-to-Vector3 conversion writes z as 0.
		this.rt.localScale = this.scale_size;

		// The animation ends only when both axes equal the target exactly. With accele 0 and a
		// scale not yet at the target, it never ends.
		if( this.scale_size.x == this.scale_size.y && this.scale_size.x == this.scale_size_max )
		{
			this.is_scale_anim = false;
		}
	}

	// 明滅.
	public void Blink( bool b_blink )
	{
		this.is_blink = b_blink;

		if( this.is_blink )
		{
			// Setting blink_cnt to 0 makes the next UpdateBlink toggle at once; turning blinking
			// off restores white straight away.
			this.blink_cnt = 0;
		}
		else
		{
			this.blink_cnt = 0;
			this.image.color = new Vector4( 1.0f, 1.0f, 1.0f, 1.0f );
		}
	}

	// スケールアニメーション開始.
	public void StartScaleAnimation( float target_size, float accele )
	{
		this.scale_accele = accele;
		// The current localScale, including any negative x from facing, is the starting point.
		this.scale_size = this.rt.localScale;
		this.scale_size_max = target_size;
		this.is_scale_anim = true;
	}

	// 出現.
	public void Appear()
	{
		if( this.is_initialized == false )
			return;
		if( this.is_appear == true )
			return;

		if( this.state == State.APPEAR )
			return;

		// Only WAIT leads to APPEAR; calls made in any other state are ignored.
		if( this.state == State.WAIT )
		{
			// 待機中だったら再度出現できる

			// 出現
			this.seq = 0;
			this.state = State.APPEAR;
		}
	}

	// 撤退
	public void Leave()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		if( this.is_appear == false )
			return;

		if( this.is_leave == true )
			return;

		// Only WAIT leads to LEAVE.
		if( this.state == State.WAIT )
		{
			this.seq = 0;
			this.state = State.LEAVE;
		}
	}

	// 死亡(演出有り)
	public void Die()
	{
		// No state is checked, so Die can interrupt any state, including DEATH.
		if( this.image.enabled == false )
			return;

		if( this.is_initialized == true )
		{
			this.seq = 0;
			this.state = State.DIE;
		}
	}

	// 死亡確定(演出無し)
	public void Death()
	{
		if( this.image.enabled == false )
			return;

		if( this.is_initialized == true )
		{
			// Stops blinking and hides the image before entering DEATH, which runs no hook.
			this.Blink( false );
			this.Visible( false );
			this.seq = 0;
			this.state = State.DEATH;
		}
	}
	
	// 待機状態にする.
	public void Wait()
	{
		if( this.is_initialized == false )
			return;
		
		// 待機
		this.seq = 0;
		this.state = State.WAIT;
	}

	// 進行を開始する.
	public void Go()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		if( this.is_appear == false )
			return;

		// Go is accepted only from these five states.
		if( this.state == State.WAIT || this.state == State.HOME || this.state == State.BATTLE_END || this.state == State.APPEAR || this.state == State.AFTER_ATTACK )
		{
			// 進行開始
			this.seq = 0;
			this.state = State.GO;
		}
	}
	
	// 戻る.
	public void Home()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		if( this.is_appear == false )
			return;

		if( this.state == State.GO || this.state == State.AFTER_ATTACK )
		{
			// 帰還開始
			this.seq = 0;
			this.state = State.HOME;
		}
	}

	// 強制的に戻る.
	public void ForceHome()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		if( this.is_appear == false )
			return;

		// Any other state, FORCE_HOME included, restarts the forced return with seq 0.
		if( this.state == State.DEATH || this.state == State.DIE )
			return;
		
		// 強制帰還開始
		this.seq = 0;
		this.state = State.FORCE_HOME;
	}

	// ライン変更リクエスト.
	public void LineChange( int i_new_line_idx, int i_new_inner_line_idx, float i_new_line_y )
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		if( this.is_appear == false )
			return;
		
		if( this.state == State.WAIT || this.state == State.APPEAR )
		{
			this.new_line_idx = i_new_line_idx;
			this.inner_line_idx = this.new_inner_line_idx = i_new_inner_line_idx;
			this.new_line_y = i_new_line_y;

			this.seq = 0;
			this.state = State.LINE_CHANGE;
		}
	}
	

	// バトルに参加.
	public virtual void BattleStart( BattleCharaBase target )
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		if( this.is_appear == false )
			return;

		// No state is checked, and target may be null.
		this.battle_target = target;
		this.seq = 0;
		this.state = State.BATTLE_START;
	}

	// 戦闘待機中
	public virtual void BattleWait()
	{
		// Both BattleWait and Attack accept only BATTLE_START, so they are alternative next steps
		// from that state.
		if( this.state != State.BATTLE_START )
			return;

		this.seq = 0;
		this.state = State.BATTLE_WAIT;
	}

	// 攻撃開始.
	public virtual void Attack()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		if( this.state != State.BATTLE_START )
			return;
		
		this.seq = 0;
		this.state = State.ATTACK;
	}

	// 攻撃終了待機
	public virtual void AttackWait()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;

		if( this.state == State.ATTACK )
		{
			this.seq = 0;
			this.state = State.ATTACK_WAIT;
		}
	}

	// ダメージ.
	public virtual void Damage()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;
		// Damage is accepted only while in BATTLE_WAIT.
		if( this.state != State.BATTLE_WAIT )
			return;
		
		this.seq = 0;
		this.state = State.DAMAGE;
	}

	// ノックバック.
	public virtual void KnockBack()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;

		// Stores the starting point for the KNOCK_BACK hook.
		this.knock_back_start_pos = this.GetPos();
		this.seq = 0;
		this.state = State.KNOCK_BACK;
	}

	// 攻撃終了後待機
	public virtual void AfterAttackWait()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;

		this.knock_back_start_pos = this.GetPos();
		this.seq = 0;
		this.state = State.AFTER_ATTACK;
	}
	
	// 戦闘終了.
	public virtual void BattleEnd()
	{
		if( this.is_initialized == false )
			return;
		if( this.image.enabled == false )
			return;

		// Clears the opponent reference set by BattleStart or SetBattleTarget.
		this.battle_target = null;
		this.seq = 0;
		this.state = State.BATTLE_END;
	}

	// 初期化完了か.
	public bool IsInitialized()
	{
		return this.is_initialized;
	}
	
	// ゲームオブジェクトを取得.
	public GameObject GetGameObject()
	{
		return this.rt.gameObject;
	}

	// 状態を取得.
	public BattleCharaBase.State GetState()
	{
		return this.state;
	}
	
	// pos設定.
	public void SetPos( Vector2 i_pos )
	{
		// pos_before changes on every call, even when the new position equals the old one.
		this.pos_before = this.pos;
		this.pos = i_pos;

		if(this.rt != null)
		{
			this.rt.anchoredPosition = this.pos;
		}

		if( this.attribute_mark != null )
		{
			this.attribute_mark.SetPos( this.pos );
		}

		if(this.hp_gage != null)
		{
			// A BattleServent's gauge sits at pos. Others add the image's own y offset, so pos
			// (100, 50) with an image y of 80 puts the gauge at (100, 130).
			if(this is BattleServent)
			{
				this.hp_gage.SetPos(this.GetPos());
			}
			else
			{
				this.hp_gage.SetPos(this.GetPos() + new Vector2(0, this.image.GetComponent<RectTransform>().anchoredPosition.y));
			}
		}
	}

	// pos取得.
	public Vector2 GetPos()
	{
		return this.pos;
	}

	// 1つ前のpos取得.
	public Vector2 GetBeforePos()
	{
		return this.pos_before;
	}

	// 描画.
	public void Visible( bool is_show )
	{
		if( this.image != null )
		{
			// The gauge follows the image's visibility only when an image exists.
			this.image.enabled = is_show;

			if( this.hp_gage != null )
			{
				this.hp_gage.SetActive( is_show );
			}
		}
	}

	// 描画されているかどうか
	public bool IsVisible()
	{
		if( this.image != null )
		{
			return this.image.enabled;
		}

		return false;
	}


	// 横方向のスケールを取得
	public float GetScaleX()
	{
		// Returns 0 when rt is null; otherwise the sign shows the facing set by ChangeDirection.
		if( this.rt == null )
			return 0;

		return this.rt.localScale.x;
	}

	// 管理リストのインデックスを設定.
	public void SetSiblingIndex( int idx )
	{
		this.rt.SetSiblingIndex( idx );

		if( this.attribute_mark != null )
		{
			this.attribute_mark.SetSiblingIndex( idx );
		}
	}



	// 明滅中かどうか
	public bool IsBlink()
	{
		return this.is_blink;
	}

	// 大きさ変更中かどうか
	public bool IsScaleAnimation()
	{
		return this.is_scale_anim;
	}

	// 出現処理を行ったかどうか
	public bool IsAppear()
	{
		return this.is_appear;
	}

	// 撤退処理中かどうか
	public bool IsLeave()
	{
		return this.is_leave;
	}
	
	// ID取得.
	public int GetId()
	{
		return this.id;
	}

	// インデックス取得.
	public int GetIdx()
	{
		return this.idx;
	}
	
	// ラインインデックス取得.
	public int GetLineIdx()
	{
		return this.line_idx;
	}

	// バトル相手のキャラ取得.
	public BattleCharaBase GetBattleTarget()
	{
		return this.battle_target;
	}

	// バトル相手のキャラ設定.
	public void SetBattleTarget( BattleCharaBase i_target_bcb )
	{
		this.battle_target = i_target_bcb;
	}
	
	// hpを設定
	public void SetHp( float i_hp )
	{
		this.hp = i_hp;
	}

	// hpを取得
	public virtual float GetHp()
	{
		return this.hp;
	}

	// hpを加算
	public void AddHp( float i_hp )
	{
		// No clamping is done, so a negative i_hp lowers hp and the result can go below zero.
		this.hp += i_hp;
	}

	// 攻撃を設定
	public void SetAttack( float i_attack )
	{
		this.attack = i_attack;
	}

	// 攻撃取得
	public virtual float GetAttack()
	{
		return this.attack;
	}
	
	// 防御設定
	public void SetDefence( float i_defence )
	{
		this.defence = i_defence;
	}

	// 防御取得
	public virtual float GetDefence()
	{
		return this.defence;
	}

	// 速度設定
	public void SetSpeed( float i_speed )
	{
		this.speed = i_speed;
	}

	// 速度取得
	public virtual float GetSpeed()
	{
		return this.speed;
	}

	// 攻撃確率取得
	public virtual float GetAttackRate()
	{
		// The base class returns 0; subclasses supply the real rate.
		return 0.0f;
	}

	// 属性取得
	public int GetAttribute()
	{
		return this.attribute;
	}


	// 属性マークの生成
	protected void MakeAttributeMark( RectTransform i_parent_rt )
	{
		this.attribute_mark = new AttributeMark();
		this.attribute_mark.Init( i_parent_rt, this.attribute );
	}

	// 属性マークの破棄
	protected void ReleaseAttributeMark()
	{
		if( this.attribute_mark != null )
		{
			GameObject.Destroy( this.attribute_mark.GetTransform().gameObject );
			this.attribute_mark = null;
		}
	}

	// 攻撃エフェクトの生成
	protected void MakeAttackEffect( RectTransform[] i_parent_rt )
	{
		this.attack_effect_back = new AttackEffect();
		// Entry 0 of the array parents the back effect and entry 1 the front effect.
		this.attack_effect_back.Init( i_parent_rt[0] );

		this.attack_effect = new AttackEffect();
		this.attack_effect.Init( i_parent_rt[1] );
	}

	// 攻撃エフェクトの破棄
	protected void ReleaseAttackEffect()
	{
		if( this.attack_effect != null )
		{
			// Destroys each effect's GameObject and drops the reference, so calling this twice is
			// harmless.
			GameObject.Destroy( this.attack_effect.GetTransform().gameObject );
			this.attack_effect = null;
		}

		if( this.attack_effect_back != null )
		{
			GameObject.Destroy( this.attack_effect_back.GetTransform().gameObject );
			this.attack_effect_back = null;
		}
	}


	// キー文字列を取得.
	public override string GetKeyName()
	{
		return "BattleCharaBase";
	}


	// 当たり判定.
	public override bool IsHit( Vector2 world_point )
	{
		// A character with no image, or a hidden one, is never hit; otherwise the base class test
		// decides.
		if( this.image == null )
			return false;

		if( this.image.enabled == false )
			return false;

		return base.IsHit( world_point );
	}

	// 足で舞ってるエフェクト生成
	public void MakePlayDustEffect() {
		EffectObject effObj = EffectManager.GetInstance().MakeEffect(3,EffectManager.EffectType.DUST,1,Color.white,true);

		// The position is reset to zero and then set through SetPos to the character's current
		// anchoredPosition, which SetPos keeps equal to pos.
		effObj.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		effObj.SetLoopCount(1);
		effObj.SetScale(0.5f);
		
		Vector2 pos = this.rt.anchoredPosition;
		
		effObj.SetPos(pos);
		effObj.Play();
	}

	// 足で舞ってるエフェクト生成
	public void MakeBossPlayDustEffect() {
		EffectObject effObj = EffectManager.GetInstance().MakeEffect(3,EffectManager.EffectType.DUST,1,Color.white,true);

		effObj.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		effObj.SetLoopCount(1);
		effObj.SetScale(0.5f);
		
		Vector2 pos;
		// Random.Range with floats includes both ends. With the character at (400, 300) and a
		// random 100, the dust appears at (500, 44).
		float rand_range_x = Random.Range(-288f,288f);
		
		pos = this.rt.anchoredPosition;
		pos.y -= 256;
		pos.x += rand_range_x;
		
		
		effObj.SetPos(pos);
		effObj.Play();
	}
}
