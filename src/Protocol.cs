/// <summary>
/// Reply codes (DB_Result.rc) by name, with the numbers the callers' comments give them.
/// </summary>
public class Protocol {
	public enum UnitReturnCode {
		SUCCESS = 0,
	}

	public enum ReturnCode {
		NO_USER			= 3,	// 該当のデータが存在しません
		LACK_OF_ITEM	= 5,	// プレイヤーにアイテム個数が足りません
		// No comment numbers these; they follow the last numbered code (10).
		LACK_OF_GOLD	= 11,
		LACK_OF_JEWEL	= 12,
		LACK_OF_STAMINA	= 13,
	}
}
