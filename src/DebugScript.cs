/*
 * Draws a debug layout overlay under a parent that SetGuideParent registers; until that is called,
 * AddMakeGuide and RemoveGuide do nothing. AddMakeGuide first calls RemoveGuide, then builds a
 * "Guide" object holding a strip of 23 tiles and six translucent coloured rectangles. RemoveGuide
 * finds the first child named "Guide" and destroys it together with its children. Every image has
 * raycastTarget off so the overlay does not catch input.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugScript
{
	// ガイド基準位置
	const float	GUIDE_BASE_Y		= 575.0f + 50.0f;

	public DebugScript ()
	{
	}

	/// <summary>
	/// Static, so one parent is shared by every call.
	/// </summary>
	static Transform t_guide_parent		= null;

	public static void SetGuideParent( Transform i_guide_parent )
	{
		t_guide_parent = i_guide_parent;
	}

	public static void AddMakeGuide()
	{
		if( t_guide_parent == null ){ return; }

		// Clearing first keeps repeated calls from stacking several overlays.
		RemoveGuide();

		GameObject go_guide_top	= new GameObject();
		go_guide_top.name		= "Guide";
		go_guide_top.AddComponent<RectTransform>();
		go_guide_top.transform.SetParent( t_guide_parent, false );

			// 試供品
			for( int ii = 0; ii < 23; ++ii )
			{
				GameObject go			= new GameObject();
				go.name					= string.Format( "g_1{0:00}", ii );
				RectTransform info		= go.AddComponent<RectTransform>();
				info.SetParent( go_guide_top.transform, false );
				info.sizeDelta			= new Vector2( 128, 20.25f );
				// Centres run from -1472 + 64 = -1408 for tile 0 to 1408 for tile 22, so the
				// 128-wide tiles cover -1472 to 1472 evenly about x = 0.
				info.anchoredPosition	= new Vector3( -1472 + (128 * ii) + (128/2), GUIDE_BASE_Y );
				Image img				= go.AddComponent<Image>();
				// The format argument is fixed at 0, so every tile loads the same sprite.
				string tex_name = string.Format("images/tower/test_tower_{0:0000}", 0);
				Sprite	sp		= Resources.Load<Sprite>( tex_name );
				img.sprite		= sp;
				// Even tiles are tinted and odd tiles keep the default white, which makes the tile
				// edges visible.
				if( ii % 2 == 0 ){ img.color = new Color( 0, (171.0f/255.0f), (164.0f/255.0f), 1 ); }
				img.raycastTarget		= false;
			}

		// SafeArea
			for( int ii = 0; ii < 6; ++ii )
			{
				// The rectangles mirror about x = 0: 0, 1 and 2 span -1344..-1088, -1088..-832 and
				// -832..-320, while 5, 4 and 3 span 320..832, 832..1088 and 1088..1344.
				GameObject go			= new GameObject();
				go.name					= string.Format( "g_2{0:00}", ii );
				RectTransform info		= go.AddComponent<RectTransform>();
				info.SetParent( go_guide_top.transform, false );
				Vector3		vec			= Vector3.zero;
				Image img				= go.AddComponent<Image>();
				if( ii == 0 )
				{
					info.sizeDelta		= new Vector2( 256, 480 );
					vec					= new Vector3( -1344, 614.875f, 0 );
					// anchoredPosition is the rectangle's centre, so half the size is added to
					// start from a top-left corner at (-1344, 614.875); for ii 0 this gives a
					// centre of (-1216, 374.875).
					vec.x				+= info.sizeDelta.x / 2;	/* 左端からの位置 */
					vec.y				-= info.sizeDelta.y / 2;	/* 上端からの位置 */
					img.color			= new Color( 1, 0, 0, 0.25f );
				}
				else if( ii == 1 )
				{
					info.sizeDelta		= new Vector2( 256, 480 );
					vec					= new Vector3( -1344, 614.875f, 0 );
					vec.x				+= info.sizeDelta.x / 2;	/* 左端からの位置 */
					vec.y				-= info.sizeDelta.y / 2;	/* 上端からの位置 */
					vec.x				+= 256;		/* 横に移動 */
					img.color			= new Color( 0, 1, 0, 0.25f );
				}
				else if( ii == 2 )
				{
					info.sizeDelta		= new Vector2( 512, 480 );
					vec					= new Vector3( -1344, 614.875f, 0 );
					vec.x				+= info.sizeDelta.x / 2;	/* 左端からの位置 */
					vec.y				-= info.sizeDelta.y / 2;	/* 上端からの位置 */
					vec.x				+= 512;		/* 横に移動 */
					img.color			= new Color( 0, 0, 1, 0.25f );
				}
				else if( ii == 3 )
				{
					info.sizeDelta		= new Vector2( 256, 480 );
					vec					= new Vector3( -1344, 614.875f, 0 );
					vec.x				+= info.sizeDelta.x / 2;	/* 左端からの位置 */
					vec.y				-= info.sizeDelta.y / 2;	/* 上端からの位置 */
					vec.x				+= 2432;		/* 横に移動 */
					img.color			= new Color( 1, 0, 0, 0.25f );
				}
				else if( ii == 4 )
				{
					info.sizeDelta		= new Vector2( 256, 480 );
					vec					= new Vector3( -1344, 614.875f, 0 );
					vec.x				+= info.sizeDelta.x / 2;	/* 左端からの位置 */
					vec.y				-= info.sizeDelta.y / 2;	/* 上端からの位置 */
					vec.x				+= 2176;		/* 横に移動 */
					img.color			= new Color( 0, 1, 0, 0.25f );
				}
				else if( ii == 5 )
				{
					info.sizeDelta		= new Vector2( 512, 480 );
					vec					= new Vector3( -1344, 614.875f, 0 );
					vec.x				+= info.sizeDelta.x / 2;	/* 左端からの位置 */
					vec.y				-= info.sizeDelta.y / 2;	/* 上端からの位置 */
					vec.x				+= 1664;		/* 横に移動 */
					img.color			= new Color( 0, 0, 1, 0.25f );
				}
				info.anchoredPosition	= vec;
				img.raycastTarget		= false;
			}
	}

	public static void RemoveGuide()
	{
		if( t_guide_parent == null ){ return; }

		// The break stops after the first match, so only one "Guide" object is removed per call.
		foreach( Transform t_guide_top in t_guide_parent )
		{
			if( t_guide_top.gameObject.name == "Guide" )
			{
				foreach( Transform t_guide in t_guide_top.transform )
				{
					GameObject.Destroy( t_guide.gameObject );
				}

				GameObject.Destroy( t_guide_top.gameObject );
				break;
			}
		}
	}
}
