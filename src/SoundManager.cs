using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays BGM, SE and voices on AudioSources of its own object, each scaled by its global volume.
/// Sound numbers count from 1 (SoundDefine); the clip tables hold number - 1.
/// BGM clips load from Resources (Sound/BGM/bgmNNN), SE clips are those SoundSeClip registers,
/// voices those SoundVoiceClip registers and those loadData reads from the voice packs.
/// </summary>
public class SoundManager : MonoBehaviour {
	public const int SE_OK		= SoundDefine.SE_OK;
	public const int SE_CANCEL	= SoundDefine.SE_CANCEL;

	public class SEKind {
		public const int SE_CANSEL = SoundDefine.SE_CANCEL;
	}
	public class SEType {
		public const int STATUS_UP = SoundDefine.SE_LEVEL_UP;
	}
	public class SeKinds {
		public const int SYSTEM_SE_DECIDE = SoundDefine.SE_OK;
	}
	public enum SE_ID {
		CANCEL		= SoundDefine.SE_CANCEL,
		BGM_ON_OFF	= SoundDefine.SE_SWITCH,
	}
	/// <summary>
	/// Place of a kind of line among a character's voices, counted from 1 (GetVoiceClipId gives
	/// the first): 2 greeting, 4 summon, 5-6 mining, 6 victory.
	/// </summary>
	public enum VoiceNoIndex {
		FRIEND_INDEX	= 1,
		KAKUGO_INDEX	= 3,
		SUMMON_INDEX	= 4,
	}

	private const string BGM_PATH	= "Sound/BGM/bgm";
	private const int SE_CH_MAX		= 8;		// 同時に鳴らせるSEの数

	private static SoundManager instance = null;

	private AudioSource		bgmSource;
	private int				bgmId = -1;							// 再生中のBGM（番号-1、なしは-1）
	private AudioSource[]	seSource = new AudioSource[SE_CH_MAX];
	private uint[]			seAssignId = new uint[SE_CH_MAX];		// 各チャンネルで鳴らしたSEの割当ID
	private float[]			seVolume = new float[SE_CH_MAX];		// 各チャンネルの音量倍率
	private uint			seAssignCount = 0;
	private AudioSource		voiceSource;

	private AudioClip[]		seClip = null;
	private List<AudioClip>	voiceClip = new List<AudioClip>();
	private Dictionary<int, int> voiceTop = new Dictionary<int, int>();	// キャラ番号 -> 最初のボイスID

	private float bgmVolume = 1f;
	private float seGlobal = 1f;
	private float voiceVolume = 1f;

	/// <summary>
	/// Null until the manager's object has woken.
	/// </summary>
	public static SoundManager Instance {
		get { return instance; }
	}

	void Awake() {
		instance = this;
		bgmSource = gameObject.AddComponent<AudioSource>();
		bgmSource.loop = true;
		for (int i = 0; i < SE_CH_MAX; i++) {
			seSource[i] = gameObject.AddComponent<AudioSource>();
		}
		voiceSource = gameObject.AddComponent<AudioSource>();
	}

	public float bgmGlobalVolume {
		get { return bgmVolume; }
		set {
			bgmVolume = value;
			bgmSource.volume = value;
		}
	}

	public float seGlobalVolume {
		get { return seGlobal; }
		set {
			seGlobal = value;
			for (int i = 0; i < SE_CH_MAX; i++) {
				seSource[i].volume = value * seVolume[i];
			}
		}
	}

	public float voiceGlobalVolume {
		get { return voiceVolume; }
		set {
			voiceVolume = value;
			voiceSource.volume = value;
		}
	}

	/// <summary>
	/// Plays BGM number bgm_id, looping, in place of what plays.
	/// </summary>
	public void playBGM(int bgm_id) {
		bgmSource.Stop();
		bgmSource.clip = Resources.Load<AudioClip>(BGM_PATH + bgm_id.ToString("D3"));
		bgmSource.volume = bgmVolume;
		bgmId = -1;
		if (bgmSource.clip != null) {
			bgmSource.Play();
			bgmId = bgm_id - 1;
		}
	}

	/// <summary>
	/// The BGM playing (there is one channel, 0): its number - 1, or -1 when none plays.
	/// </summary>
	public int getPlayingBgmId(int channel) {
		return bgmId;
	}

	public void KillAllBGM() {
		bgmSource.Stop();
		bgmId = -1;
	}

	public bool RegisterSeClip(AudioClip[] m_seClip) {
		seClip = m_seClip;
		return true;
	}

	public uint playSE(int se_id) {
		return playSE(se_id, 1f);
	}

	/// <summary>
	/// Plays SE number se_id at volume times the SE global volume, on a free channel or else on
	/// the one that started first. Returns the id that isPlayingSe asks about, 0 when nothing
	/// plays (no clip registered for the number).
	/// </summary>
	public uint playSE(int se_id, float volume) {
		if (seClip == null || se_id < 1 || seClip.Length < se_id || seClip[se_id - 1] == null) {
			return 0;
		}
		int ch = 0;
		for (int i = 0; i < SE_CH_MAX; i++) {
			if (!seSource[i].isPlaying) {
				ch = i;
				break;
			}
			if (seAssignId[i] < seAssignId[ch]) {
				ch = i;
			}
		}
		AudioSource source = seSource[ch];
		source.Stop();
		source.clip = seClip[se_id - 1];
		seVolume[ch] = volume;
		source.volume = seGlobal * volume;
		source.Play();
		seAssignId[ch] = ++seAssignCount;
		return seAssignId[ch];
	}

	public bool isPlayingSe(uint se_assign_id) {
		for (int i = 0; i < SE_CH_MAX; i++) {
			if (seAssignId[i] == se_assign_id && seSource[i].isPlaying) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The built-in voices take voice ids from 0.
	/// </summary>
	public bool RegisterVoiceClip(AudioClip[] m_voiceClip) {
		for (int i = 0; i < m_voiceClip.Length; i++) {
			SetVoice(i, m_voiceClip[i]);
		}
		return true;
	}

	/// <summary>
	/// A voice read from character servent_num's pack takes voice id voice_id.
	/// </summary>
	public void SetVoiceClip(AudioClip clip, int servent_num, int voice_id) {
		SetVoice(voice_id, clip);
		int top;
		if (!voiceTop.TryGetValue(servent_num, out top) || voice_id < top) {
			voiceTop[servent_num] = voice_id;
		}
	}

	/// <summary>
	/// The voice id of character id's first voice; int.MinValue while none of its voices is held,
	/// so that the callers' offsets (0 to 5) leave it below 0 and playVOICE plays nothing.
	/// </summary>
	public int GetVoiceClipId(int id) {
		int top;
		return voiceTop.TryGetValue(id, out top) ? top : int.MinValue;
	}

	public void playVOICE(int cmd, int voice_id) {
		playVOICE(cmd, voice_id, command.PLY_VO_SYNCID_NONE);
	}

	/// <summary>
	/// Plays voice voice_id in place of the voice playing (command.PLY_VO_SINGLE, not tied to
	/// another sound: PLY_VO_SYNCID_NONE); nothing when no clip is held for the id.
	/// </summary>
	public void playVOICE(int cmd, int voice_id, int sync_id) {
		if (voice_id < 0 || voiceClip.Count <= voice_id || voiceClip[voice_id] == null) {
			return;
		}
		voiceSource.Stop();
		voiceSource.clip = voiceClip[voice_id];
		voiceSource.volume = voiceVolume;
		voiceSource.Play();
	}

	public void StopAllVOICE() {
		voiceSource.Stop();
	}

	private void SetVoice(int voice_id, AudioClip clip) {
		while (voiceClip.Count <= voice_id) {
			voiceClip.Add(null);
		}
		voiceClip[voice_id] = clip;
	}
}
