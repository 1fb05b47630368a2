/*
 * Drives a boss enemy through the BattleCharaBase state updates: it drops in from above, then
 * loops through its boss action table, waiting and jumping sideways while rotating a four-slot
 * barrier. Init must run first. LineSet and TreasureInit must supply the lines and chest anchor
 * before the boss dies, because the death sequence spawns treasure boxes on those lines and turns
 * them into chests. barrierStatus is shared with BossBarrier: 1 is closed, 0 is open, and -1 marks
 * a weak slot that CheckBarrier still treats as blocked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleBoss : BattleCharaBase
{
	//==================================
	//ボスが出現するか
	public bool IsAppearLanding()
	{
		return is_appear_landing;
	}

	//---------------------------------------
	// 初期化
	public void Init(
		RectTransform i_rt,	//このキャラのＲＴ
		RectTransform i_hp_gage_rt,
		RectTransform[] i_attack_effect_rt,
		RectTransform i_attribute_rt,
		DataBase.MstBoss i_mst_boss,//モンスターのマスタ
		Vector2 i_pos,
		Transform root_obj
		)
	{
		mst_boss = i_mst_boss;

		//パラメータ適用
		SetHp(mst_boss.hp);
		SetAttack(mst_boss.atk);
		SetDefence(mst_boss.def);
		rootObj = root_obj;

		mstBossAction = Parameter.Instance.GetBossActionAll(mst_boss.boss_id);

		mstBossBonus = Parameter.Instance.GetBossBonusAll(mst_boss.boss_id);

		getItemCount = 0;
		// Rolls each bonus once. Percent 100 is always kept; otherwise Random.Range(0, 100) gives
		// 0 to 99 and the bonus is kept when below percent, so percent 30 keeps it 30 times in
		// 100. getItemCount counts the kept bonuses, which become the death sequence's treasure
		// boxes.
		foreach(DataBase.MstBossBonus bonus in mstBossBonus)
		{
			if(bonus.percent != 100){
				int cnt = Random.Range( 0, 100 );
				if( cnt >= bonus.percent ) continue;
			}
			mstBossBonus2.Add(bonus);
			getItemCount++;
		}

		Init(
			i_rt,
			i_hp_gage_rt,
			i_attack_effect_rt,
			i_attribute_rt,
			mst_boss.boss_id,
			0,
			mst_boss.attribute,
			0,
			0,
			i_pos
		);

		//バリア
		bossBarrier = BossBarrier.MakeBarrier(rt, root_obj);

		image.enabled = true;


		RectTransform mask = rt.Find( "Mask" ).GetComponent<RectTransform>();
		image = mask.Find( "Image" ).GetComponent<Image>();
		img_rt = image.GetComponent<RectTransform>();

		ChangeImage( string.Format( "images/Defence/Boss/boss_{0:000}_{1}", mst_boss.img_id, Define.attrNameTbl[attribute - 1] ) );

		ChangeDirection(rt.anchoredPosition.x - 1);
		attribute_mark.SetScale(new Vector2(4, 3));
		attribute_mark.SetPosOffset( new Vector2( 0, -256 ) );
		attribute_mark.SetVisible(true);

		weakPoint = mst_boss.weak;

		barrierStatus[0] = 1;
		barrierStatus[1] = 1;
		barrierStatus[2] = 1;
		barrierStatus[3] = 1;
		// Starting at the master weak slot, weak_num slots wrap around the four sides: weak 3 with
		// weak_num 2 marks slots 3 and 0 as -1, and they stay blocked until landing opens them.
		for (int i = 0; i < mst_boss.weak_num; i++) {
			barrierStatus[(weakPoint + i) % 4] = -1;
		}
		bossBarrier.barrierSet(barrierStatus);
		damageFlag = false;

		Visible(true);
		SetPos(start_pos + ofsPos);
		// The first SetPos places the boss at ground level. With the mark's Y frozen, the second
		// lifts the boss by AFTER_BASE_LINE_UP_DISTANCE while the mark keeps its ground-level Y.
		attribute_mark.SetDontYset(true);

		SetPos(start_pos + ofsPos + new Vector2(0, AFTER_BASE_LINE_UP_DISTANCE));

		attribute_mark.SetDontYset(false);
	}

	//解放処理
	public override void Release( )
	{
		base.Release();
		bossBarrier.releaseWeakPoint();
	}

	//ライン情報をセット
	public void LineSet(RectTransform[] lines_list)
	{
		linesList = lines_list;
	}

	//宝箱の出現位置をセット
	public void TreasureInit(RectTransform ancher)
	{
		treasureAncher = ancher;
	}

	//================================
	//更新処理
	protected override void BeforeUpdate()
	{
		base.BeforeUpdate();
	}

	protected override void AppearUpdate()
	{
		// Step 1 drops the boss 100 per frame, so the 2000 lift lands in about 20 frames. Landing
		// snaps the boss to the ground and jumps to 99, which resets the action cursor, shows the
		// barrier and opens the weak slots. seq then passes 99 and no case runs again.
		switch (seq)
		{
		case 0:
			is_appear = true;
			ChangeDirection(pos.x - 1);
			AnimationPlay(AnimationType.WAIT);
			Visible(true);
			attribute_mark.SetDontYset(true);
			SetPos( start_pos + ofsPos + new Vector2( 0, AFTER_BASE_LINE_UP_DISTANCE ) );
			seq++;

			break;
		case 1:
				SetPos(GetPos() + new Vector2(0, -100));
			if (pos.y <= start_pos.y + ofsPos.y)
			{
				SoundManager.Instance.playSE( SoundDefine.SE_BOSS_JUMP );
				is_appear_landing = true;
				attribute_mark.SetDontYset(false);
				SetPos(start_pos + ofsPos);
				seq = 99;
			}
			break;

		case 99:
			bossActionInit();
			bossBarrier.barrierApear();

			for(int i = 0 ; i < 4 ; i++)
			{
				if(barrierStatus[i] == -1)
				{
					barrierStatus[i] = 0;
				}
			}
			seq++;

			break;
		}
	}

	protected override void WaitUpdate() {
	    state = BattleCharaBase.State.BEFORE_ATTACK;
	}

	protected override void GoUpdate()
	{
		// Follows a jump arc set up by setBossAction. vSpeed falls by one per frame, and an even
		// action time gets one extra flat frame from moveWait, so the arc ends at its start height
		// after exactly actionTimer frames. For time 10, Y steps +4,+3,+2,+1,0,0,-1,-2,-3,-4.
		pos.x -= hSpeed;
		pos.y += vSpeed;

		if(vSpeed == 0)
		{
			moveWait--;
			if(moveWait >= 0)
			{
				SetPos(pos);
				// The held frame counts the timer down itself, because updateBossAction is skipped
				// here.
				actionTimer--;
				return;
			}
		}

		vSpeed--;
		SetPos(pos);
		updateBossAction();
	}

	protected override void HomeUpdate() {}
	protected override void LineChangeUpdate() {}
	protected override void BattleStartUpdate() {}

	protected override void BeforeAttackUpdate()
	{
		updateBossAction();
	}

	protected override void AttackUpdate() {}
	protected override void DamageUpdate() {}
	protected override void KnockBackUpdate() {}
	protected override void BattleEndUpdate() {}

	protected override void DieUpdate()
	{
		attribute_mark.SetDontYset(true);
		switch (seq)
		{
		case 0:
			bossBarrier.barrierClear();
			seq++;
			break;
		case 1:
			if(bossBarrier.isErase())
			{
				MakeBossPlayDustEffect();
				MakeBossPlayDustEffect();
				MakeBossPlayDustEffect();
				MakeBossPlayDustEffect();
				MakeBossPlayDustEffect();
				treasureCount = 0;
				treasureTimer = 0;

				// With no items, the spawn interval is never reached. Otherwise 140 frames are
				// split among the boxes in whole frames, e.g. 3 items give one box every 46
				// frames.
				if(getItemCount == 0)
				{
					treasureTimerMax = 999999;
				}
				else
				{
					//この辺のパラメータ調整は適当
					treasureTimerMax = 140 / getItemCount;
				}

				seq++;
			}
			break;
		case 2:
			float x = Random.Range(-20f, 20f);

			Vector2 anc = img_rt.anchoredPosition;
			anc.x = x;
			// The image sinks by a 150th of its height each frame, so starting from Y 0 it passes
			// -height after about 150 frames, just after the last box is spawned at up to 140
			// frames.
			anc.y -= img_rt.sizeDelta.y / 150;
			img_rt.anchoredPosition = anc;

			MakeBossPlayDustEffect();
			MakeBossPlayDustEffect();
			treasureTimer++;
			if(treasureTimer >= treasureTimerMax)
			{
				treasureTimer = 0;
				Vector2 spawn = new Vector2();
				// Boxes land on one of the first four lines in Y, and 100 to 379 units left or
				// right of the boss in X.
				spawn.y = linesList[Random.Range(0, 4)].anchoredPosition.y;
				spawn.x = Random.Range(100, 380);
				if(Random.Range(0, 2) == 0)
				{
					spawn.x = -spawn.x;
				}
				spawn.x += pos.x;

				if(treasureCount < getItemCount)
				{
					bossTreasureBox[treasureCount] = BossTreasureBox.MakeBossTreasureBox(treasureAncher, rt.anchoredPosition, spawn, mstBossBonus2[treasureCount]);
					treasureCount++;
				}
				
			}

			if(anc.y < -img_rt.sizeDelta.y)
			{
				// Once the image has sunk, every spawned box becomes a chest at its own position,
				// keyed 1000 plus its index.
				for(int i = 0 ; i < treasureCount ; i++)
				{
					var bonus = bossTreasureBox[i].getGetBonus();
					ChestManager.Instance.MakeChest(3, bonus.treasure_box + 1, bonus.bonus_id, 1000 + i, bossTreasureBox[i].GetPos());
				}
				waitTimer = 0;
				seq++;
			}
			break;
		case 3:
			// The boxes are destroyed on the third frame of this step, after the chests exist.
			waitTimer++;
			//少し待つ
			if(waitTimer > 2)
			{
				for(int i = 0 ; i < treasureCount ; i++)
				{
					bossTreasureBox[i].destroyMine();
				}
				seq = 99;
			}
			break;
		case 99:
			Death();
			break;
		}
	}

	protected override void LeaveUpdate() { }
	protected override void AfterUpdate() { }

	/// <summary>
	/// Hits are ignored before initialisation, while the image is disabled, or once dying. A
	/// matching attribute takes the target's full attack; otherwise defence is subtracted and
	/// clamped at 0, so attack 50 against defence 20 removes 30 hp.
	/// </summary>
	public override void Damage()
	{
		if (!is_initialized) {
			return;
		}
		if (!image.enabled) {
			return;
		}

		if (state == State.DIE) {
			return;
		}

		SoundManager.Instance.playSE( SoundDefine.SE_BATTLE_DAMAGE );

		float damage;
		if (GetAttribute() == battle_target.GetAttribute()) {
			damage = battle_target.GetAttack();
		} else {
			damage = battle_target.GetAttack() - GetDefence();
		}

		if (damage < 0) {
			damage = 0;
		}

		hp -= damage;
		if (hp <= 0) {
			hp = 0;
			img_rt.GetComponent<Image>().color = new Color(1, 1, 1, 1);
			SoundManager.Instance.playVOICE( 0, SoundManager.Instance.GetVoiceClipId(battle_target.GetId()) + 5, 0 );

			Die();

		} else {
			damageFlag = true;
			damageCount = 0;
		}

	}

	public override string GetKeyName()
	{
		return "BattleBoss";
	}

	/// <summary>
	/// Only an open slot (0) lets a hit through on that line; both 1 and -1 report a barrier.
	/// </summary>
	public bool CheckBarrier(int lineNo)
	{
		if(barrierStatus[lineNo] == 0)
		{
			return false;
		}
		return true;
	}


	private void updateBossAction()
	{

		switch (actionId) {
		case AI_WAIT:
		case AI_MOVE:
			actionTimer--;
			if (actionTimer <= 0) {
				if (actionId == AI_MOVE)
				{
					for(int i = 0 ; i < 4 ; i++)
					{
						barrierStatus[i] = 1;
					}
					// The weak slot turns back by rotate, wrapping on four: weak 1 with rotate 2
					// gives 3. The new weak slots open at once as 0.
					weakPoint = (weakPoint + 4 - rotate) % 4;
					for (int i = 0; i < mst_boss.weak_num; i++) {
						barrierStatus[(weakPoint + i) % 4] = 0;
					}
					SoundManager.Instance.playSE( SoundDefine.SE_BOSS_JUMP );
				}
				nextBossAction();
			}
			break;
		}

		//タメージ演出
		if (actionId == AI_WAIT && damageFlag)
		{
			// The red tint runs only while waiting; it lasts 10 frames, and the 11th restores
			// white.
			damageCount++;
			if (damageCount > 10)
			{
				damageFlag = false;
				img_rt.GetComponent<Image>().color = new Color(1, 1, 1, 1);
			}
			else
			{
				img_rt.GetComponent<Image>().color = new Color(1, 0, 0, 1);
			}
		}
	}

	private void setBossAction()
	{
		switch (actionId)
		{
		case AI_WAIT:
			attribute_mark.SetDontYset(false);
			for(int i = 0 ; i < 4 ; i++)
			{
				if(barrierStatus[i] == -1)
				{
					barrierStatus[i] = 0;
				}
			}

			if (bossBarrier != null){
				bossBarrier.barrierSet(barrierStatus);
			}

			state = State.WAIT;
			break;
		case AI_MOVE:
			state = State.GO;
			attribute_mark.SetDontYset(true);

			// The parity picks moveWait so the arc in GoUpdate lasts exactly actionTimer frames.
			// With time 10 and distance 3, vSpeed is 4 and hSpeed is 6, covering 60 in X.
			if ((actionTimer % 2) != 0) {
				moveWait = 0;
			} else {
				moveWait = 1;
			}

			vSpeed = (actionTimer - 1) / 2;
			hSpeed = 20f * distance / actionTimer;


			// Open slots become -1 while moving, so CheckBarrier blocks every line until the next
			// wait turns them back to 0.
			for(int i = 0 ; i < 4 ; i++)
			{
				if(barrierStatus[i] == 0)
				{
					barrierStatus[i] = -1;
				}
			}

			damageFlag = false;
			img_rt.GetComponent<Image>().color = new Color(1, 1, 1, 1);


			bossBarrier.barrierSet(barrierStatus);

			break;
		case AI_WARNING:
			break;
		}
	}

	private void nextBossAction()
	{
		// Steps through the action table and wraps to the start. An AI_JUMP entry uses its time as
		// the index of the entry to run instead.
		actionCount++;
		if (mstBossAction.GetLength(0) <= actionCount) {
			actionCount = 0;
		}
		actionId = mstBossAction[actionCount].action_id;
		actionTimer = mstBossAction[actionCount].time;
		distance = mstBossAction[actionCount].distance;
		rotate = mstBossAction[actionCount].rotate;

		if(actionId == AI_JUMP)
		{
			actionCount = mstBossAction[actionCount].time;
			actionId = mstBossAction[actionCount].action_id;
			actionTimer = mstBossAction[actionCount].time;
			distance = mstBossAction[actionCount].distance;
			rotate = mstBossAction[actionCount].rotate;
		}

		setBossAction();
	}

	private void bossActionInit()
	{
		// Setting -1 makes the next nextBossAction start at entry 0.
		actionCount = -1;
		actionTimer = 0;
	}



	//=============================================
	//外部から呼出し要関数

	//BossAction動作開始
	public void StartBossAction()
	{
		nextBossAction();
	}

	//基本HPを返す
	public float GetHpMax()
	{
		if (mst_boss == null) {
			return 0;
		}
		return mst_boss.hp;
	}

	//====================================================


	DataBase.MstBoss mst_boss;

	//画像RectTransform
	RectTransform img_rt;

	BossTreasureBox[] bossTreasureBox = new BossTreasureBox[50];

	int no_guard_num;

	Vector2 ofsPos = new Vector2(-60, 0);

	DataBase.MstBossAction[] mstBossAction;
	DataBase.MstBossBonus[] mstBossBonus;
	List<DataBase.MstBossBonus> mstBossBonus2 = new List<DataBase.MstBossBonus>();

	int[] barrierStatus = new int[4];


	//通常行動の番号
	int actionCount;
	//行動完了までの時間
	int actionTimer;
	//移動場合の移動量
	int distance;
	//移動場合の回転量
	int rotate;

	//!--- ボスAIの識別子 ----
	const int AI_WAIT = 0;
	const int AI_MOVE = 1;
	const int AI_WARNING = 2;
	const int AI_JUMP = 3;
	//!------------------------

	//行動指定番号
	int actionId;
	//行動指定時の引数
	int actionParam;
	//移動の待機時間
	int moveWait;
	//移動時の上下移動速度
	int vSpeed;
	//移動時の横移動速度
	float hSpeed;

	Transform rootObj;

	bool damageFlag;
	int damageCount;

	const int AFTER_BASE_LINE_UP_DISTANCE = 2000;


	int treasureCount;
	int treasureTimer;
	int treasureTimerMax;

	RectTransform[] linesList;

	RectTransform treasureAncher;

	int getItemCount;

	int waitTimer;

	int weakPoint;

	bool is_appear_landing = false;

	BossBarrier bossBarrier;

}
