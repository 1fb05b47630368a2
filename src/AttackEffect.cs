/*
 * Wraps one UI attack animation. Init builds it from the AttackEffect prefab under a parent and
 * hides it. Play positions it and starts the animator state named for an EffectType from time
 * zero. Callers then poll IsAnimationEnd with the same type to learn when it has finished, and
 * call Stop. Init must run before any other method, because every other member reads the fields it
 * fills.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttackEffect
{
	public enum EffectType {
		NONE = 0,
		BLUE_TWISTER,
		EXPLOSION,
		GREEN_SLASH,
		RED_FLAME,
		PURPLE_KAMINARI,
		HIT,
		ENEMY_SLASH,
		DARK_FLASH,
	};

	//-------------------------
	// 初期化
	public void Init(RectTransform parent_rt)
	{
		// Prefabからアニメーションのオブジェクトを生成
		GameObject prefab = Resources.Load( "Prefab/AttackEffect" ) as GameObject;
		GameObject obj = GameObject.Instantiate( prefab );
		obj.name = string.Format( "attack_effect" );

		rt = obj.GetComponent<RectTransform>();

		// Parentを設定
		rt.SetParent( parent_rt, false );

		//アニメーション生成
		animator = obj.GetComponentInChildren<Animator>();
		// The controller is cloned so each effect instance runs its own copy instead of sharing
		// the loaded asset.
		animator.runtimeAnimatorController = (RuntimeAnimatorController)Object.Instantiate( Resources.Load( "Animation/Effects/Attack/Attack" ) );
		img = rt.GetComponentInChildren<Image>();

		// Both start disabled so nothing shows or animates until Play.
		animator.enabled = false;
		img.enabled		 = false;
	}


	//-------------------------
	// 更新処理
	public void Play(EffectType e_type, Vector2 pos)
	{
		this.type = e_type;
		this.rt.anchoredPosition = pos;
		this.img.enabled	= true;
		this.animator.enabled = true;

		//必ず0で始まることを保障する
		animator.SetTime(0.0);
		animator.Play(GetAnimationName(e_type));
	}

	public void Stop()
	{
		// Only the image is hidden; the animator stays enabled until the next Play.
		if(img != null)
		{
			img.enabled = false;
		}
	}

	public void SetPos(Vector2 pos)
	{
		rt.anchoredPosition = pos;
	}

	/// <summary>
	/// Maps each type to its animator state name. NONE and any value outside the enum give an empty
	/// string, which IsAnimationEnd treats as having no target.
	/// </summary>
	public string GetAnimationName(EffectType e_type)
	{
		switch(e_type)
		{
		case EffectType.BLUE_TWISTER:
			return "blue_twister";
		case EffectType.EXPLOSION:
			return "explosion";
		case EffectType.GREEN_SLASH:
			return "green_slash";
		case EffectType.RED_FLAME:
			return "red_flame";
		case EffectType.PURPLE_KAMINARI:
			return "purple_kaminari";
		case EffectType.HIT:
			return "hit";
		case EffectType.ENEMY_SLASH:
			return "enemy_slash";
		case EffectType.DARK_FLASH:
			return "dark_flash";
		case EffectType.NONE:
			return string.Empty;
		}

		return string.Empty;
	}

	/// <summary>
	/// AttackEffectアニメーションが終了しているかを調べる。
	/// 対象アニメーションではない場合はfalseを返す。
	/// </summary>
	/// <returns></returns>
	public bool IsAnimationEnd(EffectType e_type)
	{
		string animName = string.Empty;
		AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

		animName = GetAnimationName(e_type);
		if(animName == string.Empty)
		{
			return false;
		}
		
		// Builds the full-path hash, e.g. "Base Layer.explosion" for EXPLOSION, to compare with
		// the current state on layer 0.
		int effectID = Animator.StringToHash(string.Format("{0}.{1}", "Base Layer", animName));
		
		//対象ステートと現在のステートを調べ、ステートが終了しているかを取得する
		//プロパティnormalizedTimeの参照先はステート遷移とステートになるらしい。
		//なので以下の一つ目の条件は2アニメーションを遷移できる場合に意味を持つ
		if( stateInfo.fullPathHash == effectID
			&& stateInfo.normalizedTime >= 1.0f )
		{
			Debug.Log("anim : " + stateInfo.normalizedTime);
			return true;
		}
		
		return false;
	}

	public RectTransform GetTransform()
	{
		return rt;
	}

	RectTransform	rt;
	Animator		animator;
	Image			img;
	EffectType		type;
}
