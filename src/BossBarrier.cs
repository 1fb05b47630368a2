/*
 * Drives a boss barrier overlay and its weak-point markers. MakeBarrier instantiates the barrier
 * prefab and four weak-point markers under the given parents, then Initialize leaves the barrier
 * in the Erase state. barrierSet chooses which barrier images show and where the markers go.
 * barrierApear fades the barrier in, after which it pulses through a table of alpha values, and
 * barrierClear fades it out until isErase reports true. Update runs barrierAnime each frame, and
 * barrierAnime does nothing while setAnimeEnable(false) is in force.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossBarrier : MonoBehaviour
{
	/// <summary>
	/// Static, so every BossBarrier shares these four markers; each MakeBarrier call overwrites
	/// them and releaseWeakPoint destroys whatever they currently hold.
	/// </summary>
	static GameObject[] weakPointRoot = new GameObject[4];

	BossBarrier.MoveState moveState;
    int animeTimer;
    int animeCount;

    public enum MoveState
    {
        Erase = 0,      // 消去
        Apear,          // 登場
        Clear,          // 消去2
        Normal,         // 通常
    }

    public GameObject[] barrierObj;
    bool animeEnable;
    int animeTimer2;
    int animeCount2;
	public GameObject[] weakPointObj;//弱点

    /// <summary>
    /// Each row is a hold time in frames and an index into animeAlpha; a negative hold marks the
    /// end and sends the Normal pulse back to row 0. With these values the barrier holds full alpha
    /// for 32 frames, steps down every 2 frames to 32/256, holds that for 32 frames, then steps
    /// back up.
    /// </summary>
    int[,] animeTbl = new int[,] {  // Breakしてからの時間, アルファテーブルの番号
		{32, 0}, {2, 1}, {2, 2}, {2, 3}, {2, 4}, {32, 5}, {2, 4}, {2, 3}, {2, 2}, {2, 1}, {-1, 0}
    };
    /// <summary>
    /// Alpha in 256ths; the animation divides by 256, so 256 is fully opaque.
    /// </summary>
    int[] animeAlpha = new int[] { 256, 212, 167, 122, 77, 32 };

    static public BossBarrier MakeBarrier(Transform rt, Transform weak_obj)
    {
        Object resource = Resources.Load("Prefab/BossBarrier");
        GameObject obj = Instantiate(resource) as GameObject;
        BossBarrier scr = obj.GetComponent<BossBarrier>();

        //弱ポイントの表示
        Object weak_resource = Resources.Load("Prefab/WeakPoint");
        for(int i= 0;i<4;i++){
            weakPointRoot[i] = Instantiate(weak_resource) as GameObject;
            weakPointRoot[i].transform.SetParent(weak_obj,false);
        }

        obj.transform.SetParent(rt, false);

        scr.Initialize();

        return scr;
	}
	
	void Initialize()
    {
        animeTimer = -1;
        animeCount = 0;
        barrierAnime();

        animeEnable = true;
        moveState = MoveState.Erase;
        weakPointObj[0].SetActive(false);
    }

    public void releaseWeakPoint()
    {
        for(int i=0;i<4;i++)
        {
            Destroy(weakPointRoot[i]);
        }
    }

    // Use this for initialization
    void Start()
    {

    }
	
	// Update is called once per frame
	void Update()
    {
        barrierAnime();
    }

    public void setAnimeEnable(bool anime_enable)
    {
        animeEnable = anime_enable;
    }

    /// <summary>
    /// status holds one entry per barrier slot; a 0 hides that barrier and places the next unused
    /// weak-point marker beside it, so markers fill from index 0 upward whichever slots are open.
    /// Example: status {1,0,1,0} hides slots 1 and 3 and puts marker 0 at y 100 and marker 1 at y
    /// -200.
    /// </summary>
    public void barrierSet(int[] status)
    {
		for (int i = 0; i < 4; i++) {
			weakPointRoot[i].SetActive(false);
		}

        int weak_point_id = 0;

        for (int i = 0; i < 4; i++)
        {
            if (status[i] == 0)
            {
                barrierObj[i].SetActive(false);

                //弱点の設定
                weakPointRoot[weak_point_id].SetActive(true);
                RectTransform weak_point_rt = weakPointRoot[weak_point_id].GetComponent<RectTransform>();

				// Slots are 150 units apart, from y 250 for slot 0 down to y -200 for slot 3, at a
				// fixed x of 140.
				weak_point_rt.anchoredPosition = new Vector2(140, 250 - (150 * i));
				weak_point_id++;
			}
			else
			{
				barrierObj[i].SetActive(true);
			}
        }
    }

    // Barrier登場開始
    public void barrierApear()
    {
        gameObject.SetActive(true);
         animeTimer = -1;
        animeCount = 0;
        moveState = MoveState.Apear;

		for (int i = 0; i < 4; i++) {
			weakPointRoot[i].SetActive(false);
		}
    }

    // Barrier消去開始
    public void barrierClear()
    {
        animeTimer2 = -1;
        animeCount2 = 0;
        // During the fade-in animeCount holds the fade step, up to 32, not a row of animeTbl,
        // which has only 11 rows; it is reset to row 0 before the Clear state reads it as a table
        // index.
        if (moveState == MoveState.Apear)
        {
            animeCount = 0;
        }
        moveState = MoveState.Clear;

		for (int i = 0; i < 4; i++) {
			weakPointRoot[i].SetActive(false);
		}
    }

    // Barrierの登場 表示アニメ
    void barrierAnime()
    {
        if (!animeEnable)
        {
            return;
        }

        switch (moveState)
        {
            // animeTimer starts at -1, so the first frame sees 0 and applies row 0 before any hold
            // time is counted.
            case MoveState.Normal:
                animeTimer++;
                if (animeTimer == 0)
                {
                    animeCount = 0;

                    for (int i = 0; i < 6; i++)
                    {
                        barrierObj[i].GetComponent<Image>().color
                                = new Color(1.0f, 1.0f, 1.0f, animeAlpha[animeTbl[animeCount, 1]] / 256.0f);
                    }
                }

                // When the current row's hold has elapsed, advance one row; the wrap happens here
                // so animeCount never rests on the terminating row.
                if (animeTimer >= animeTbl[animeCount, 0])
                {
                    animeTimer = 0;

                    animeCount++;
                    if (animeTbl[animeCount, 0] < 0)
                    {
                        animeCount = 0;
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        barrierObj[i].GetComponent<Image>().color
                                = new Color(1.0f, 1.0f, 1.0f, animeAlpha[animeTbl[animeCount, 1]] / 256.0f);
                    }
                }

                break;

            case MoveState.Apear:
                animeTimer++;
                if (animeTimer == 0)
                {
                    animeCount = 0;

                    for (int i = 0; i < 6; i++)
                    {
                        barrierObj[i].GetComponent<Image>().color
                                = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    }
                }

                // animeTimer is not reset here, so after a 5-frame delay alpha rises by 8 every
                // frame and reaches 256 at step 32. It then hands over to Normal with the timer at
                // -1, so Normal restarts from row 0.
                if (animeTimer >= 5)
                {
                    animeCount++;
                    int alpha = animeCount * 8;
                    if (alpha >= 256)
                    {
                        alpha = 256;
                        moveState = MoveState.Normal;
                        animeTimer = -1;
                        animeCount = 0;
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        barrierObj[i].GetComponent<Image>().color
                                = new Color(1.0f, 1.0f, 1.0f, alpha / 256.0f);
                    }
                }
                break;

            case MoveState.Erase:      // 何も画像が出ていないとき
				for (int i = 0; i < 6; i++) {
					barrierObj[i].GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                    

                }
                break;

            case MoveState.Clear:
                // The fade-out multiplies the alpha of the current pulse row by a factor falling
                // from 256 by 8 per frame. The barrier therefore fades from whatever brightness it
                // had, reaches 0 after 32 frames and switches to Erase.
                int alpha2 = animeAlpha[animeTbl[animeCount, 1]];

                animeCount2++;
                int alpha3 = 256 - animeCount2 * 8;
                if (alpha3 <= 0)
                {
                    alpha3 = 0;
                    moveState = MoveState.Erase;        // Clear終了
                }

                for (int i = 0; i < 6; i++)
                {
                    barrierObj[i].GetComponent<Image>().color
                            = new Color(
                                1.0f, 1.0f, 1.0f,
                                (alpha2 * alpha3) / 256.0f / 256.0f);
                }
                break;
        }
    }

    public bool isErase()
    {
        if (moveState == MoveState.Erase)
        {
            return true;
        }

        return false;
    }


}
