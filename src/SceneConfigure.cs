/*
 * Options screen: toggles sound-effect and music volume between full and muted, saves each choice
 * through UserParameter, offers share buttons for apps detected at creation, and returns to the
 * main scene after a fade-out.
 */
using UnityEngine;
using UnityEngine.UI;
using SE;

public class SceneConfigure : SceneBase {

	private const int	SNSTARGET_TWITTER	= 0;
	private const int	SNSTARGET_FACEBOOK	= 1;

	public bool is_end = false;
	public bool isInstallTW;
	public bool isInstallFB;

	protected override void onCreate () {
		is_end = false;
		isInstallTW = SNSManager.IsInstalledApp(SNSTARGET_TWITTER);
		isInstallFB = SNSManager.IsInstalledApp(SNSTARGET_FACEBOOK);
		Fade.FadeIn();
	}
	
	protected override void onUpdate () {

		// After the back button, the screen only waits for the fade-out to finish, then starts the
		// main scene once.
		if(is_end) {
			if(Fade.IsOutEnd()) {
				StartScene("main");
				is_end = false;
			}
			return;
		}

		if(!Fade.IsInEnd()) {
			return;
		}
	}

	// SEボタンクリック
	public void SEButtonClick()
	{
		DataBase.UsrOption usrOption = new DataBase.UsrOption();
		usrOption  = UserParameter.Instance.GetOption();
		
		// Toggle rule: a stored 0 becomes 100 with global volume 1; any other value, such as 40,
		// becomes 0 and mutes.
		if (usrOption.se_volume == 0) {
			SoundManager.Instance.seGlobalVolume = 1f;
			usrOption.se_volume = 100;
			UserParameter.Instance.SetOption(usrOption);
		}
		else{
			SoundManager.Instance.seGlobalVolume = 0f;
			usrOption.se_volume = 0;
			UserParameter.Instance.SetOption(usrOption);
		}
	}

	// BGMボタンクリック
	public void BGMButtonClick()
	{
		DataBase.UsrOption usrOption = new DataBase.UsrOption();
		usrOption  = UserParameter.Instance.GetOption();
		
		if (usrOption.bgm_volume == 0) {
			SoundManager.Instance.bgmGlobalVolume = 1f;
			usrOption.bgm_volume = 100;
			UserParameter.Instance.SetOption(usrOption);
		}
		else{
			SoundManager.Instance.bgmGlobalVolume = 0f;
			usrOption.bgm_volume = 0;
			UserParameter.Instance.SetOption(usrOption);
		}
	}

	public void TwitterButtonClick() {

		if(isInstallTW) {
			SNSManager.Share(SNSTARGET_TWITTER, "sample twitter message");
		}
	}


	public void FacebookButtonClick() {
		
		if(isInstallFB) {
			SNSManager.Share(SNSTARGET_FACEBOOK, "sample facebook message");
		}
	}

	public void BackButtonClick() {

		// is_end stops extra clicks from starting the fade-out again.
		if(!is_end) {
			is_end = true;
			Fade.FadeOut();
		}
	}
}
