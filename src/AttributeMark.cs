/*
 * Shows a sprite mark for an attribute number under a parent RectTransform, offset from whatever
 * position the owner passes to SetPos. Init creates the object hidden and inactive, so the owner
 * must activate the GameObject and call SetVisible(true) to show it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttributeMark
{
	//-------------------------
	// 初期化
	public void Init(RectTransform parent_rt, int i_attribute)
	{
		GameObject root = new GameObject();
		rt = root.AddComponent<RectTransform>();
		img = root.AddComponent<Image>();

		// Parentを設定
		rt.SetParent( parent_rt, false );
		rt.sizeDelta = new Vector2(150, 87);

		attribute = i_attribute;

		string imageAssetName;
		// Only attributes 1 to 5 have a sprite; any other value loads with an empty path.
		switch( attribute ) {
		case 1:
			imageAssetName = "images/Defence/Navi/elem_footer_bl";
			break;
		case 2:
			imageAssetName = "images/Defence/Navi/elem_footer_gray";
			break;
		case 3:
			imageAssetName = "images/Defence/Navi/elem_footer_green";
			break;
		case 4:
			imageAssetName = "images/Defence/Navi/elem_footer_rd";
			break;
		case 5:
			imageAssetName = "images/Defence/Navi/elem_footer_pu";
			break;
		default:
			imageAssetName = string.Empty;
			break;
		}
		var imageSprite = Resources.Load<Sprite>( imageAssetName );
		img.sprite = imageSprite;

		SetPosOffset(new Vector2(0, 29));

		dontMoveY = false;

		SetVisible(false);

		rt.gameObject.SetActive( false );
	}

	//-------------------------
	// 外部呼出し用関数
	public RectTransform GetTransform()
	{
		return rt;
	}

	public void SetPos( Vector2 pos )
	{
		if( dontMoveY ) {
			// With dontMoveY set, only X follows the caller: pos (100, 50) with offset (0, 29)
			// gives X 100 and keeps the current Y.
			rt.anchoredPosition = new Vector2( pos.x + posOffset.x, rt.anchoredPosition.y );	
		} else {
			// Otherwise both axes follow, so the same call gives (100, 79).
			rt.anchoredPosition = pos + posOffset;
		}
	}

	public void SetPosOffset( Vector2 pos )
	{
		posOffset = pos;
	}

	public void SetVisible(bool visible)
	{
		img.enabled = visible;
	}

	public void SetScale( Vector2 sca )
	{
		rt.localScale = sca;
	}


	public void SetDontYset(bool dont_move_y)
	{
		dontMoveY = dont_move_y;
	}


	public void SetSiblingIndex(int i_s_idx)
	{
		if(rt != null)
		{
			rt.SetSiblingIndex(i_s_idx);
		}
	}

	int attribute;

	// root RectTransform
	RectTransform rt;

	Image img;

	Vector2 posOffset;

	bool dontMoveY;
}
