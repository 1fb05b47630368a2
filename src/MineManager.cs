/*
 * Keeps a row of mine slots on a map UI, each a Mine prefab child of one parent RectTransform, and
 * mirrors the occupied slots into the saved suspend parameter's AppearMineIds. Initialize stores
 * the parents, clears everything and builds a weighted table of mine ids from the island's map
 * parameters. MakeMines and InitMakeMines rebuild the saved mines, and MineLotteryAppear adds
 * random new ones. Each mine gets a floating attribute icon, kept in a slot-indexed array, and a
 * touch callback that records the last mine touched. MakeImprovementArray locks a run of
 * neighbouring mines so ChangeMineOutStart and ChangeMineInStart can swap their attribute, and
 * ChangeMineIdxListClear unlocks them again.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MineManager
{
	/// <summary>
	/// Slots below 8 are laid out from BASE_POS_LX and the rest from BASE_POS_RX. Each slot is
	/// INTERVAL_POS_X apart, on one row at BASE_POS_Y; see MakeMine.
	/// </summary>
	private const float BASE_POS_LX = -1152.0f;
	private const float BASE_POS_RX =   256.0f;
	private const float BASE_POS_Y  =   635.0f;

	private const float INTERVAL_POS_X = 128.0f;

	/// <summary>
	/// True until the first MakeMines call, which is the only one whose mines play the rising
	/// animation; Initialize and Release never set it back.
	/// </summary>
	private static bool is_first_appear = true;

	private static RectTransform t_parent = null;
	private static RectTransform t_icon_parent = null;
	/// <summary>
	/// Map parameters for map 1 and the entry's island, read by Initialize; while null,
	/// MineLotteryAppear and MineUpdate add nothing.
	/// </summary>
	private static DataBase.MstMapParam mmp = null;

	private const string PREFAB_PATH = "Prefab/Mine";
	private static bool is_exe_stop = false;
	/// <summary>
	/// Parallel weight table filled by Initialize: entries 0 to rate_idx-1 hold the positive rates
	/// and their mine ids 1 to 5, and rnd_max is their sum. Entries past rate_idx may be stale and
	/// are never read.
	/// </summary>
	private static int[] mine_rate = new int[5];
	private static int[] mine_id   = new int[5];
	private static int rate_idx = 0;
	private static int rnd_max = 0;
	/// <summary>
	/// Indexed by slot; null until the first MakeIcon, and set back to null by ReleaseIconAll.
	/// </summary>
	private static Image[] icon_array = null;
	//モグラ叩き用
	private static int[] imp_mines_idx = new int[16];
	/// <summary>
	/// Last mine id and slot index reported through materialTouch; 0 and -1 mean no touch is
	/// recorded.
	/// </summary>
	private static int oldId = 0;
	private static int oldIdx = -1;
	//

	public MineManager()
	{
	}

	/**
	 * 停止
	 */
	public static void ExeStop()
	{
		// The flag makes repeated calls do nothing. GetComponentsInChildren skips inactive objects
		// by default, so a mine whose GameObject is inactive is not reached.
		if (is_exe_stop == false) {
			foreach (MineObject mo in t_parent.GetComponentsInChildren<MineObject>()) {
				if (mo != null) {
					mo.ExeStop();
				}
			}
			is_exe_stop= true;
		}
	}


	/**
	 * 開始
	 */
	public static void ExeStart()
	{
		if (is_exe_stop == true) {
			foreach (MineObject mo in t_parent.GetComponentsInChildren<MineObject>()) {
				if (mo != null) {
					mo.ExeStart();
				}
			}
			is_exe_stop= false;
		}
	}

	/**
	 * 初期化
	 */
	public static void Initialize(RectTransform i_parent, RectTransform i_icon_parent)
	{
		// The parents are stored before Release because Release and RemoveAll walk t_parent.
		t_parent       = i_parent;
		t_icon_parent  = i_icon_parent;

		MineManager.Release();
	
		mmp = Parameter.Instance.GetMapParam(1, UserParameter.Instance.GetEntry().island_id);
		if (mmp != null)
		{
			// Each positive rate is appended in id order. For example, rates 30, 0, 70, 0, 0 give
			// mine_rate {30, 70}, mine_id {1, 3}, rate_idx 2 and rnd_max 100.
			rate_idx = 0;
			rnd_max = 0;
			if (mmp.mine1_rate > 0)
			{
				mine_rate[rate_idx] = mmp.mine1_rate;
				mine_id[rate_idx] = 1;
				rnd_max += mine_rate[rate_idx];
				rate_idx++;
			}
			if (mmp.mine2_rate > 0)
			{
				mine_rate[rate_idx] = mmp.mine2_rate;
				mine_id[rate_idx] = 2;
				rnd_max += mine_rate[rate_idx];
				rate_idx++;
			}
			if (mmp.mine3_rate > 0)
			{
				mine_rate[rate_idx] = mmp.mine3_rate;
				mine_id[rate_idx] = 3;
				rnd_max += mine_rate[rate_idx];
				rate_idx++;
			}
			if (mmp.mine4_rate > 0)
			{
				mine_rate[rate_idx] = mmp.mine4_rate;
				mine_id[rate_idx] = 4;
				rnd_max += mine_rate[rate_idx];
				rate_idx++;
			}
			if (mmp.mine5_rate > 0)
			{
				mine_rate[rate_idx] = mmp.mine5_rate;
				mine_id[rate_idx] = 5;
				rnd_max += mine_rate[rate_idx];
				rate_idx++;
			}
		}
	}

	public static void Release()
	{
		// Destroys icons and mines, then clears the neighbour list; the weight table and the saved
		// AppearMineIds are left as they are.
		MineManager.ReleaseIconAll();
		MineManager.RemoveAll();
		//モグラ叩き用
		imp_mines_idx = new int[16];
		for (int i = 0; i < 16; i++)
		{
			imp_mines_idx[i] = -1;
		}
	}

	/**
	 * 全削除
	 */
	public static void RemoveAll()
	{
		// Object.Destroy is deferred to the end of the frame, so the children still count in
		// t_parent.childCount and FindMineObject until then.
		foreach (RectTransform child in t_parent)
		{
			GameObject.Destroy(child.gameObject);
		}
	}

	/**
	 * 地雷抽選
	 */
	public static void MineLotteryAppear()
	{
		MineObject mo = null;
		if (mmp == null)
		{
			return;
		}
		
		// Both caps count the children of t_parent, so a new mine is only drawn while fewer than
		// 14 and fewer than mine_appear_max exist.
		if (t_parent.childCount >= 14)
		{
			return;
		}

		if (t_parent.childCount >= mmp.mine_appear_max)
		{
			return;
		}

		int i_idx = 0;
		// Draws random slots until one is neither NORMAL1 nor NORMAL2 and holds no mine; the loop
		// only ends if such a slot exists.
		do
		{
            i_idx = UnityEngine.Random.Range(0, ((int)HaremMapObject.ID.MAX));
        }
		while ((i_idx == (int)HaremMapObject.ID.NORMAL1)
			|| (i_idx == (int)HaremMapObject.ID.NORMAL2)
			|| (MineManager.FindMineObject(i_idx) != null));


		int i_id = 0;
		int rate=0,rate_sum=0,rate_rnd=0,i;
		// Weighted pick: with rates {30, 70} for ids {1, 3}, a roll of 0 to 29 falls in [0, 30)
		// and picks id 1, while 30 to 99 falls in [30, 100) and picks id 3. With no positive rate,
		// rate_idx is 0, the loop never runs, i_id stays 0 and no mine is made.
		rate_rnd = UnityEngine.Random.Range(0, rnd_max);
		rate_sum = 0;
		rate = 0;
		for (i = 0; i < rate_idx; i++)
		{
			rate += mine_rate[i];
			if (rate_sum <= rate_rnd && rate_rnd < rate)
			{
				i_id = mine_id[i];
                break;
			}

			rate_sum = rate;
		}

		if (i_id > 0)
		{
			mo = MakeMine(i_id, i_idx);
			mo.In();
		}
	}

	/**
	 * 更新
	 */
	public static void MineUpdate()
	{
		// Does nothing while ExeStop is in force.
		if (is_exe_stop == true) {
			return;
		}

		SuspendParam param = UserParameter.Instance.GetSuspendParameter();

		// 配置されている数
		int already_count = 0;
		for (int i = 0; i < param.AppearMineIds.Length; i++)
		{
			if (param.AppearMineIds[i] != (int)HaremMapObject.ID.NONE)
			{
				++already_count;
				break;
			}
		}

		
		if (mmp != null)
		{
			// n can exceed the free room; each MineLotteryAppear call checks the caps itself, so
			// surplus calls simply return.
			int n = mmp.mine_appear_max - already_count;
			for (int i = 0; i < n; i++)
			{
				MineManager.MineLotteryAppear();
			}
		}
	}
	
	//座標を地雷番号で配列に入れる
	public static int[] MakeImprovementArray(int mine_idx,int max)
	{
		// Resets the shared list and puts mine_idx first without any check. It then alternately
		// steps left and right from that slot, skipping NORMAL1 and NORMAL2, and adds each index
		// whose TemotteManager.GetGoToMineNum is 0. Every added slot's mine, if present, is locked
		// with ChangeLock so that the change calls act on it. Example: mine_idx 5 and max 3, with
		// slots 4 and 6 free and not NORMAL, give {5, 4, 6, -1, ...}. max must not exceed 16, the
		// list's size.
		imp_mines_idx = new int[16];
		for (int i = 0; i < 16; i++)
		{
			imp_mines_idx[i] = -1;
		}

		int i_l = mine_idx - 1;
		int i_r = mine_idx + 1;
		int nowIdx = 0;
		imp_mines_idx[nowIdx] = mine_idx;
		nowIdx++;

		MineObject mo = MineManager.FindMineObject(mine_idx);

		if (mo != null)
		{
			mo.ChangeLock();
		}

		// With max of 1 or less, only mine_idx is returned.
		if (nowIdx < max)
		{
			// This loop ends when nowIdx reaches max or when both sides run out of slots.
			while (true)
			{
				if ((i_l < 0) && (i_r >= ((int)HaremMapObject.ID.MAX)))
				{
					break;
				}

				if (i_l >= 0)
				{
					// i_l is stepped past NORMAL2 and then NORMAL1, so those slots are never added
					// from the left side.
					if (i_l == (int)HaremMapObject.ID.NORMAL2) 
					{
						i_l--;
					}
					
					if (i_l == (int)HaremMapObject.ID.NORMAL1)
					{
						i_l--;
					}

					if (TemotteManager.GetGoToMineNum(i_l) == 0)
					{
						imp_mines_idx[nowIdx] = i_l;
						mo = MineManager.FindMineObject(i_l);
						if (mo != null)
						{
							mo.ChangeLock();
						}
						nowIdx++;
					}

					// The index moves on whether or not it was added, so busy slots are passed
					// over rather than retried.
					i_l--;

					if (nowIdx == max)
					{
						break;
					}
				}

				if (i_r < ((int)HaremMapObject.ID.MAX))
				{
					if (i_r == (int)HaremMapObject.ID.NORMAL1)
					{
						i_r++;
					}

					if (i_r == (int)HaremMapObject.ID.NORMAL2)
					{
						i_r++;
					}
					
					if (TemotteManager.GetGoToMineNum(i_r) == 0)
					{
						imp_mines_idx[nowIdx] = i_r;
						mo = MineManager.FindMineObject(i_r);
						if (mo != null)
						{
							mo.ChangeLock();
						}
						nowIdx++;
					}
					
					i_r++;

					if (nowIdx == max)
					{
						break;
					}
				}
			}
		}

		return imp_mines_idx;
	}

	/// <summary>
	/// Unlocks every slot's mine and resets the neighbour list. After this, ChangeMineOutStart and
	/// ChangeMineInStart are ignored until the next MakeImprovementArray.
	/// </summary>
	public static void ChangeMineIdxListClear()
	{
		MineObject mo;
		
		for (int i = 0; i < (int)HaremMapObject.ID.MAX; i++)
		{
			mo = MineManager.FindMineObject(i);
			if (mo == null)
			{
				continue;
			}
			mo.ChangeUnlock();
		}
		
		imp_mines_idx = new int[16];
		for (int i = 0; i < 16; i++)
		{
			imp_mines_idx[i] = -1;
		}
	}

	/// <summary>
	/// Does nothing if the slot is empty; MineObject also ignores the request unless
	/// MakeImprovementArray locked it.
	/// </summary>
	public static void ChangeMineOutStart(int mine_idx, int new_attribute)
	{
		MineObject mo = MineManager.FindMineObject(mine_idx);
		if (mo == null)
		{
			return;
		}

		mo.ChangeOutStart(new_attribute);
	}
	
	public static void ChangeMineInStart(int mine_idx)
	{
		MineObject mo = MineManager.FindMineObject(mine_idx);
		if (mo == null)
		{
			return;
		}
		
		mo.ChangeInStart();
	}

	public static void InitMakeMines()
	{
		//一気に穴を生成
		MakeMines();
		//地雷を生成
		DataBase.MstMapParam mmp = Parameter.Instance.GetMapParam(1, UserParameter.Instance.GetEntry().island_id);
		// This local mmp only sets the count; MineLotteryAppear reads the static mmp set by
		// Initialize.
		if (mmp != null) {
			for (int i = t_parent.childCount; i < mmp.mine_appear_max; ++i) {
				MineManager.MineLotteryAppear();
            }
		}
	}

	/**
	 * 地雷作る
	 */
	public static void MakeMines()
	{
		// Rebuilds mine objects from the saved AppearMineIds, where a positive value is a mine id
		// and its array index is the slot.
		MineManager.RemoveAll();

		SuspendParam param = UserParameter.Instance.GetSuspendParameter();
		for (int i = 0; i < (int)HaremMapObject.ID.MAX; i++)
		{
			if (param.AppearMineIds[i] > 0)
			{
				// On the first call, mines start in NONE and In plays the rise. Afterwards,
				// forcing jumps straight to IN_END, so restored mines appear without animation.
				MakeMine(param.AppearMineIds[i], i, !is_first_appear).GetComponent<MineObject>().In(!is_first_appear);
			}
		}

		is_first_appear = false;
	}

	public static Vector3 GetMinePosFromIndex(int idx)
	{
		Vector3 pos = Vector3.zero;

		//不正な場合は0を返す
		if( (idx < 0) || ((int)HaremMapObject.ID.MAX <= idx) )
		{
			return( pos );
		}
		
		return( pos );
	}

	/**
	 * 地雷作る
	 */
	public static MineObject MakeMine(int i_id, int i_idx, bool is_force_end_in = false)
	{
		// The NORMAL1 and NORMAL2 slots never get a mine; callers get null for them.
		if ((i_idx == (int)HaremMapObject.ID.NORMAL1)
			|| (i_idx == (int)HaremMapObject.ID.NORMAL2))
		{
			return null;
		}

		GameObject go, ch;
		RectTransform rt_ch;
		SuspendParam param = UserParameter.Instance.GetSuspendParameter();
		GameObject prefab = Resources.Load(PREFAB_PATH) as GameObject;
		go = GameObject.Instantiate(prefab) as GameObject;
		go.transform.SetParent(t_parent, false);
		// "{0:000}" pads to three digits, so slot 5 becomes Mine_005.
		go.name = string.Format("Mine_{0:000}", i_idx);
		rt_ch = go.GetComponent<RectTransform>();
		// Example: slot 3 sits at x = -1152 + 3 × 128 = -768, and slot 10 at 256 + 2 × 128 = 512,
		// both at y 635.
		if (i_idx < 8)
		{
			rt_ch.anchoredPosition = new Vector3(MineManager.BASE_POS_LX + (i_idx * MineManager.INTERVAL_POS_X), MineManager.BASE_POS_Y);
		}
		else
		{
			rt_ch.anchoredPosition = new Vector3(MineManager.BASE_POS_RX + ((i_idx - 8) * MineManager.INTERVAL_POS_X), MineManager.BASE_POS_Y);
		}
		MineObject mo = go.GetComponent<MineObject>();
		// Init runs before MakeIcon because the icon reads the position and attribute set there;
		// materialTouch becomes the mine's touch callback.
		mo.Init(i_id, i_idx, is_force_end_in, new TouchMine(materialTouch));

		MakeIcon(mo);
		// The icon starts visible only when SceneMain reports its UI open.
		if (SceneMain.GetInstance().IsOpenUI())
		{
			ShowIcon(mo.GetIdx());
		}
		else
		{
			HideIcon(mo.GetIdx());
		}

		// Records the mine in the saved suspend state so MakeMines can restore it.
		param.AppearMineIds[i_idx] = i_id;

		return mo;
	}

	/**
	 * 地雷を検索
	 */
	public static MineObject FindMineObject(int idx)
	{
		// Linear scan that returns the first child whose slot matches; the lottery calls it once
		// per retry.
		foreach (RectTransform child in t_parent)
		{
			MineObject mo = child.GetComponent<MineObject>();
			if (mo == null)
			{
				continue;
			}

			if (mo.GetIdx() == idx)
			{
				return mo;
			}
		}

		return null;
	}

	/**
	 * アイコン作る
	 */
	private static void MakeIcon(MineObject mo)
	{
		if (mo == null)
		{
			return;
		}

		// The array is allocated lazily with one entry per slot. Any previous icon for this slot
		// is destroyed first, so only one icon exists per slot.
		if (icon_array == null)
		{
			icon_array = new Image[(int)HaremMapObject.ID.MAX];
		}

		MineManager.ReleaseIcon(mo.GetIdx());

		GameObject go = new GameObject();
		RectTransform rt = go.AddComponent<RectTransform>();
		Image img = go.AddComponent<Image>();

		go.name = "icon";
		rt.SetParent(t_icon_parent, false);	

		// Anchors and pivot sit at bottom centre, and the icon is placed 200 units above the
		// mine's anchored position. raycastTarget off lets touches reach the mine beneath.
		rt.anchorMin = (rt.anchorMax = (rt.pivot = new Vector2(0.5f, 0)));

		rt.anchoredPosition = mo.GetPos() + new Vector2(0, 200);
		rt.localScale = Vector3.one;
		img.raycastTarget = false;

		icon_array[mo.GetIdx()] = img;
		//色を上書き
		ChangeIconImage(mo.GetIdx(),mo.GetAttribute());
	}

	public static void ChangeIconImage(int idx,int attribute)
	{
		// Out-of-range slots, a missing array or an empty entry are ignored, as in the other
		// per-slot icon methods.
		if(idx < 0 || ((int)HaremMapObject.ID.MAX-1) < idx)
		{
			return;
		}
		
		if (icon_array == null)
		{
			return;
		}

		if (icon_array[idx] == null)
		{
			return;
		}

		string path = string.Empty;
		// Example: attribute 3 loads images/MainMap/msg_elem_003.
		path = string.Format("images/MainMap/msg_elem_{0:000}", attribute);
		icon_array[idx].sprite = Resources.Load<Sprite>(path);
	}

	public static void ReleaseIcon(int idx)
	{
		if(idx < 0 || ((int)HaremMapObject.ID.MAX-1) < idx)
		{
			return;
		}

		if (icon_array == null){
			return;
		}

		if (icon_array[idx] != null)
		{
			GameObject.Destroy(icon_array[idx].gameObject);
			icon_array[idx] = null;
		}
	}
	public static void ReleaseIconAll()
	{
		if (icon_array == null)
		{
			return;
		}
		
		foreach (Image i in icon_array)
		{
			if (i != null)
			{
				GameObject.Destroy(i.gameObject);
			}
		}

		// Nulling the array makes the next MakeIcon allocate a fresh one.
		icon_array = null;
	}

	public static void ShowIcon(int idx)
	{
		if(idx < 0 || ((int)HaremMapObject.ID.MAX-1) < idx)
		{
			return;
		}
		
		if (icon_array == null)
		{
			return;
		}
		
		if (icon_array[idx] == null)
		{
			return;
		}
		
		icon_array[idx].gameObject.SetActive(true);
	}
	
	public static void HideIcon(int idx)
	{
		if(idx < 0 || ((int)HaremMapObject.ID.MAX-1) < idx)
		{
			return;
		}
		
		if (icon_array == null)
		{
			return;
		}
		
		if (icon_array[idx] == null)
		{
			return;
		}
		
		icon_array[idx].gameObject.SetActive(false);
	}
	
	public static void ShowIconAll()
	{
		if (icon_array == null)
		{
			return;
		}
		
		foreach (Image i in icon_array)
		{
			if (i != null)
			{
				i.gameObject.SetActive(true);
			}
		}
	}
	
	public static void HideIconAll()
	{
		if (icon_array == null)
		{
			return;
		}
		
		foreach (Image i in icon_array)
		{
			if (i != null)
			{
				i.gameObject.SetActive(false);
			}
		}
	}

	//以下モグラ叩き用
	//地雷のタッチコールバックにセット
	private static void materialTouch(int id, int idx)
	{
		//最後にタッチしたIDとIndexを保存
		oldId = id;
		// Every mine made in MakeMine calls this. The getters read the latest pair, and
		// materialTouchClear resets it.
		oldIdx = idx;

		return;
	}

	//地雷のタッチリセット
	public static void materialTouchClear()
	{
		oldId = 0;
		oldIdx = -1;
	}

	public static int getMaterialTouchId()
	{
		return oldId;
	}

	public static int getMaterialTouchIdx()
	{
		return oldIdx;
	}
}
