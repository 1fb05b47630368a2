using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SE.NetClient;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's server calls (ServerControl, Parameter, UserParameter) against the server stand-in.
/// </summary>
public class ServerTests
{
	[Fact]
	public void MasterDataLoadsSavesAndIsNotFetchedAgainWhenVersionsAreUnchanged()
	{
		TestEnv.Begin();
		Parameter param = new GameObject("param").AddComponent<Parameter>();
		int before = TestEnv.Requests("GetMasterTable");

		param.LoadMaster();
		Assert.True(Host.RunUntil(() => param.IsLoadEnd(), 300));

		Assert.Equal("Pick", param.GetCharacter(1).name);
		Assert.Equal(new[] { 101, 102, 103 }, param.GetBattleStageByMapIdAll(1).Select(s => s.stage_id));
		Assert.Equal(10, param.GetGachaItem(1).Length);
		Assert.Null(param.GetMasterLoadError());
		for (int i = 1; i <= 6; i++) {
			Assert.True(File.Exists(Path.Combine(TestEnv.DataPath, "gr0" + i + ".bin")));
		}
		Assert.Equal(6, TestEnv.Requests("GetMasterTable") - before);

		// A new start reads the saved groups; only the version header is fetched.
		Host.Reset();
		param = new GameObject("param").AddComponent<Parameter>();
		before = TestEnv.Requests("GetMasterTable");
		param.LoadMaster();
		Assert.True(Host.RunUntil(() => param.IsLoadEnd(), 300));
		Assert.Equal(1, TestEnv.Requests("GetMasterTable") - before);
		Assert.Equal("Pick", param.GetCharacter(1).name);
	}

	[Fact]
	public void ServerErrorGoesToErrorCallbackOnly()
	{
		TestEnv.Begin();
		DataBase.DB_Result error = null;
		ServerControl.Instance.SetErrorCallBack(res => error = res);

		// No master group 9: the server answers rc 3.
		ServerControl.Instance.GetMasterTable(9, "Master9");
		ServerControl.Instance.GetMasterTable(2, "Master2");
		Assert.True(Host.RunUntil(() => error != null, 100));

		Assert.Equal(3, error.rc);
		Assert.False(ServerControl.Instance.IsConnectEnd("Master9"));
		// The queue goes on: the next request still gets its reply.
		Assert.True(Host.RunUntil(() => ServerControl.Instance.IsConnectEnd("Master2"), 100));
		Assert.True(ServerControl.Instance.isConnect());
	}

	// On a device whose language writes decimals with a comma, material still goes both ways with
	// the server's dot: the entry's 12.5 reads as 12.5, and 2.5 more is sent as 2.5.
	[Fact]
	public void MaterialTravelsWithADotUnderACommaLanguage()
	{
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			GameServer.User u = TestEnv.NewUser(e => e.Entry["game_material_"] = "12.5");
			Assert.Equal(12.5, UserParameter.Instance.GetEntry().game_material);
			TestEnv.Call(cb => ServerControl.Instance.SetPlayerAndEntry(new Dictionary<string, string>(), 2.5, 0, 0, 1, 1, 0, null, cb));
			Assert.Equal("15", (string)u.Entry["game_material_"]);
		} finally {
			CultureInfo.CurrentCulture = before;
		}
	}
}
