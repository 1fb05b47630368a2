/*
 * Switches a settings button between an enabled look and a disabled look. Start and Update are
 * empty, so all of the work happens when DisablePanel is called.
 */
using UnityEngine;
using UnityEngine.UI;

// <summary>
// 設定画面ボタンクラス
// </summary>
public class ConfigButton : MonoBehaviour
{
    //=============================================
    // 起動処理
    //=============================================
    void Start()
    {

    }

    //=============================================
    // 更新処理
    //=============================================
    void Update()
    {

    }

    //*************************************
    // パネル有効/無効
    //*************************************
    public void DisablePanel(bool flag)
    {
        // Only r, g and b are changed, so the image's alpha is kept. Passing true tints the image
        // to 0.8 and blocks clicks, while false restores full white and allows clicks.
        Color color = this.GetComponent<Image>().color;

        if (flag == true)
        {
            color.b = 0.8f;
            color.g = 0.8f;
            color.r = 0.8f;

            this.GetComponent<Image>().color = color;
            this.GetComponent<Button>().interactable = false;
        }
        else
        {
            color.b = 1.0f;
            color.g = 1.0f;
            color.r = 1.0f;

            this.GetComponent<Image>().color = color;
            this.GetComponent<Button>().interactable = true;
        }
    }
}
