/*
 * Checks worker and BP recovery timing in TemotteRecovery, tutorial flags kept in a UsrEntry, and
 * triangleDirect's point test. The recovery tests save master data and build Parameter and
 * UserParameter through StartUser, then move stored dates relative to ServerControl's server time.
 * The tutorial and triangle tests use only their own objects.
 */
using System;
using DataBase;
using SE.NetClient;
using SE.Utility;
using UnityEngine;
using Xunit;

/// <summary>
/// Recovery over time, BP, tutorial flags and the scroll buttons' triangle test,
/// through the game's UserParameter and Parameter.
/// </summary>
public class LogicTests
{
	/// <summary>
	/// Adds Parameter before UserParameter, each on a new GameObject, and returns UserParameter for
	/// the test to fill.
	/// </summary>
	static UserParameter StartUser()
	{
		new GameObject("param").AddComponent<Parameter>();
		return new GameObject("user").AddComponent<UserParameter>();
	}

	// A worker (character 1, a SERVENT) with 1000 hp that regains 10 a second: 100 s to recover.
	[Fact]
	public void TiredWorkerRecoversOnceItsDateHasPassed()
	{
		TestEnv.Begin();
		// Master group 2 saved where Parameter reads it, as a master load leaves it.
		TestEnv.Save(new MstGroup02 {
			character = new[] { new MstCharacter { character_id = 1, param_type = (int)Parameter.TemotteType.SERVENT } },
			forge_param = new[] { new MstForgeParam { char_id = 1, forge_id = 2, recovery = 8f } },
		}, SVFileName.GROUP02_NAME);
		UserParameter user = StartUser();
		// Recovery 8 from the level-2 forge row plus recovery_offset 2 gives the 10 a second
		// above. temo_max_count 5 plus temo_offset 1 is the 6 restored below.
		user.SetAndUpdatePlayer(new[] { new UsrPlayer { player_id = 7, character_id = 1, recovery_level = 2, recovery_offset = 2f,
			hp = 1000f, hp_max = 1000f, temo_count = 6, temo_max_count = 5, temo_offset = 1 } });
		UsrPlayer player = user.GetPlayerFromPlayerID(7);
		TemotteRecovery.makeRecoveryTable();
		TemotteRecovery.recoveryFlag = true;

		// It tires: its clock starts at the server time.
		player.hp = 50f;
		player.temo_count = 0;
		TemotteRecovery.Init();
		TemotteRecovery.Recovery();
		// The range 98–100 s, not exactly 100, allows for time passing between setting the date
		// and reading it.
		double left = (player.temo_recovery_date_ - ServerControl.Instance.ServerTime).TotalSeconds;
		Assert.InRange(left, 98.0, 100.0);
		Assert.InRange(TemotteRecovery.leftPlayerRecovery(player), 99, 100);
		Assert.False(TemotteRecovery.IsPlayerRecovery(player));
		Assert.Equal(50f, player.hp);

		// Off the main, home and map scenes nothing recovers, even past the date.
		player.temo_recovery_date_ = ServerControl.Instance.ServerTime.AddSeconds(-1);
		TemotteRecovery.recoveryFlag = false;
		TemotteRecovery.Recovery();
		Assert.Equal(50f, player.hp);

		TemotteRecovery.recoveryFlag = true;
		TemotteRecovery.Init();
		TemotteRecovery.Recovery();
		Assert.Equal(1000f, player.hp);
		// The count comes back to 6, which is max 5 plus offset 1.
		Assert.Equal(6, player.temo_count);
		Assert.Equal(1, player.server_up_flag);
		Assert.False(TemotteRecovery.isPlayerNeedRecovery(player));
	}

	[Fact]
	public void BPRisesOnePerRecoveryTimeUpToTheMax()
	{
		TestEnv.Begin();
		UserParameter user = StartUser();
		DateTime now = ServerControl.Instance.ServerTime;
		// The last edit was 2T+30 seconds ago, so two full periods raise bp from 1 to 3. The next
		// point is then due in T-30 seconds, with two seconds of slack in the range.
		user.SetEntry(new UsrEntry { bp = 1, bp_max = 5, last_bp_edit_ = now.AddSeconds(-(2 * Define.BP_RECOVERY_TIME + 30)) });

		TemotteRecovery.BPRecovery();
		Assert.Equal(3, user.GetEntry().bp);
		Assert.InRange(TemotteRecovery.getBPRecoveryTime(user.GetEntry()), Define.BP_RECOVERY_TIME - 32, Define.BP_RECOVERY_TIME - 30);

		// Ten periods would raise bp to 11, but it stops at bp_max 5.
		user.GetEntry().last_bp_edit_ = now.AddSeconds(-10 * Define.BP_RECOVERY_TIME);
		TemotteRecovery.BPRecovery();
		Assert.Equal(5, user.GetEntry().bp);
	}

	[Fact]
	public void TutorialFlagSetReadsBackAndLeavesTheOthers()
	{
		// Every flag starts unset, so anything other than the two set flags must read 0.
		UsrEntry entry = new UsrEntry { tutorial_flag_list = "" };

		tutorialControl.setTutorialFlag(entry, (int)tutorialControl.Flag.ISLANDOPEN3);
		tutorialControl.setTutorialFlag(entry, Define.TUTORIAL_FLAG_BATTLE01);

		Assert.Equal(1, tutorialControl.getTutorialFlag(entry, (int)tutorialControl.Flag.ISLANDOPEN3));
		Assert.Equal(1, tutorialControl.getTutorialFlag(entry, Define.TUTORIAL_FLAG_BATTLE01));
		Assert.Equal(0, tutorialControl.getTutorialFlag(entry, (int)tutorialControl.Flag.ROULETTE));
		Assert.Equal(0, tutorialControl.getTutorialFlag(entry, Define.TUTORIAL_FLAG_BATTLE02));
		Assert.Equal(0, tutorialControl.getTutorialFlag(entry, 30));
	}

	[Fact]
	public void PointInsideAndOutsideTriangle()
	{
		triangleDirect td = new triangleDirect();
		triangleDirect.TRIANGLE_t tri = new triangleDirect.TRIANGLE_t();
		tri.point_a = new Vector2(0f, 0f);
		tri.point_b = new Vector2(100f, 0f);
		tri.point_c = new Vector2(0f, 100f);

		// For the right triangle with legs 100, (20,20) is inside because 20+20 ≤ 100. (60,60)
		// gives 120 and falls outside, and (-1,50) lies left of the x = 0 edge.
		Assert.NotEqual(0, td.PointInTriangle(new Vector3(20f, 20f, 10f), tri));
		Assert.Equal(0, td.PointInTriangle(new Vector3(60f, 60f, 10f), tri));
		Assert.Equal(0, td.PointInTriangle(new Vector3(-1f, 50f, 10f), tri));

		// Corners the other way round give the same answers.
		tri.point_b = new Vector2(0f, 100f);
		tri.point_c = new Vector2(100f, 0f);
		Assert.NotEqual(0, td.PointInTriangle(new Vector3(20f, 20f, 10f), tri));
		Assert.Equal(0, td.PointInTriangle(new Vector3(60f, 60f, 10f), tri));
	}
}
