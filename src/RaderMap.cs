/*
 * Draws a radar of character markers as UI images inside a given gauge: up to four ally marks in
 * fixed slots, enemy marks in a list keyed by enemy index, and one boss mark. Init must run first;
 * it finds the "Gage/MarkList" container that every mark is parented to and allocates the ally and
 * enemy storage. Each mark is created as a new hidden GameObject with a sprite chosen by
 * attribute. Callers then place it with a Set...Pos call, which maps battle coordinates through
 * ConvPos, and show it with Set...Visible.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using SE.Utility;
using SE.NetClient;

/// <summary>
/// One enemy marker: the enemy it follows, that enemy's index (the lookup key), and the created UI
/// parts.
/// </summary>
public class RaderObject {
	public BattleCharaBase bcb;
	public int idx;
	public RectTransform rt;
	public Image img;
}

public class RaderMap {
	RectTransform			gage_rt;
	RectTransform			mark_list_rt;
	RectTransform[]			servent_mark_rt;
	Image[]					servent_mark_img;
	List<RaderObject>		enemy_mark;
	Vector2					max_size;
	RectTransform			boss_mark_rt;
	Image					boss_mark_img;

	//レーダーの初期化
	public void Init( RectTransform rader_gage, Vector2 i_max_size ) {
		// Releasing first lets Init be called again without leaving old mark objects behind.
		Release();

		gage_rt = rader_gage;
		max_size = i_max_size;

		//バーの取得
		RectTransform rt = (RectTransform)gage_rt.Find("Gage");

		//マークリストを取得
		mark_list_rt = (RectTransform)rt.Find("MarkList");

		//従者用の配列確保
		servent_mark_rt = new RectTransform[4];
		servent_mark_img= new Image[4];

		//敵マーク用のList作成
		enemy_mark = new List<RaderObject>();
	}

	//レーダーの廃棄
	public void Release() {
		//ボスアイコンを廃棄
		ReleaseBossMark();

		//敵のアイコンを廃棄
		ReleaseAllEnemyMark();

		//味方を廃棄
		if (servent_mark_rt == null) return;
		// The ally array exists only after Init, so this part is skipped on the first Release.
		for (int i = 0; i < servent_mark_rt.Length; i++) ReleaseServentMark(i);
	}

	//現在敵かいるかをチェック
	public void CheckEnemyExists( BattleEnemy[] be_array ) {
		if (enemy_mark == null) return;
		
		//存在確認
		bool flg;
		// Removes at most one stale mark per call. The break is needed because ReleaseEnemyMark
		// removes from `enemy_mark` during this foreach, which would otherwise throw on the next
		// step. With a null or empty array, the first mark found is removed.
		foreach( RaderObject ro in enemy_mark ) {
			if( ro != null ) {
				flg = false;
				
				//敵の配列がまだ作られていない場合は無条件に削除待ち
				if( (be_array == null)
				 || (be_array.Length <= 0) ) {
				 	flg = false;
				}
				else {
					//敵リストを指定して確認
					for( int si=0 ; si<be_array.Length ; si++ ) {
						if( ro.idx == be_array[si].GetIdx() ) {
							flg = true;
							break;
						}
					}
				}
				
				if( flg != true ) {
					ReleaseEnemyMark(ro.idx);
					break;
				}
			}
		}
	}

	//アクティブの設定
	public void SetActive(bool active) {
		gage_rt.gameObject.SetActive(active);
	}

	//最大長の変更
	public void SetMaxSize( Vector2 new_size ) {
		max_size = new_size;
	}
	
	//味方マークの生成
	public void MakeServentMark( int idx, int attribute ) {
		// Replaces any mark already in this slot, so each of the four slots holds at most one
		// object.
		ReleaseServentMark(idx);
		GameObject new_obj = new GameObject();
		servent_mark_rt[idx] = new_obj.AddComponent<RectTransform>();
		servent_mark_img[idx] = new_obj.AddComponent<Image>();
		servent_mark_rt[idx].SetParent(mark_list_rt, false);
		servent_mark_rt[idx].sizeDelta = new Vector2(30, 40);

		string img_path;
		switch (attribute) {
		case 1: //火属性
			img_path = string.Format("images/Defence/Navi/battle_pl_bl");
			break;
		case 2: //星属性
			img_path = string.Format("images/Defence/Navi/battle_pl_gray");
			break;
		case 3: //風属性
			img_path = string.Format("images/Defence/Navi/battle_pl_green");
			break;
		case 4: //土属性
			img_path = string.Format("images/Defence/Navi/battle_pl_rd");
			break;
		case 5: //水属性
			img_path = string.Format("images/Defence/Navi/battle_pl_pu");
			break;
		case 6: //冥属性
			img_path = string.Format("images/Defence/Navi/battle_pl_yl");
			break;
		default:
			img_path = string.Empty;
			break;
		}

		//画像の差し替え
		servent_mark_img[idx].sprite = Resources.Load<Sprite>(img_path);

		//非表示
		SetServentMarkVisible(idx, false);
	}
	
	//味方マークの廃棄
	public void ReleaseServentMark( int idx ) {
		// Only slots 0 to 3 are valid; out-of-range or empty slots are ignored.
		if (idx < 0 || 3 < idx) return;

		if (servent_mark_rt == null || servent_mark_rt[idx] == null ) return;

		GameObject.Destroy(servent_mark_rt[idx].gameObject);
		servent_mark_rt[idx] = null;
		servent_mark_img[idx] = null;
	}
	
	//味方マークの位置の変更
	public void SetServentMarkPos( int idx, Vector2 pos ) {
		if (idx < 0 || 3 < idx) return;

		if (servent_mark_rt == null || servent_mark_rt[idx] == null) return;
		servent_mark_rt[idx].anchoredPosition = ConvPos(pos);
	}
	
	//味方マークの表示
	public void SetServentMarkVisible( int idx, bool visible ) {
		if (servent_mark_img != null && servent_mark_img[idx] != null) servent_mark_img[idx].enabled = visible;
	}

	//味方マークの反転
	public void SetServentMarkScaleX( int idx, float scale ) {
		if (servent_mark_rt != null && servent_mark_rt[idx] != null) 
			servent_mark_rt[idx].localScale = new Vector2(-scale, servent_mark_rt[idx].localScale.y);
	}
	
	//敵マークの生成
	public void MakeEnemyMark( BattleEnemy be ) {
		if (be == null) return;
		// An enemy index keeps at most one mark, because a mark with the same index is destroyed
		// before the new one is added.
		ReleaseEnemyMark(be.GetIdx());

		RaderObject new_ro = new RaderObject();
		new_ro.bcb = be;
		new_ro.idx = be.GetIdx();
		GameObject new_obj = new GameObject();
		new_ro.rt = new_obj.AddComponent<RectTransform>();
		new_ro.img = new_obj.AddComponent<Image>();
		// Placed far off-screen until the first SetEnemyMarkPos call.
		new_ro.rt.anchoredPosition = new Vector2(-10000, -10000);
		new_ro.rt.SetParent(mark_list_rt, false);
		new_ro.rt.sizeDelta = new Vector2(30, 40);

		string img_path;
		switch (new_ro.bcb.GetAttribute()) {
		case 1: //火属性
			img_path = string.Format("images/Defence/Navi/battle_npl_bl");
			break;
		case 2: //星属性
			img_path = string.Format("images/Defence/Navi/battle_npl_gray");
			break;
		case 3: //風属性
			img_path = string.Format("images/Defence/Navi/battle_npl_green");
			break;
		case 4: //土属性
			img_path = string.Format("images/Defence/Navi/battle_npl_rd");
			break;
		case 5: //水属性
			img_path = string.Format("images/Defence/Navi/battle_npl_pu");
			break;
		default:
			img_path = string.Empty;
			break;
		}

		//画像の差し替え
		new_ro.img.sprite = Resources.Load<Sprite>(img_path);

		//非表示
		SetEnemyMarkVisible(new_ro.idx, false);

		enemy_mark.Add(new_ro);
	}
	
	//敵マークの廃棄
	public void ReleaseEnemyMark( int del_idx ) {
		if (enemy_mark == null) return;
		RaderObject del_ro = FindEnemyRaderObject(del_idx);
		if (del_ro == null) return;

		GameObject.Destroy(del_ro.rt.gameObject);
		enemy_mark.Remove(del_ro);
	}

	public void ReleaseAllEnemyMark() {
		if (enemy_mark == null) return;
		while (0 < enemy_mark.Count) {
			// Removes the head entry each pass until the list is empty.
			ReleaseEnemyMark(enemy_mark[0].bcb.GetIdx());
		}
	}

	//RaderObjectを検索して返す
	public RaderObject FindEnemyRaderObject( int idx ) {
		// Linear search returning the first entry with this index; entries without a character are
		// skipped.
		foreach( RaderObject ro in enemy_mark ) {
			if( ro != null ) {
				if( ro.bcb == null ) {
					continue;
				}
				
				if( ro.idx == idx ) {
					return ro;
				}
			}
		}
		
		
		return null;
	}

	//敵マークの位置の変更
	public void SetEnemyMarkPos( int idx, Vector2 pos ) {
		if (enemy_mark == null) return;
		RaderObject ro = FindEnemyRaderObject(idx);
		if (ro == null) return;
		ro.rt.anchoredPosition = ConvPos(pos);
	}
	
	//敵マークの表示
	public void SetEnemyMarkVisible( int idx, bool visible ) {
		if (enemy_mark == null) return;
		RaderObject ro = FindEnemyRaderObject(idx);
		if (ro == null) return;
		ro.img.enabled = visible;
	}

	//ボスマークの生成
	public void MakeBossMark( int attribute ) {
		ReleaseBossMark();

		GameObject new_obj = new GameObject();
		boss_mark_rt = new_obj.AddComponent<RectTransform>();
		boss_mark_img = new_obj.AddComponent<Image>();
		boss_mark_rt.SetParent(mark_list_rt, false);
		// Wider than the 30x40 ally and enemy marks.
		boss_mark_rt.sizeDelta = new Vector2(45, 40);

		string img_path;
		switch (attribute) {
		case 1: //火属性
			img_path = string.Format("images/Defence/Navi/battle_boss_bl");
			break;
		case 2: //星属性
			img_path = string.Format("images/Defence/Navi/battle_boss_gray");
			break;
		case 3: //風属性
			img_path = string.Format("images/Defence/Navi/battle_boss_green");
			break;
		case 4: //土属性
			img_path = string.Format("images/Defence/Navi/battle_boss_rd");
			break;
		case 5: //水属性
			img_path = string.Format("images/Defence/Navi/battle_boss_pu");
			break;
		default:
			img_path = string.Empty;
			break;
		}

		//画像の差し替え
		boss_mark_img.sprite = Resources.Load<Sprite>(img_path);

		//非表示
		SetBossMarkVisible(false);
	}

	//ボスマークの廃棄
	public void ReleaseBossMark() {
		if( boss_mark_rt == null ) {
			return;
		}

		GameObject.Destroy(boss_mark_rt.gameObject);
		boss_mark_rt = null;
		boss_mark_img = null;
	}

	//ボスマークの位置の変更
	public void SetBossMarkPos( Vector2 pos ) {
		if( boss_mark_rt == null ) {
			return;
		}
		boss_mark_rt.anchoredPosition = ConvPos(pos);
	}

	//ボスマークの表示
	public void SetBossMarkVisible( bool visible ) {
		if( boss_mark_img == null ) {
			return;
		}

		boss_mark_img.enabled = visible;
	}

	//位置のコンバート処理
	public Vector2 ConvPos( Vector2 pos ) {
		// Scales battle x into a 400-unit range, and shifts y down by 500 before scaling into a
		// 38-unit range. With max_size (800, 380), pos (400, 700) gives (200, 20).
		return new Vector2(pos.x * 400 / max_size.x, (pos.y - 200 - (480 - 180)) * 38 / max_size.y);
	}
}
