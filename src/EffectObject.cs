/*
 * Wraps the particle systems under one effect GameObject. Init collects them and resets the flags,
 * and Play starts one of them. Unity's per-frame Update watches system 0, replays it up to
 * loop_max times, and then destroys the object when auto-destroy is set. ExeStop and ExeStart
 * pause and resume that playback. Destroy either removes the object at once or marks it so Update
 * removes it after the current play. Most controls act on a single index and ignore invalid ones.
 */
using UnityEngine;

public class EffectObject : MonoBehaviour
{
    /// <summary>
    /// Filled by Init in GetComponentsInChildren order, which puts this object's own system first
    /// if it has one. It stays null until Init, and while null Update does nothing.
    /// </summary>
    public ParticleSystem[] ps = null;      // パーティクルシステムハンドル
	public RectTransform rt = null;         // RectTransformハンドル
	public int group_id = 0;                // グループID(EffectManegerで使われる)
    public int loop_max = 0;                // ループ回数
    public bool is_auto_destroy = false;    // 自動破棄するか？
    public bool is_exe_stop = false;        // 処理を一時停止しているか？
    public bool is_destroy = false;         // 破棄済みか？
    public bool is_played = false;          // パーティクルは発生したことがあるか？
    public bool is_play = false;            // 現在再生中か？

    private int loop_cnt = 0;               // ループのカウント
    private bool is_resume_play = false;    // 処理再開始時に再生するか？

	/// <summary>
	/// 生成
	/// </summary>
	void Create()
	{
	}

    /// <summary>
    /// 毎フレーム処理
    /// </summary>
	void Update()
	{
        if (ps == null) return;

        // 一時処理停止
        if (is_exe_stop)
        {
            // A paused system reports isPlaying false, so returning here keeps a paused effect
            // from being treated as finished and destroyed.
            return;
        }

        if (is_play)
        {
            // 再生を終了
            if (IsEnd(0))
            {
                // 指定回数分ループ再生
                if (loop_cnt < loop_max-1)
                {
                    Play(0);
                    ++loop_cnt;
                }
                else if(is_auto_destroy)
                {
                    Object.Destroy(this.gameObject);
                    return;
                }
            }
        }
        else if (is_played)
        {
            // 自動破棄
            if (is_auto_destroy)
            {
                Object.Destroy(this.gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// 処理停止
    /// </summary>
    public void ExeStop()
    {
        if (is_exe_stop == false)
        {
            // Captured before Pause because a paused system no longer reports isPlaying; this
            // keeps an effect that had already ended from being restarted on resume.
            is_resume_play = is_play && !IsEnd(0);
            // ParticleSystem.Pause also pauses child systems by default, and a later Play
            // continues from the paused point.
            Pause(0);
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
            if (is_resume_play) Play(0);
            is_exe_stop = false;
        }
    }

    /// <summary>
    /// EffectObjectの初期化
    /// </summary>
    /// <param name="i_group_id"></param>
    /// <param name="i_loop_max"></param>
    /// <param name="i_auto_destroy"></param>
    public void Init(int i_group_id, int i_loop_max, bool i_auto_destroy)
    {
        // ParticleSystemハンドルの初期化
        int cnt = 0;
        // Two passes over the same component query: the first sizes the array and the second fills
        // it in the same order.
        foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) ++cnt;
        ps = new ParticleSystem[cnt];
        cnt = 0;
        foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) { ps[cnt] = p; ++cnt; }

        // RectTransformハンドルの初期化
        rt = GetComponent<RectTransform>();

        // 変数の初期化
        group_id = i_group_id;
        loop_cnt = 0;
        loop_max = i_loop_max;
        is_auto_destroy = i_auto_destroy;
        is_exe_stop = false;
        is_destroy = false;
        is_played = false;
        is_play = false;

        // パーティクルシステムの状態の初期化
        Stop(0);
        SetStartDelay(0.0f);
    }

    /// <summary>
    /// エフェクト破棄
    /// </summary>
    /// <param name="is_force">強制破棄か？</param>
    public void Destroy(bool is_force)
    {
        if (is_force)
        {
            Object.Destroy(this.gameObject);
        }
        else
        {
            is_auto_destroy = true;
            // Setting loop_cnt to loop_max makes Update's replay test fail, so the object is
            // destroyed when the current play of system 0 ends.
            loop_cnt = loop_max;
            is_destroy = true;
        }
    }

    /// <summary>
    /// 再生
    /// </summary>
    /// <param name="ps_idx">パーティクルシステムのインデックス</param>
    /// <param name="is_force_first">最初から再生するか？</param>
    public void Play(int ps_idx = 0, bool is_force_first = false)
    {
        if (ps == null) return;
        if (ps_idx < 0 || ps.Length <= ps_idx) return;
        if (ps[ps_idx] == null) return;

        if (is_force_first)
        {
            // Stopping first makes Play begin from the start instead of continuing a paused or
            // running system.
            ps[ps_idx].Stop();
        }
        
        ps[ps_idx].Play();
        is_played = true;
        is_play = true;
    }

    /// <summary>
    /// 再生停止
    /// </summary>
    /// <param name="ps_idx">パーティクルシステムのインデックス</param>
    public void Pause(int ps_idx = 0)
    {
        if (ps == null) return;
        if (ps_idx < 0 || ps.Length <= ps_idx) return;
        if (ps[ps_idx] == null) return;

        ps[ps_idx].Pause();
    }

    /// <summary>
    /// 停止
    /// </summary>
    /// <param name="ps_idx">パーティクルシステムのインデックス</param>
    public void Stop(int ps_idx = 0)
    {
        if (ps == null) return;
        if (ps_idx < 0 || ps.Length <= ps_idx) return;
        if (ps[ps_idx] == null) return;

        ps[ps_idx].Stop();
    }
    
    /// <summary>
    /// 再生終了が確認
    /// </summary>
    /// <param name="ps_idx"></param>
    /// <returns></returns>
    public bool IsEnd(int ps_idx = 0)
	{
        // A missing system counts as ended, so Update can finish and destroy an effect that has no
        // particle system at that index.
        if (ps == null) return true;
        if (ps_idx < 0 || ps.Length <= ps_idx) return true;
        if (ps[ps_idx] == null) return true;

		bool ret = false;
        if (!ps[ps_idx].isPlaying)
		{
			ret = true;
		}
        return ret;
    }

    /// <summary>
    /// 現在の再生時間
    /// </summary>
    /// <param name="ps_idx">パーティクルシステムのインデックス</param>
    /// <returns></returns>
	public float GetPlayTime(int ps_idx = 0)
	{
        if (ps_idx < 0 || ps.Length <= ps_idx) return 0;
        if (ps[ps_idx] == null) return 0;

        return ps[ps_idx].time;
	}

    /// <summary>
    /// ループ回数設定
    /// </summary>
    /// <param name="n">ループ回数</param>
    public void SetLoopCount(int n)
    {
        // Init overwrites loop_max, so this only has an effect when called after Init.
        loop_max = n;
    }

    /// <summary>
    /// ループカウントをクリア
    /// </summary>
    public void ClearLoopCount()
    {
        loop_cnt = 0;
    }
	
    /// <summary>
    /// スタートカラー設定
    /// </summary>
    /// <param name="c"></param>
    /// <param name="ps_idx"></param>
    public void SetStartColor(Color c, int ps_idx = 0)
	{
        if (ps == null) return;
        if (ps_idx < 0 || ps.Length <= ps_idx) return;
        if (ps[ps_idx] == null) return;

        ps[ps_idx].startColor = c;
    }

    /// <summary>
    /// スタート遅延時間設定
    /// </summary>
    /// <param name="second"></param>
    /// <param name="ps_idx"></param>
    public void SetStartDelay(float second, int ps_idx = 0)
    {
        if (ps == null) return;
        if (ps_idx < 0 || ps.Length <= ps_idx) return;
        if (ps[ps_idx] == null) return;

        ps[ps_idx].startDelay = second;
    }

    /// <summary>
    /// 座標指定
    /// </summary>
    /// <param name="pos"></param>
    public void SetPos(Vector2 pos)
	{
        // rt comes from Init and is null when the object has no RectTransform.
        rt.anchoredPosition = pos;
    }

    /// <summary>
    /// スケール指定
    /// </summary>
    /// <param name="scale"></param>
    public void SetScale(Vector3 scale)
    {
        rt.localScale = scale;
    }

    /// <summary>
    /// スケール指定
    /// </summary>
    /// <param name="scale"></param>
    public void SetScale(float scale)
	{
		rt.localScale = new Vector3(scale, scale, scale);
	}
}
