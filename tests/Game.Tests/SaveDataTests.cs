using System.IO;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
	// A save-data class goes out as XML, zipped and encrypted, and a new manager reads the same values back.
	[Fact]
	public void SavedDataIsEncryptedAndANewManagerLoadsTheSameValues()
	{
		TestEnv.Begin();
		string dir = Application.persistentDataPath + "/";
		SaveManager<SaveData0> m = new SaveManager<SaveData0>(dir, "save0.bin");
		m.savedata.a = 42;
		m.savedata.str = "tower";
		m.savedata.cbuf[3] = new Vector3(1, 2, 3);
		m.Save();
		Assert.True(File.Exists(dir + "save0.bin"));
		Assert.DoesNotContain("tower", File.ReadAllText(dir + "save0.bin"));

		SaveManager<SaveData0> n = new SaveManager<SaveData0>(dir, "save0.bin");
		n.Load();
		Assert.Equal(42, n.savedata.a);
		Assert.Equal("tower", n.savedata.str);
		Assert.Equal(2f, n.savedata.cbuf[3].y);
	}
}
