/*
 * Plays an opening sequence. After the fade-in, the image holder scrolls up while a series of
 * sprites each fades in, holds and fades out, each starting at its own count. onUpdate then moves
 * seq through a short pause, a fade-out and the switch to the episode scene. SkipButton jumps
 * straight to the fade-out step.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneOpening : SceneBase
{
    private const float MAX_HEIGHT = 4544;

    public RectTransform rt_img;
    public Image image;
    /// <summary>
    /// Parallel arrays indexed by appear_idx: appear_value gives the cnt at which each sprite
    /// starts, and appear_wait gives its hold time in updates.
    /// </summary>
    public Sprite[] appear_sp;
    public int[] appear_value;
    public int[] appear_wait;

    /// <summary>
    /// Alpha change per update; at 0.01 each fade in or out lasts about 100 updates.
    /// </summary>
    public float appear_spd = 0.01f;

    /// <summary>
    /// seq steps: 0 scroll, 1 pause, 2 wait for fade-out.
    /// </summary>
    private int seq;
    private int cnt;
    private int cnt_max;
    private int appear_idx;
    /// <summary>
    /// 0 wait for start count, 1 fade in, 2 hold, 3 fade out.
    /// </summary>
    private int appear_state;
    private float appear_alpha;
    private int appear_wait_work;

    protected override void onCreate()
    {
        Module.GetInstance().SideMaskEnabled();
        SoundManager.Instance.playBGM(62);

        cnt_max = 2700;

        Vector3 pos = rt_img.anchoredPosition;

        pos.y = 0;

        rt_img.anchoredPosition = pos;

        // Starts transparent, so nothing shows until the first sprite is due.
        image.color = new Color(1, 1, 1, 0);

        if (Fade.IsCanUseFade())
        {
            Fade.FadeIn();
        }
    }

    protected override void onUpdate()
    {
        switch (seq)
        {
            case 0:
                if (!Fade.IsInEnd())
                {
                    break;
                }

                // cnt runs from 0 to cnt_max inclusive, so the last position is exactly 3408.
                if (cnt > cnt_max)
                {
                    cnt = 0;
                    seq++;
                    break;
                }

                Vector3 pos = rt_img.anchoredPosition;

                // Linear scroll; for example, cnt 1350 of 2700 gives y = 1704.
                pos.y = ((3408.0f / cnt_max) * cnt);

                rt_img.anchoredPosition = pos;

                switch (appear_state)
                {
                    case 0:
                        // Once every entry has been shown, state 0 stays idle for the rest of the
                        // scroll.
                        if (appear_idx < appear_value.Length)
                        {
                            if (appear_value[appear_idx] <= cnt)
                            {
                                image.sprite = appear_sp[appear_idx];

                                appear_alpha = 0;

                                image.color = new Color(1, 1, 1, appear_alpha);

                                appear_state++;
                            }
                        }
                        break;

                    case 1:
                        appear_alpha += appear_spd;

                        if (appear_alpha > 1)
                        {
                            image.color = new Color(1, 1, 1, 1);

                            appear_wait_work = appear_wait[appear_idx];

                            appear_state++;
                        }
                        else
                        {
                            image.color = new Color(1, 1, 1, appear_alpha);
                        }
                        break;

                    case 2:
                        appear_wait_work--;

                        if (appear_wait_work <= 0)
                        {
                            appear_alpha = 1;

                            appear_state++;
                        }
                        break;

                    case 3:
                        appear_alpha -= appear_spd;

                        if (appear_alpha <= 0)
                        {
                            image.color = new Color(1, 1, 1, 0);

                            // The next sprite waits for its own start count, but if that count has
                            // already passed, it appears on the next update.
                            appear_idx++;
                            appear_state = 0;
                        }
                        else
                        {
                            image.color = new Color(1, 1, 1, appear_alpha);
                        }
                        break;
                }
                cnt++;
                break;

            case 1:
                // Holds about 30 updates after the scroll before fading out.
                if (cnt >= 30)
                {
                    Fade.SetSpeed(1.0f / 30);
                    Fade.FadeOut();
                    seq++;
                    return;
                }
                cnt++;
                break;

            case 2:
                if (Fade.IsOutEnd())
                {
                    // Restores a faster fade speed before changing scene.
                    Fade.SetSpeed(1.0f / 10);
                    StartScene("episode", null);
                }
                break;
        }
    }

    public void SkipButton()
    {
        // Keeps repeated presses from restarting a fade-out that is already under way.
        if (seq != 2)
        {
            Fade.SetSpeed(1.0f / 30);
            Fade.FadeOut();
            seq = 2;
        }
    }
}
