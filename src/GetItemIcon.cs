/*
 * Builds an item counter badge. makeGetItemIcon instantiates the prefab at a given anchored
 * position and calls Initialize. Initialize picks the item sprite by index and attaches a numeric
 * FontManager under subObj[SUB_OBJ_NUM] showing 0, and SetFigure later changes that number.
 */
using UnityEngine;
using UnityEngine.UI;

using SE.NetClient;

public class GetItemIcon : MonoBehaviour
{
	public const int SUB_OBJ_ITEM = 0;
	public const int SUB_OBJ_NUM = 1;
	public const int SUB_OBJ_MAX = 2;
	
	public enum State {
		NONE = 0,
		
		END,
	}
	private State state;
	
	public  GameObject[]		subObj;
	public	Sprite[]			itemSprite;
	private const string PREFAB_FONT_PATH = "Prefab/FontText";
	private GameObject prefab_font_resource;
	private FontManager FMobject;
	private int   oldNum;
		
	public static GetItemIcon makeGetItemIcon(Transform t_parent, int num, Vector2 pos)
	{
		GameObject prefab_resource = Resources.Load("Prefab/GetItemIcon") as GameObject;
		GameObject instance_ins = (GameObject)Instantiate(prefab_resource);
		GetItemIcon sys_use = instance_ins.GetComponent<GetItemIcon> ();
		instance_ins.GetComponent<RectTransform>().anchoredPosition = new Vector2( pos.x, pos.y );
		instance_ins.transform.SetParent (t_parent, false);
		sys_use.Initialize ( num );
		return sys_use;
	}
	
	private void Start()
	{
	}
	
	private void Update()
	{
	}
		
	public void Initialize( int num )
	{
		// num indexes itemSprite directly, so it must lie within the array assigned on the prefab.
		Sprite sp = itemSprite[ num ];
		GetComponent<Image>().sprite = sp;
		FMobject = DispParam(1 , 2, 36, 1);
		FMobject.SetFigureLong( 0 );
		// oldNum mirrors the displayed 0, so a following SetFigure(0) does nothing.
		oldNum  = 0;
	}

	private FontManager DispParam(int objNum , int length, int fontSize, int font_color = 0)
	{		
		// The font prefab is loaded once per badge and then reused.
		if (prefab_font_resource == null) {
			prefab_font_resource = Resources.Load (PREFAB_FONT_PATH) as GameObject;
		}

		GameObject instance_ins = (GameObject)Instantiate(prefab_font_resource);
		RectTransform rect = subObj[objNum].GetComponent<RectTransform>();

		FontManager ret;

		Vector2 pos = new Vector2 ();
		pos = rect.sizeDelta;
		// Left edge of the slot plus a quarter of the font size: for a 100-wide slot and size 36,
		// -50 + 9 = -41.
		pos.x = -pos.x / 2 + fontSize / 4f;
		pos.y = 0;
		instance_ins.transform.SetParent(subObj[objNum].transform, false);
		ret = instance_ins.GetComponent<FontManager>();
		ret.Initialize(length, fontSize, pos, FontManager.DispState.RIGHT);
		ret.SetFontColor( font_color );
		return ret;
	}

	public void SetFigure(int num)
	{
		// Redraws only when the value changes.
		if ( num != oldNum ) {
			FMobject.SetFigureLong(num);
			oldNum = num;
		}
	}
}
