using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
	// A save-data class goes out as XML, zipped and encrypted, and a new manager reads the same values back.
	[Fact]
	public void SaveManager_SavesAndANewManagerLoadsTheSameValues()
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

	// The reply's date and material strings fill their typed twins in OnAfterDeserialize; bad JSON gives null.
	[Fact]
	public void Json_FillsTypedTwinsOfAnEntry_AndMalformedJsonGivesNull()
	{
		DataBase.UsrEntry e = SE.Utility.Json.Deserialize<DataBase.UsrEntry>(
			"{\"user_id\":7,\"last_login\":\"2026-12-01 10:20:30\",\"game_material_\":\"1234.5\"}");
		Assert.Equal(7, e.user_id);
		Assert.Equal(new DateTime(2026, 12, 1, 10, 20, 30), e.last_login_);
		Assert.Equal(1234.5, e.game_material);
		Assert.Equal(DateTime.MinValue, e.last_bp_edit_);

		Assert.Null(SE.Utility.Json.Deserialize<DataBase.UsrEntry>("{\"user_id\":"));
	}
}
