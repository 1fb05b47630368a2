/*
 * Exercises the scene framework, the asset buffer manager, SoundManager and the connect-error
 * popup through a host that advances frames on request. Each test calls TestEnv.Begin first,
 * directly or through StartFirst or MakeSoundManager. It then acts and runs frames with
 * Host.RunFrame or Host.RunUntil until the expected state holds. TestScene carries a message from
 * one scene to the next in an Intent, and Script finds that scene's TestScene on its root object
 * named "script".
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FrameworkTests
{
	// A scene's script: StartScene hands a message on in the intent; the next scene reads it.
	class TestScene : SceneBase
	{
		/// <summary>
		/// Filled by onUpdate from the intent the scene was started with; the first test polls it
		/// to know the hand-over has finished.
		/// </summary>
		public string message;

		public void Go(string sceneName, string msg)
		{
			Intent intent = new Intent();
			intent.Set("message", msg);
			StartScene(sceneName, intent);
		}

		protected override void onUpdate()
		{
			// The null check covers a scene not started through StartScene, as "first" is when
			// StartFirst loads it directly.
			if (GetIntent() != null) message = GetIntent().Get<string>("message");
		}
	}

	static TestScene Script(string sceneName)
	{
		// FirstOrDefault gives null while the scene is not loaded or has no "script" root, and the
		// next line passes that null on so RunUntil can keep polling.
		GameObject script = SceneManager.GetSceneByName(sceneName).GetRootGameObjects().FirstOrDefault(o => o.name == "script");
		return script == null ? null : script.GetComponent<TestScene>();
	}

	// Loads scene "first" (which brings up the resident scene) with "second" registered beside it.
	static TestScene StartFirst()
	{
		TestEnv.Begin();
		Scenes.RegisterAll();
		foreach (string name in new[] { "first", "second" }) {
			// Every registered scene gets a factory that builds a TestScene script; the canvas it
			// outputs is discarded.
			Host.RegisterScene(name, () => Scenes.Script<TestScene>(out _));
		}
		SceneManager.LoadSceneAsync("first", LoadSceneMode.Single);
		// Loading "first" is not enough: the resident module scene must also report loaded before
		// the test goes on.
		Assert.True(Host.RunUntil(() => Module.IsLoaded(), 10));
		Host.RunFrame();
		return Script("first");
	}

	static SoundManager MakeSoundManager()
	{
		TestEnv.Begin();
		return new GameObject("SoundManager").AddComponent<SoundManager>();
	}

	[Fact]
	public void StartSceneLoadsNextSceneBesideModulesAndHandsIntentOn()
	{
		TestScene first = StartFirst();

		first.Go("second", "hello");
		// The loading indicator is shown as soon as StartScene is called, and the last assert
		// checks it is hidden again after the switch.
		Assert.True(Module.GetInstance().nowLoadingObj[Module.NowLoadingType.SE].activeSelf);
		Assert.True(Host.RunUntil(() => Script("second") != null && Script("second").message == "hello", 10));

		// "first" is unloaded while "modules" stays loaded beside "second", which becomes the
		// active scene.
		Assert.False(SceneManager.GetSceneByName("first").IsValid());
		Assert.True(SceneManager.GetSceneByName("modules").IsValid());
		Assert.Equal("second", SceneManager.GetActiveScene().name);
		Assert.False(Module.GetInstance().nowLoadingObj[Module.NowLoadingType.SE].activeSelf);
	}

	[Fact]
	public void BackKeyOpensQuitPopupUnderPopupParentAndOkQuits()
	{
		StartFirst();
		TestEnv.CommonPrefabs();

		Input.SetKey(KeyCode.Escape, true);
		Host.RunFrame();
		PopupWindow popup = Module.GetInstance().canvas.transform.Find("PopupParent").GetComponentInChildren<PopupWindow>();
		Assert.NotNull(popup);
		Assert.False(Host.QuitRequested);

		popup.OnBackButtonExec();	// the OK button
		// Quitting is requested over later frames, not inside the click, so the test polls for it.
		Assert.True(Host.RunUntil(() => Host.QuitRequested, 5));
	}

	[Fact]
	public void BufferManagerLoadsBackgroundFromServerIntoItsSlot()
	{
		TestEnv.Begin();
		ABMBufferManager.Initialize(100);

		// The first request returns null and starts the load; the status reads now_loading until
		// frames move it to loaded.
		Assert.Null(ABMBufferManager.getAnObject("background02", "st_0002", false));
		Assert.Equal(ABMM_OBJECT_STATUS.now_loading, ABMBufferManager.GetObjectsStatus("background02", "st_0002"));
		Assert.True(Host.RunUntil(() => ABMBufferManager.GetObjectsStatus("background02", "st_0002") == ABMM_OBJECT_STATUS.loaded, 50));

		Object[] objs = ABMBufferManager.getAnObject("background02", "st_0002", false);
		Assert.Equal("st_0002", objs[0].name);
	}

	[Fact]
	public void SoundManagerPlaysBgmAtGlobalVolumeAndReportsItsId()
	{
		SoundManager sound = MakeSoundManager();
		sound.bgmGlobalVolume = 0.5f;

		sound.playBGM(Sound.BGM.ID.MAIN);
		AudioSource bgm = sound.GetComponents<AudioSource>().Single(s => s.isPlaying);
		Assert.True(bgm.loop);
		Assert.Equal(0.5f, bgm.volume);
		// The reported id is one lower than the enum value passed to playBGM.
		Assert.Equal(Sound.BGM.ID.MAIN - 1, sound.getPlayingBgmId(0));

		sound.bgmGlobalVolume = 0.2f;
		// Changing the global volume also changes the source that is already playing.
		Assert.Equal(0.2f, bgm.volume);
		sound.KillAllBGM();
		Assert.False(bgm.isPlaying);
		Assert.Equal(-1, sound.getPlayingBgmId(0));
	}

	[Fact]
	public void SeScalesByGlobalVolumeAndTheOldestGivesWayWhenEveryChannelPlays()
	{
		SoundManager sound = MakeSoundManager();
		// Clip seN sits at index N-1, so sound id N maps to clips[N-1], as the lookup below uses.
		AudioClip[] clips = Enumerable.Range(1, 202).Select(i => Resources.Load<AudioClip>("se" + i)).ToArray();
		Assert.True(sound.RegisterSeClip(clips));
		sound.seGlobalVolume = 1f / 3f;

		uint fireWork = sound.playSE(SoundDefine.SE_FIRE_WORK_B, 3.0f);
		AudioSource source = sound.GetComponents<AudioSource>().Single(s => s.clip == clips[SoundDefine.SE_FIRE_WORK_B - 1]);
		// A per-call volume of 3.0 times the global 1/3 gives 1, compared to four decimals.
		Assert.Equal(1f, source.volume, 4);

		// The firework plus seven OK sounds keep it playing; the ninth sound takes the oldest
		// channel, the firework's.
		for (int i = 0; i < 7; i++) sound.playSE(SoundManager.SE_OK);
		Assert.True(sound.isPlayingSe(fireWork));
		sound.playSE(SoundManager.SE_CANCEL);
		Assert.False(sound.isPlayingSe(fireWork));
		// Id 203 is past the 202 registered clips, so playSE returns 0.
		Assert.Equal(0u, sound.playSE(203));
	}

	[Fact]
	public void VoiceIdsCountFromTheCharactersFirstVoice()
	{
		SoundManager sound = MakeSoundManager();
		AudioClip first = Resources.Load<AudioClip>("Vo012_001"), second = Resources.Load<AudioClip>("Vo012_002");
		// Registered out of order, yet GetVoiceClipId(12) gives 3, the lower master entry, so
		// adding 1 reaches the second clip.
		sound.SetVoiceClip(second, 12, 4);	// loadData: pack 12, master entries 3 and 4
		sound.SetVoiceClip(first, 12, 3);

		Assert.Equal(3, sound.GetVoiceClipId(12));
		sound.playVOICE(command.PLY_VO_SINGLE, sound.GetVoiceClipId(12) + 1, command.PLY_VO_SYNCID_NONE);
		Assert.Same(second, sound.GetComponents<AudioSource>().Single(s => s.isPlaying).clip);

		// Character 5 holds no voice: with any caller's offset nothing plays.
		for (int offset = 0; offset <= 5; offset++) {
			sound.StopAllVOICE();
			sound.playVOICE(command.PLY_VO_SINGLE, sound.GetVoiceClipId(5) + offset, command.PLY_VO_SYNCID_NONE);
			Assert.DoesNotContain(sound.GetComponents<AudioSource>(), s => s.isPlaying);
		}
	}

	[Fact]
	public void ErrorPopupOffersCancelOnlyForNetworkErrorsAndReportsTheButton()
	{
		TestEnv.Begin();
		TestEnv.Modules(false);
		CommonObject common = CommonObject.Instance;
		PopupManager popup = common.Popup;
		GameObject panel = popup.gameObject;
		int called = 0;

		// With the second argument 1, no Cancel button is shown; with 2 it is. The callback runs
		// for OK and for Cancel, so called reaches 2.
		common.OpenConnectErrorPopup("", 1, 3, "", "", System.DateTime.Now, () => called++);
		Assert.True(panel.activeSelf);
		Assert.False(popup.m_CancelButton.gameObject.activeSelf);
		popup.m_OkButton.onClick.Invoke();
		Assert.Equal("OK", CommonObject.popupResult);
		Assert.False(panel.activeSelf);

		common.OpenConnectErrorPopup("", 2, 3, "", "", System.DateTime.Now, () => called++);
		Assert.True(popup.m_CancelButton.gameObject.activeSelf);
		popup.m_CancelButton.onClick.Invoke();
		Assert.Equal("Cancel", CommonObject.popupResult);
		Assert.Equal(2, called);
	}
}
