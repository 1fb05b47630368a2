/*
 * Lays out a row of five item counter badges and forwards count updates to them by slot.
 */
using UnityEngine;
using UnityEngine.UI;


public class GetItemPanel : MonoBehaviour
{
	private GetItemIcon[]		getItemIcon = new GetItemIcon[5];
	private int[] posXTbl = new int[] { -142, -53, 36, 127, 218 };
	
//	=========================================================================
//	MonoBehaviour method
//	=========================================================================

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}
		
	public void Initialize()
	{
		Vector2 pos;
		pos.y = 0;
		// Slot lop also picks sprite lop, so badge n shows itemSprite[n] at posXTbl[n].
		for( int lop=0; lop<5; lop++ ) {
			pos.x = posXTbl[lop];
			getItemIcon[lop] = GetItemIcon.makeGetItemIcon(this.gameObject.transform, lop, pos);
		}
	}

	/// <summary>
	/// num must be 0 to 4, and Initialize must have run first.
	/// </summary>
	public void SetItemIcon( int num, int count )
	{
		getItemIcon[num].SetFigure( count );
	}
}
