/*
 * Drives one mine slot's UI object: Update runs a per-frame state machine that slides the child
 * image named Mine into view, swaps its attribute, or removes it. Init must run first, since it
 * finds that child and the RectTransforms that Update moves. In starts the rise from the child's
 * prefab position up to y 0. A few frames after Out, MineManager draws a replacement, and the
 * saved slot, the icon and the object are cleared. Damage accumulates in fractions through
 * AddDamage, and UpdateHpScale shrinks the mine and calls Out at zero hp.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MineObject : MonoBehaviour
{
	private const float IN_OUT_SPEED = 0.01f;
	private const float MIN_SCALE = 0.5f;

	/// <summary>
	/// Slot index, -1 until Init; it keys the saved AppearMineIds entry, the icon and the touch
	/// callback.
	/// </summary>
	private int idx = -1;
	private RectTransform rt;
	private RectTransform child_rt;
	private Image img;
	/// <summary>
	/// init_pos is the child's prefab position, where it starts hidden; work_pos is the position
	/// being animated.
	/// </summary>
	private Vector2 init_pos = Vector2.zero;
	private Vector2 work_pos = Vector2.zero;
	private State state;
	private int id;
	private int attribute;
	private int hp;
	private int max_hp;
	/// <summary>
	/// Fractional damage not yet taken off hp; see AddDamage.
	/// </summary>
	private float damage_sum;
	/// <summary>
	/// Set through MineManager.MakeImprovementArray; ChangeOutStart and ChangeInStart do nothing
	/// unless it is true.
	/// </summary>
	private bool is_change;
	private int change_attribute;
	private bool is_exe_stop = false;
	private TouchMine touchMine;

	/// <summary>
	/// A mine's attribute: its id, the 1-based index of its colour in Define.attrNameTbl (FIRE is
	/// BLUE ... LIGHT is VIOLET, as the sounds ServentChara plays for them tell); NONE is no colour.
	/// </summary>
	public enum Attribute
	{
		NONE,
		FIRE,
		WATER,
		EARTH,
		WIND,
		LIGHT,
	}

	/// <summary>
	/// Several states advance with state++, so IN_START, IN, IN_END, then OUT_START, OUT, OUT_END,
	/// then CHANGE_OUT_START, CHANGE_OUT, and CHANGE_IN_START, CHANGE_IN, CHANGE_IN_END must keep
	/// this order.
	/// </summary>
	public enum State
	{
		NONE,

		IN_START,
		IN,
		IN_END,

		OUT_START,
		OUT,
		OUT_END,

		CHANGE_OUT_START,
		CHANGE_OUT,
		CHANGE_STATUS,
		CHANGE_OUT_END,

		CHANGE_IN_START,
		CHANGE_IN,
		CHANGE_IN_END,

		WORKING,
	}

	/**
	 * 停止
	 */
	public void ExeStop()
	{
		// Turning raycastTarget off lets touches pass through, and Update returns early while
		// stopped, which freezes any animation.
		if (is_exe_stop == false) {
			if (img != null) {
				img.raycastTarget = false;
			}
			is_exe_stop = true;
		}
	}


	/**
	 * 開始
	 */
	public void ExeStart()
	{
		if (is_exe_stop == true) {
			if (img != null) {
				img.raycastTarget = true;
			}
			is_exe_stop = false;
		}
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
		if (is_exe_stop == true) {
			return;
		}

		switch (state)
		{
			case State.NONE:
				{
					break;
				}

				//生成開始
			case State.IN_START:
				{
					// The root's Image and Mask are switched on for the slide, so the Mask clips
					// the child while it moves.
					this.GetComponent<Image>().enabled = true;
					this.GetComponent<Mask>().enabled = true;

					this.work_pos = this.init_pos;
					this.state ++;
					break;
				}

				//こっちに向かって伸びていく
			case State.IN:
				{
					// Each frame adds a thirtieth of -init_pos.y, with up to 2 units of sideways
					// jitter. For example, an init_pos.y of -90 rises 3 per frame and reaches 0
					// after 30 frames. If init_pos.y is 0 or above, the first frame already passes
					// the test.
					if (this.work_pos.y >= 0)
					{
						this.work_pos = this.init_pos;
						this.work_pos.y = 0;
						this.state ++;
					}
					else
					{
						this.work_pos.x = this.init_pos.x + UnityEngine.Random.Range(-2f, 2f);
						this.work_pos.y += this.init_pos.y * -1f / 30f;
					}

					this.child_rt.anchoredPosition = this.work_pos;
					break;
				}

				//地雷生成完了
			case State.IN_END:
				{
					this.GetComponent<Image>().enabled = false;
					this.GetComponent<Mask>().enabled = false;
					this.state = State.NONE;

					break;
				}

				//開始
			case State.OUT_START:
				{
					// OUT_START and OUT only advance one state per frame, so removal happens on
					// the third Update after Out.
					this.state ++;
					break;
				}

				//崩れていく
			case State.OUT:
				{
					this.state ++;
					break;
				}

				//破壊されました
			case State.OUT_END:
				{
					//次の地雷を抽選
					MineManager.MineLotteryAppear();

					//地雷を消去
					SuspendParam param = UserParameter.Instance.GetSuspendParameter();
					// The lottery above ran before Destroy, which is itself deferred. This mine
					// therefore still counted toward the caps, and its slot was still taken when
					// the replacement was drawn.
					param.AppearMineIds[idx] = (int)HaremMapObject.ID.NONE;
					MineManager.ReleaseIcon(idx);
					GameObject.Destroy(this.gameObject);
					// Setting NONE keeps this case from running again before the object is gone.
					this.state = State.NONE;
					break;
				}

			case State.CHANGE_OUT_START:
				{
					this.GetComponent<Image>().enabled = true;
					this.GetComponent<Mask>().enabled = true;
					
					this.work_pos = Vector2.zero;
					this.state ++;
					break;
				}

			case State.CHANGE_OUT:
				{
					// The rise in reverse: starting from y 0, each frame adds init_pos.y/30 until
					// y reaches init_pos.y, which is -3 per frame for an init_pos.y of -90.
					if (this.work_pos.y <= this.init_pos.y)
					{
						this.work_pos = this.init_pos;

						this.state = State.CHANGE_STATUS;
					}
					else
					{
						this.work_pos.x = this.init_pos.x + UnityEngine.Random.Range(-2f, 2f);
						this.work_pos.y += this.init_pos.y  / 30f;
					}
					
					this.child_rt.anchoredPosition = this.work_pos;
					break;
				}

			case State.CHANGE_STATUS:
				{
					// While the child is hidden, the damage scale is reset and sprite, icon, id
					// and attribute take change_attribute. hp is refilled and pending damage is
					// dropped. The mine then waits at CHANGE_OUT_END until ChangeInStart.
					this.child_rt.localScale = Vector2.one;
					this.ChangeImage(this.change_attribute);
					MineManager.ChangeIconImage(this.idx, this.change_attribute);

					id        = this.change_attribute;
					this.attribute = this.id;
					this.hp = this.max_hp;
					this.damage_sum = 0;

					this.state = State.CHANGE_OUT_END;
					break;
				}

			case State.CHANGE_OUT_END:
				{
					break;
				}

			case State.CHANGE_IN_START:
				{
					this.GetComponent<Image>().enabled = true;
					this.GetComponent<Mask>().enabled = true;

					this.work_pos = this.init_pos;
					this.state ++;
					break;
				}


			case State.CHANGE_IN:
				{
					if (this.work_pos.y >= 0)
					{
						this.work_pos = this.init_pos;
						this.work_pos.y = 0;
						this.state ++;
					}
					else
					{
						this.work_pos.x = this.init_pos.x + UnityEngine.Random.Range(-2f, 2f);
						this.work_pos.y += this.init_pos.y * -1f / 30f;
					}

					this.child_rt.anchoredPosition = this.work_pos;
					break;
				}

			// CHANGE_IN_END and WORKING hold still; unlike IN_END, CHANGE_IN_END leaves the root
			// Image and Mask enabled.
			case State.CHANGE_IN_END:
				{
					break;
				}

			case State.WORKING:
				{
					break;
				}
		}
	}

	/**
	 * 地雷初期化
	 */
	public void Init(int i_id, int i_idx, bool is_force_in_end, TouchMine touch_mine = null)
	{
		// Returns before any setup when the map parameters are missing.
		DataBase.MstMapParam mmp = Parameter.Instance.GetMapParam(1, UserParameter.Instance.GetEntry().island_id);
		if (mmp == null)
		{
			return;
		}

		//必要なコンポーネントを取得
		this.rt = this.GetComponent<RectTransform>();
		foreach (RectTransform child in this.transform)
		{
			// The animated child must be named Mine. The root RectTransform supplies GetPos, while
			// the child carries the sprite and the animation.
			if (child.name == "Mine")
			{
				this.child_rt = child;
				break;
			}
		}

		this.img = this.child_rt.GetComponent<Image>();

		//初期化
		this.idx = i_idx;
		id = i_id;
		attribute = id;
		hp = max_hp = mmp.mine_hp;
		this.img.enabled = true;
		this.init_pos = this.child_rt.anchoredPosition;
		this.ChangeImage(i_id);

		// Without forcing, the mine waits in NONE until In is called. Forcing places the child at
		// y 0 and uses IN_END, which switches off the root Image and Mask on the next Update.
		if (is_force_in_end == false)
		{
			this.state = State.NONE;
		}
		else
		{
			this.child_rt.anchoredPosition = new Vector3(this.init_pos.x, 0);
			this.state = State.IN_END;
		}

		touchMine = touch_mine;
	}

	/**
	 * 画像変更
	 */
	public void ChangeImage(int attribute)
	{
		// Example: attribute 2 loads images/Mine/mine_002.
		string path = string.Format("images/Mine/mine_{0:000}", attribute);
		Sprite sprite = Resources.Load<Sprite>(path);
		this.child_rt.GetComponent<Image>().sprite = sprite;
	}

	/**
	 * 出現開始
	 */
	public void In(bool is_force_in_end = false)
	{
		if (is_force_in_end == false)
		{
			this.state = State.IN_START;
		}
		else
		{
			this.state = State.IN_END;
		}
	}

	/**
	 * 退場開始
	 */
	public void Out()
	{
		this.state = State.OUT_START;
	}

	/**
	 * 作業中状態か
	 */
	public bool IsWorking()
	{
		return (this.state == State.WORKING);
	}

	/**
	 * 状態取得
	 */
	public State GetState()
	{
		return (this.state);
	}

	/**
	 * 状態設定
	 */
	public void SetState(State s)
	{
		this.state = s;
	}

	/**
	 * ID
	 */
	public int GetId()
	{
		return this.id;
	}

	/**
	 * 番号
	 */
	public int GetIdx()
	{
		return this.idx;
	}

	/**
	 * 属性
	 */
	public int GetAttribute()
	{
		return this.attribute;
	}

	/**
	 * HP
	 */
	public int GetHp()
	{
		return(this.hp);
	}
	
	public void SetHp(int i_hp)
	{
		this.hp = i_hp;
		if (this.hp < 0)
		{
			this.hp = 0;
		}
	}
	
	public Vector2 GetPos()
	{
		return this.rt.anchoredPosition;
	}

	public void debug_button()
	{
		GameObject.Destroy(this.gameObject);
	}

	/// <summary>
	/// Passes id and slot to the callback given in Init; MineManager's callback stores them as the
	/// last touch.
	/// </summary>
	public void ObjTouch()
	{
		if (touchMine != null)
		{
			touchMine(id, idx);
		}
	}
	
	public void UpdateHpScale()
	{
		Vector3 s;
		if (this.hp <= 0)
		{
			s = this.child_rt.localScale;
			// Scale runs linearly from 1 at full hp down to MIN_SCALE 0.5 at 0; for example, hp 5
			// of 10 gives 5/10 × 0.5 + 0.5 = 0.75. At 0 hp, a dust effect plays at the mine's
			// position and Out starts the removal.
			s.x = s.y = (float)this.hp / (float)this.max_hp * MIN_SCALE + MIN_SCALE;
			EffectObject ef = EffectManager.GetInstance().MakeEffect(2, EffectManager.EffectType.DUST, 1, new Color(0.8f, 0.72156864f, 0.6392157f), true);
			ef.SetPos(this.rt.anchoredPosition);
			ef.SetScale(0.75f);
			ef.Play();
			this.Out();
		}
		else
		{
			s = this.child_rt.localScale;
			s.x = s.y = (float)this.hp / (float)this.max_hp * MIN_SCALE + MIN_SCALE;
		}

		this.child_rt.localScale = s;
	}
	
	/**
	 * ダメージ
	 */
	public int AddDamage(float value, bool is_effect = false)
	{
		// Returns -1 if hp is already 0, otherwise the whole points removed by this call.
		// Fractions carry over: three hits of 0.4 give 0.4, 0.8, then 1.2, which takes 1 hp and
		// keeps 0.2. hp is clamped at 0 even when more is removed.
		int ret = 0;
		
		if (this.hp <= 0)
		{
			return -1;
		}
		
		damage_sum += value;

		if (damage_sum >= 1f)
		{
			ret = (int)(damage_sum / 1f);
			damage_sum -= ret;

			this.hp -= ret;

			if (this.hp <= 0)
			{
				this.hp = 0;
			}
		}

		return(ret);
	}

	/**
	 * ロック状態か
	 */
	public bool IsChange()
	{
		return(is_change);
	}

	public void ChangeLock()
	{
		is_change = true;
	}
	public void ChangeUnlock()
	{
		is_change = false;
	}

	/**
	 * 七変化地雷
	 */
	public void ChangeOutStart(int new_attribute)
	{
		// Only mines locked through MakeImprovementArray start the swap; change_attribute is
		// applied later, in CHANGE_STATUS.
		if (this.IsChange() == false)
		{
			return;
		}

		change_attribute = new_attribute;
		this.state = State.CHANGE_OUT_START;
	}

	public void ChangeInStart()
	{
		if (this.IsChange() == false)
		{
			return;
		}

		this.state = State.CHANGE_IN_START;
	}
}
