/*
 * Reveals a dialogue line one character at a time. SetTalkStart stores the line and clears the
 * display, Update lengthens the shown prefix over frames, and TalkFlush shows the whole line at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

public class TalkPanel : MonoBehaviour
{
    public Text name_left_text;
    public Text name_right_text;
    public Text talk_text;

    string talk_str;
    int str_cnt = 0;
    float seek = 0;
    float seek_spd = 0.1f;

    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
        // The reveal stops once the shown text equals the full line, so calling TalkFlush also
        // ends it.
        if(talk_str != null && talk_str != talk_text.text)
        {
            // seek gains seek_spd every frame. At the default 0.1, one more character appears
            // every 10 frames; at 0.5, one appears every 2 frames.
            seek += seek_spd;
            if(seek >= 1)
            {
                seek -= 1;
                str_cnt++;
                talk_text.text = talk_str.Substring(0, Mathf.Min(str_cnt, talk_str.Length));
            }
        }
    }

    public void SetTalkSpeed(float spd)
    {
        seek_spd = spd;
    }

    public void TalkFlush()
    {
        talk_text.text = talk_str;
    }

    public void SetName(string name_left, string name_right)
    {
        if(name_left_text != null)
        {
            name_left_text.text = name_left;
        }
        if (name_right_text != null)
        {
            name_right_text.text = name_right;
        }
    }

    public void SetTalkStart(string talk)
    {
        talk_str = talk;
        talk_text.text = string.Empty;
        str_cnt = 0;
        seek = 0;
    }
}
