// Sound numbers under the names that some scenes use (SoundDefine holds the numbers).

public class Sound {
	public class BGM {
		public class ID {
			public const int MAIN = SoundDefine.BGM_MAIN;
		}
	}
}

public class cs {
	public class SE {
		public const int PUSH_START_BUTTON	= SoundDefine.SE_OK;	// 決定
		public const int COMMON_BUTTON2		= SoundDefine.SE_OK;	// 決定
	}
}

public enum SEID {
	SE_SYS_OK = SoundDefine.SE_OK,
}

/// <summary>
/// Voice play commands of SoundManager.playVOICE.
/// </summary>
public class command {
	public const int PLY_VO_SINGLE		= 0;	// 1つだけ鳴らす（鳴っているボイスは止める）
	public const int PLY_VO_SYNCID_NONE	= 0;	// 同期なし
}
