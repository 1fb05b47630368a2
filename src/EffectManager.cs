/*
 * Keeps one shared registry of particle effects. MakeEffect loads a prefab chosen by EffectType,
 * parents it under the "EffectsPanel" of a chosen canvas, layers it just above that canvas,
 * initialises it and records it. The list is the shared state that pause/resume, per-frame pruning
 * and the release methods all walk. Init must be called first to supply the canvases. The class is
 * not a MonoBehaviour, so its Update only runs when an owner calls it each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectManager
{
    // エフェクトの種類
    public enum EffectType
    {
        NONE = 0,
        DUST,        // 爆発
        FIRE_WORK,   // 花火
		WATER_DROP,  // 水滴
		ONPU,        // 音符
    };

    /// <summary>
    /// Holds every effect created through MakeEffect until a release method or Update removes it;
    /// entries turn Unity-null once their GameObject is destroyed.
    /// </summary>
    private List<EffectObject> effect_list = new List<EffectObject>();  // エフェクトリスト
    private Canvas[] add_canvas_array;                                  // 追加キャンバス群
    /// <summary>
    /// Makes ExeStop and ExeStart act only on a real change of state, so repeated calls do nothing.
    /// MakeEffect does not read this flag, so an effect made while stopped starts running.
    /// </summary>
    private bool is_exe_stop;                                           // 処理を更新しないか？

    /// <summary>
    /// EffectManagerのインスタンス取得
    /// </summary>
    /// <returns></returns>
    private static EffectManager instance = null;
    /// <summary>
    /// Created lazily on first call. After ReleaseInstance the next call returns a fresh manager
    /// with no canvases, so Init is needed again.
    /// </summary>
    public static EffectManager GetInstance()
    {
        if (instance == null)
        {
            instance = new EffectManager();
        }
        return instance;
    }

    /// <summary>
    /// EffectManagerのインスタンス解放
    /// </summary>
    public static void ReleaseInstance()
    {
        if (instance != null)
        {
            instance.Release();
            instance = null;
        }
    }

    /// <summary>
    /// 処理停止
    /// </summary>
    public void ExeStop()
    {
        if (is_exe_stop == false)
        {
            foreach (EffectObject eff_obj in effect_list)
            {
                eff_obj.ExeStop();
            }
            is_exe_stop = true;
        }
    }

    /// <summary>
    /// 処理再開始
    /// </summary>
    public void ExeStart()
    {
        if (is_exe_stop == true)
        {
            foreach (EffectObject eff_obj in effect_list)
            {
                eff_obj.ExeStart();
            }
            is_exe_stop = false;
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="add_canvases"></param>
    public void Init(Canvas[] add_canvases)
    {
        add_canvas_array = add_canvases;
        // Release only destroys the effects already listed, so storing the canvases before it does
        // not change what is torn down.
        Release();
        effect_list = new List<EffectObject>();
    }

    /// <summary>
    /// 解放
    /// </summary>
    public void Release()
    {
        ReleaseEffectAll();
    }

    /// <summary>
    /// 毎フレーム処理
    /// </summary>
    public void Update()
    {
        // 破棄されているエフェクトを削除する
		foreach (EffectObject e in effect_list)
		{
			// Unity's overloaded == treats a destroyed component as null, so effects that
			// destroyed themselves are caught here and the gameObject access is short-circuited.
			if (e == null || e.gameObject == null)
			{
				effect_list.Remove(e);
				// Removing from a list inside its own foreach invalidates the enumerator, so the
				// loop stops after one removal; with three dead entries, pruning takes three
				// calls.
				break;
			}
		}
    }

    /// <summary>
    /// エフェクト生成
    /// </summary>
    /// <param name="group_id">グループID</param>
    /// <param name="e_type">エフェクトのタイプ</param>
    /// <param name="add_idx">適用キャンバスのインデックス</param>
    /// <param name="color">スタートカラー</param>
    /// <param name="is_auto_destroy">自動破棄を有効にするか？</param>
    /// <returns></returns>
    public EffectObject MakeEffect(int group_id, EffectType e_type, int add_idx, Color color, bool is_auto_destroy = true)
    {
        GameObject eff_obj, load;
        string name = string.Empty;
        EffectObject temp_eff = null;
        ParticleSystemRenderer psr = null;

        // エフェクトのタイプ毎に処理を変えて生成
        switch (e_type)
        {
            // NONE returns before anything is loaded or instantiated, so nothing is added to the
            // list.
            case EffectType.NONE:
                return null;
            case EffectType.DUST:
                // 煙
                name = "Prefab/eff_dust";
                break;
            case EffectType.FIRE_WORK:
                // 花火
                name = "Prefab/eff_hanabi";
                break;
            case EffectType.WATER_DROP:
                // 汗
                name = "Prefab/eff_bad_tired";
                break;
            case EffectType.ONPU:
                // 音符
                name = "Prefab/eff_good_onpu";
                break;
        }

        // 新規エフェクトObjectの生成
        load = (GameObject)Resources.Load(name);
        eff_obj = GameObject.Instantiate(load);
        temp_eff = eff_obj.AddComponent<EffectObject>();

        // エフェクトのタイプ毎にPSRを取得処理
        switch (e_type)
        {
            case EffectType.NONE:
                return null;
            case EffectType.DUST:
            case EffectType.WATER_DROP:
            case EffectType.ONPU:
                psr = temp_eff.GetComponent<ParticleSystemRenderer>();
                break;
            case EffectType.FIRE_WORK:
                foreach (ParticleSystemRenderer p in temp_eff.GetComponentsInChildren<ParticleSystemRenderer>())
                {
                    psr = p;
                    break;
                }
                break;
        }

        // エフェクトの表示場所の決定
        foreach (RectTransform rt in add_canvas_array[add_idx].GetComponentsInChildren<RectTransform>())
        {
            if (rt.gameObject.name == "EffectsPanel")
            {
                eff_obj.transform.SetParent(rt, false);
                break;
            }
        }

        // エフェクトに適用するキャンバスに関係するもの(子なども)を適用
        foreach (RectTransform rt in eff_obj.GetComponentsInChildren<RectTransform>())
        {
            // Every particle renderer goes on the Default layer one sorting order above the target
            // canvas, so particles draw over it; for example, a canvas at order 5 gives 6.
            foreach (ParticleSystemRenderer p in rt.GetComponentsInChildren<ParticleSystemRenderer>())
            {
                p.sortingLayerName = "Default";
                p.sortingOrder = add_canvas_array[add_idx].sortingOrder + 1;
            }
        }

        // 念のため、名前の変更
        eff_obj.name = string.Format("effect");

        // 生成したEffectObjectの初期化
        temp_eff.Init(group_id, 1, is_auto_destroy);
        temp_eff.SetStartColor(color);

        // EffectObjectリストに追加
        effect_list.Add(temp_eff);

        return temp_eff;
    }

    /// <summary>
    /// 生成したエフェクト全てを強制破棄
    /// </summary>
    public void ReleaseEffectAll()
    {
        foreach (EffectObject eff in effect_list)
        {
            if (eff != null)
            {
                // Detaching first takes the effect out of its panel at once, because
                // Object.Destroy only takes effect at the end of the frame.
                eff.transform.SetParent(null);
                eff.Destroy(true);
            }
        }
        effect_list.Clear();
    }

    /// <summary>
    /// 指定したグループのエフェクトの破棄予約
    /// </summary>
    /// <param name="group_id"></param>
    /// <param name="is_force"></param>
    public void ReleaseEffectGroup(int group_id, bool is_force)
    {
        foreach (EffectObject eff in effect_list.ToArray())
        {
            if (eff == null)
            {
                continue;
            }

            // Every effect found with the group id is released; the loop runs over a copy of the
            // list, so entries can be removed from the list while it is being enumerated.
            if (eff.group_id == group_id)
            {
                if (is_force)
                {
                    eff.transform.SetParent(null);
                }
                
                // With is_force false the object is only marked and finishes playing, yet it
                // leaves the list now, so later ExeStop/ExeStart calls no longer reach it.
                eff.Destroy(is_force);
				effect_list.Remove(eff);
            }
        }
    }

    /// <summary>
    /// 指定したエフェクトの破棄予約
    /// </summary>
    /// <param name="eff_obj"></param>
    /// <param name="is_force"></param>
    public void ReleaseEffect(EffectObject eff_obj, bool is_force)
    {
        if (eff_obj == null)
        {
            return;
        }

        foreach (EffectObject eff in effect_list)
        {
            if (eff == null)
            {
                continue;
            }

            // Matching is by reference. Only the first match is removed, and the break stops the
            // foreach from continuing over the modified list.
            if (eff == eff_obj)
            {
                if (is_force)
                {
                    eff.transform.SetParent(null);
                }
                eff.Destroy(is_force);
				effect_list.Remove(eff);
                break;
            }
        }
    }
}
