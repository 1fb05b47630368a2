using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	// The start as the Player runs it: boot's logo, the title, master data from the server, and the
	// title waiting at its start button.
	[Fact]
	public void BootReachesTheTitleWaitingAtItsStartButton()
	{
		TestEnv.Begin();
		Scenes.RegisterAll();
		SceneManager.LoadSceneAsync("boot", LoadSceneMode.Single);

		Assert.True(Host.RunUntil(() => TitleState() == "MAIN_LOOP", 1000));
		Assert.Equal("title", SceneManager.GetActiveScene().name);
		Assert.False(SceneManager.GetSceneByName("boot").IsValid());
	}

	static string TitleState()
	{
		SceneTitle title = (SceneTitle)Object.FindObjectOfType(typeof(SceneTitle));
		if (title == null) {
			return null;
		}
		return TestEnv.Get(title, "state").ToString();
	}
}
