using DataBase;

/// <summary>
/// One-time tutorial flags, kept in UsrEntry.tutorial_flag_list as one character per flag ('1'
/// once set). Flag and the Define.TUTORIAL_FLAG_* numbers index the same list; a flag past the end
/// of the list is not set.
/// </summary>
public static class tutorialControl {
	public enum Flag {
		RECOVERYMSG	= Define.TUTORIAL_FLAG_TIRED,		// 疲れたユニットの説明
		ROULETTE	= Define.TUTORIAL_FLAG_ROULETTE,	// ルーレットの説明
		ISLANDOPEN3	= Define.TUTORIAL_FLAG_BATTLE06 + 1,	// 島3開放の説明
	}

	/// <summary>
	/// 1 when the flag is set, 0 when not.
	/// </summary>
	public static int getTutorialFlag(UsrEntry usrEntry, int flag) {
		string list = usrEntry.tutorial_flag_list;
		if (list == null || list.Length <= flag) {
			return 0;
		}
		return list[flag] - '0';
	}

	/// <summary>
	/// Sets one flag in the entry, lengthening the list with unset flags as needed; the others
	/// keep their values.
	/// </summary>
	public static void setTutorialFlag(UsrEntry usrEntry, int flag) {
		string list = usrEntry.tutorial_flag_list ?? string.Empty;
		char[] flags = list.PadRight(flag + 1, '0').ToCharArray();
		flags[flag] = '1';
		usrEntry.tutorial_flag_list = new string(flags);
	}
}
