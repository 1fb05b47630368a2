/*
 * Renders a string of digits and punctuation as a row of sprite images under content_obj, one
 * cloned prefab per character. Callers set the slot count, glyph size, offset and alignment
 * through Initialize and the colour through SetFontColor. They then pass a value to one of the
 * SetFigure methods, which format it as text and hand it to MakeFigureIcon. MakeFigureIcon clears
 * the previous children, works out an alignment shift from the slot count, and lays the characters
 * out left to right, half the font size apart.
 */
using UnityEngine;
using UnityEngine.UI;

public class FontManager : MonoBehaviour {

    private const string PREFAB_PATH = "Prefab/FontNum32x64";

    /// <summary>
    /// Names for SetFontColor's color_mode (an index of fontColorNameTbl).
    /// </summary>
    public class FONT_COLOR {
        public const int DARK_BLUE = 3;
    }

    /// <summary>
    /// Cached result of loading PREFAB_PATH; it stays null until the first MakeFigureIcon call and
    /// is reused after that.
    /// </summary>
    private GameObject prefab_resource;

	/// <summary>
	/// Parent of the generated glyphs; it must be assigned before MakeFigureIcon, which parents to
	/// it without a null check, and every child of it is destroyed on each redraw.
	/// </summary>
	public GameObject content_obj;

    /// <summary>
    /// Indexed by the glyph number chosen in MakeFigureIcon: 0 to 9 are the digits themselves, 10
    /// to 13 the punctuation marks.
    /// </summary>
    private string[] fontNameTbl = {		// フォント名テーブル
	    "font_number_fat_0", "font_number_fat_1", "font_number_fat_2", "font_number_fat_3", "font_number_fat_4",
	    "font_number_fat_5", "font_number_fat_6", "font_number_fat_7", "font_number_fat_8", "font_number_fat_9",
	    "font_comma",			// カンマ
	    "font_colon",			// コロン
	    "font_slash", 			// スラッシュ
	    "font_period"};			// ピリオド

    /// <summary>
    /// Suffix appended to the glyph name to pick a colour variant; colorMode indexes it, so only 0
    /// to 4 are valid and other values throw when a string is drawn.
    /// </summary>
    private string[] fontColorNameTbl = {			// フォントカラー名のパス名
	    "",											// 白色
	    "w",										// あずき色
	    "g"	,										// 緑色
	    "_b",										// 水色
        "_r" };                                     // レッド

    private int colorMode = 0;						// フォントカラー指定モード
    /// <summary>
    /// Count of character slots that the CENTER and RIGHT modes pad against.
    /// </summary>
    private int number = 1;								// 使用可能桁数
    private int fontSize = 32;								// フォントサイズ
    private Vector2 offset;								// 出力オフセット
    public enum DispState
    {
        LEFT,		// 左寄せ
        RIGHT,		// 右寄せ
        CENTER,		// 中央寄せ
    }
    private DispState dispMode;					// 桁寄せの状態

    // Use this for initialization
    void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void RemoveNumberAll ()
    {
		// 既に登録されてる数字を削除
		if (content_obj != null) {
			// Destroy is deferred to the end of the frame, so within one MakeFigureIcon call the
			// old glyphs still sit beside the new ones until then.
			foreach (Transform childTransform in content_obj.transform) {
				Destroy (childTransform.gameObject);
			}
		}
    }

    // 初期化
    public void Initialize(int Number, int size)
    {
        number = Number;
        fontSize = size;
        offset = Vector2.zero;
        dispMode = DispState.LEFT;
    }

    public void Initialize(int Number, int size, Vector2 Offset)
    {
        number = Number;
        fontSize = size;
        offset = Offset;
        dispMode = DispState.LEFT;
    }

    public void Initialize(int Number, int size, Vector2 Offset, DispState DispMode)
    {
        number = Number;
        fontSize = size;
        offset = Offset;
        dispMode = DispMode;
    }

    public void SetFigureLong(long Figure)
    {
        // Groups thousands with the current culture's separator, so 1234567 becomes "1,234,567"
        // under an English culture.
        string tmp = string.Format("{0:#,0}", Figure);

        MakeFigureIcon(tmp);
    }

    public void SetFigureFloat(float Figure)
    {
        // The int cast drops the fraction toward zero, so 12.9 shows as "12".
        string tmp = string.Format("{0:#,0}", (int)Figure);

        MakeFigureIcon(tmp);
    }

    public void SetFigureDouble(double Figure)
    {
        string tmp = string.Format("{0:#,0}", (long)Figure);

        MakeFigureIcon(tmp);
    }

    public void SetFigureFloat2(float Figure)
    {
        // The "F" format keeps two decimals, so 3.5 becomes "3.50", and its period maps to the
        // period glyph.
        string tmp = Figure.ToString("F");

        MakeFigureIcon(tmp);
    }

    public void SetFigureString(string strValue)
    {
        MakeFigureIcon (strValue);
    }

    public void MakeFigureIcon(string strValue)
    {
		if (prefab_resource == null) {
			prefab_resource = Resources.Load (PREFAB_PATH) as GameObject;
		}

        GameObject tmpIcon;																// クローンされた数字イメージ
        int count = 0;
        int fontDataNo;
        Vector3 refPosition = Vector3.zero;
        RectTransform rtf;
        Vector2 sizeData;
        Vector2 outputOffset;
        int writeNumber;

        RemoveNumberAll ();

        // 描画基準位置，サイズ
        {
            // The width is half the font size and the height is 64 * (size / 32) / 2, which equals
            // the size; for size 32 each glyph is 16 by 32.
            sizeData.x = fontSize / 2.0f;
            sizeData.y = 64.0f * (fontSize / 32.0f) / 2.0f;
        }

        // スクロールビューの基準位置取得
        {
            outputOffset = offset;
        }

        // 表示モードに伴うオフセット補正
        {
            if (dispMode == DispState.CENTER)
            {
                // Padding slots are number minus the string length, clamped at zero; centring
                // shifts by half their width (each slot is fontSize / 2 wide), so number 6,
                // "1,234" and size 32 give 1 slot and a shift of 8.
                writeNumber = number - strValue.Length;
                if (writeNumber < 0)
                {
                    writeNumber = 0;
                }
                outputOffset.x += fontSize * writeNumber / 4.0f;
            }
            else if (dispMode == DispState.RIGHT)
            {
                writeNumber = number - strValue.Length;
                if (writeNumber < 0)
                {
                    writeNumber = 0;
                }
                // Right alignment shifts by the full padding width, which is 16 in the same
                // example.
                outputOffset.x += fontSize * writeNumber / 2.0f;
            }
        }

        for (int i = 0; i < strValue.Length; i++)
        {
            // Characters other than digits and , : / . fall back to glyph 12, so the minus sign of
            // a negative value is drawn with the slash image.
            if (strValue[i] == ',')
            {
                // カンマが入力された時
                fontDataNo = 10;
            }
            else if (strValue[i] == ':')
            {
                // コロンが入力された時
                fontDataNo = 11;
            }
            else if (strValue[i] == '/')
            {
                // スラッシュが入力された時
                fontDataNo = 12;
            }
            else if (strValue[i] == '.')
            {
                // ピリオドが入力された時
                fontDataNo = 13;
            }
            else if ('0' <= strValue[i] && strValue[i] <= '9') {
                // 数字イメージの時
                fontDataNo = strValue[i] - '0';
                // 数値と取得データ番号は同一なので，そのまま代入
            }
			else{
				// 該当データがない時
				fontDataNo = 12;
			}

            tmpIcon = Instantiate(prefab_resource);			// Number_Figureオブジェクトを生成
            tmpIcon.transform.SetParent(content_obj.transform, false);

            tmpIcon.name = string.Format("icon_{0:000000}", i);       // iconに連番を付加

            // For example, digit 7 with colorMode 3 loads "images/Font/font_number_fat_7_b"; if no
            // sprite is found, Resources.Load returns null and the Image gets no sprite.
            string path = "images/Font/" + fontNameTbl[fontDataNo] + fontColorNameTbl[colorMode];
            Sprite sp = Resources.Load<Sprite>(path);
            tmpIcon.GetComponent<Image>().sprite = sp;

            // Glyphs step by fontSize / 2 in integer arithmetic; y and z stay zero, so every glyph
            // shares one baseline.
            refPosition.x = (count * (fontSize / 2)) + outputOffset.x;

            rtf = (RectTransform)tmpIcon.transform;
            rtf.anchoredPosition = refPosition;
            rtf.sizeDelta = sizeData;

            count++;																		// 回収値用意

        }

    }

    /// <summary>
    /// Takes effect on the next MakeFigureIcon call; glyphs already drawn keep their sprites.
    /// </summary>
    public void SetFontColor(int color_mode)
    {
        colorMode = color_mode;
    }

    public void SetFontDispState(DispState mode)
    {
        dispMode = mode;
    }
}
