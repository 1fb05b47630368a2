/// <summary>
/// The island map's row of mine slots (MineManager): 0-7 left of the tower, 8-15 right of it.
/// </summary>
public class HaremMapObject {
	public enum ID {
		NONE	= 0,	// no mine in the slot (SuspendParam.AppearMineIds)
		NORMAL1	= 7,	// the two slots beside the tower, which never hold a mine
		NORMAL2	= 8,
		MAX		= 16,	// number of slots
	}
}
