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

		SceneTitle title = null;
		Assert.True(Host.RunUntil(() => (title = (SceneTitle)Object.FindObjectOfType(typeof(SceneTitle))) != null && TestEnv.State(title) == "MAIN_LOOP", 1000));
		Assert.Equal("title", SceneManager.GetActiveScene().name);
		Assert.False(SceneManager.GetSceneByName("boot").IsValid());
	}
}
