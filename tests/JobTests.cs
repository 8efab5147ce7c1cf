/*
 * Xunit tests that drive the console host and check what it prints, what it saves and the state of
 * the scene. Play swaps in a new console writer, rebuilds the scene through Host.Begin and sends
 * each command through Host.Run, then returns all text printed since. Then sends more commands to
 * the same scene. The host, the scene list, saved values and the console are all static, so the
 * assembly attribute turns off parallel runs. The constructor clears saved values before each
 * test, and Play keeps whatever a test saves before calling it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using TimeRunner.Levels;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of ../shared/JOBS.md, run through the console host, then the rules the jobs rest on.
public class JobTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test starts with no saved values.
	/// </summary>
	public JobTests()
	{
		PlayerPrefs.DeleteAll();
	}

	static StringWriter output;

	// Starts the host on a new scene, runs the commands and returns all printed since the start.
	static string Play(params string[] commands)
	{
		// The old writer's text is dropped, and Begin destroys every object of the earlier scene
		// before building a new one.
		output = new StringWriter();
		Console.SetOut(output);
		Host.Begin();
		return Then(commands);
	}

	static string Then(params string[] commands)
	{
		foreach (string command in commands)
		{
			Host.Run(command);
		}
		return output.ToString();
	}

	static AudioSource Music()
	{
		return GameObject.Find("Music").GetComponent<AudioSource>();
	}

	static float PlayerAngle()
	{
		Vector3 p = Host.player.transform.position;
		// The angle is measured from straight down and grows toward +x. The start (0, -1.5) gives
		// -90 + 90 = 0, and (1.5, 0) gives 90.
		return (float)(Math.Atan2(p.y, p.x) * 180 / Math.PI) + 90;
	}

	[Fact]
	public void TitleReadsTheSavedStateAndShowsContinueAfterAMinute()
	{
		PlayerPrefs.SetInt("continues", 2);
		PlayerPrefs.SetInt("playSecsEver", 59);
		// 59 saved seconds leave the continue button off, and 60 turn it on; the saved count 2
		// shows in its text.
		Assert.Contains("title on, continue off, controls off, player off, message off | CONTINUE [2]", Play());
		Assert.Equal("LetsRock", Host.frame.level.levelName);
		Assert.Equal("song", Music().clip.name);
		PlayerPrefs.SetInt("playSecsEver", 60);
		Assert.Contains("continue on", Play());
	}

	[Fact]
	public void SpaceStartsARunAndCountsIt()
	{
		string output = Play("release Space");
		Assert.Contains("title off, continue off, controls on, player on", output);
		Assert.True(Music().isPlaying);
		Assert.Equal(1, PlayerPrefs.GetInt("playCount"));
		Assert.Equal(1, PlayerPrefs.GetInt("LetsRockCount"));
		Assert.Contains("GA LetsRock:StartCount 1", output);
		Assert.Contains("Adjust <ADJUST_EVENT_TOKEN_PLAY_START> playCount=1,playSecsEver=0", output);
	}

	[Fact]
	public void FramesMoveThePlayerAndTheCameraAndStartOverStopsOnce()
	{
		// 60 frames make one second, and at the level's forward speed of 10 the player unit
		// reaches z = 10.
		Play("release Space", "frames 60");
		Assert.Equal(10f, GameObject.Find("PlayerUnit").transform.position.z, 3);
		Assert.Equal(12f, GameObject.Find("Camera").transform.position.z, 3);
		// The expected radius is 0.09 scaled by screen height over width: 0.09 × 0.5625 =
		// 0.050625.
		Assert.Equal(0.09f * 720 / 1280, GameObject.Find("Camera").GetComponent<VortexEffect>().radius.x, 5);
		Assert.Equal(0.5f, RenderSettings.ambientLight.r);
		Host.frame.startOver = true;
		// Exactly one reload is expected across three frames after startOver is set.
		Assert.Single(Regex.Matches(Then("frames 3"), "scene reload"));
	}

	[Theory]
	[InlineData("frames 1 D", 4.5f)]
	[InlineData("frames 2 A D", 13.5f)]
	[InlineData("touch 2 100", -13.5f)]
	[InlineData("touch 2 1000", 13.5f)]
	[InlineData("touch 2 640", 0f)]
	[InlineData("touch 2 1000 2", 0f)]
	public void SteeringOrbitsThePlayerAtHalfRateOnAChange(string input, float degrees)
	{
		Play("release Space", input);
		Assert.Equal(degrees, PlayerAngle(), 2);
	}

	[Fact]
	public void EnteringASegmentMovesItAheadAndLeavesABreakingCopy()
	{
		Play("release Space", "segment", "segment", "segment");
		Transform pipe = GameObject.Find("PipeUnit").transform;
		Transform third = pipe.GetChild(2);
		// The third segment started at z = 10 and is moved ahead by the 30-long tunnel to 40. Beat
		// 2's set, whose side 0 alone is nonzero, shows its first barrier and hides the first
		// side.
		Assert.Equal(40f, third.position.z, 3);
		Assert.True(third.GetChild(1).GetChild(0).gameObject.activeSelf);
		Assert.False(third.GetChild(0).GetChild(0).gameObject.activeSelf);
		Assert.False(third.GetChild(1).GetChild(1).gameObject.activeSelf);
		Assert.Equal(3, Host.frame.level.beatIndex);
		// There are 6 segments plus one copy a segment entered. The last copy stays at the old z =
		// 10 with its trigger off, and 125 frames later the copies are gone.
		Assert.Equal(9, pipe.childCount);
		Assert.False(pipe.GetChild(8).GetComponent<BoxCollider>().enabled);
		Assert.Equal(10f, pipe.GetChild(8).position.z, 3);
		Host.Run("frames 125");
		Assert.Equal(6, pipe.childCount);
	}

	[Fact]
	public void FirstBarrierContactCrashesAndEndsTheRun()
	{
		// The second contact is ignored, so each crash sound is expected once.
		string output = Play("release Space", "segment", "hit Barrier", "hit Barrier");
		Assert.Equal(0f, Host.frame.playerForwardSpeed);
		Assert.Equal(-50f, Host.player.GetComponent<Rigidbody>().velocity.z, 3);
		Assert.False(Music().isPlaying);
		Assert.Single(Regex.Matches(output, "sound dieSound1"));
		Assert.Single(Regex.Matches(output, "sound dieSound2"));
		Camera camera = GameObject.Find("Camera").GetComponent<Camera>();
		// After 62 frames the follow camera object is gone and the character layer is masked out.
		Host.Run("frames 62");
		Assert.Null(GameObject.Find("PlayerCam"));
		Assert.Equal(0, camera.cullingMask & 1 << LayerMask.NameToLayer("Character"));
		Assert.Contains("GA Play:NewBest", Then("frames 50"));
		// The run reached beat 1 before the crash, so the new best score is 1.
		Assert.Equal(1, PlayerPrefs.GetInt("bestScore"));
	}

	[Theory]
	[InlineData("hit Side")]
	[InlineData("hit Barrier 4")]
	public void OtherContactsDoNothing(string contact)
	{
		Assert.DoesNotContain("sound", Play("release Space", contact));
		Assert.True(Music().isPlaying);
	}

	[Fact]
	public void EndOfACompletedRunSavesTimeAchievementsAndTitleScores()
	{
		PlayerPrefs.SetInt("bestScore", 20);
		PlayerPrefs.SetInt("playSecsEver", 55);
		Play();
		// The run starts at beat 16, the level's set count, so it counts as completed and the last
		// score is 16.
		Host.frame.startBeatIndex = 16;
		string output = Then("release Space", "hit Barrier", "frames 120");
		Assert.Equal(16, PlayerPrefs.GetInt("lastScore"));
		Assert.Equal(20, PlayerPrefs.GetInt("bestScore"));
		Assert.DoesNotContain("NewBest", output);
		// 55 saved seconds become 63, crossing one minute but not two.
		Assert.Equal(63, PlayerPrefs.GetInt("playSecsEver"));
		Assert.Contains("Adjust <ADJUST_EVENT_TOKEN_ACHEIVE_ONEMIN>", output);
		Assert.DoesNotContain("TWOMIN", output);
		Assert.Contains("Adjust <ADJUST_EVENT_TOKEN_LEVEL_COMPLETED> Level=LetsRock", output);
		Assert.Contains("[left 20, right 16] title on", output);
	}

	[Theory]
	[InlineData(10, 2, 7, 1)]
	[InlineData(2, 2, 0, 1)]
	[InlineData(0, 0, 0, 0)]
	public void ContinueStartsThreeBeatsBack(int lastScore, int continues, int beat, int continuesLeft)
	{
		PlayerPrefs.SetInt("playSecsEver", 60);
		PlayerPrefs.SetInt("lastScore", lastScore);
		PlayerPrefs.SetInt("continues", continues);
		Assert.Contains("player on", Play("continue"));
		Assert.Equal(beat, Host.frame.level.beatIndex);
		Assert.Equal(beat * Host.frame.level.SPB, Music().time, 1);
		Assert.Equal(continuesLeft, PlayerPrefs.GetInt("continues"));
	}

	[Fact]
	public void WithoutContinuesFavourMessagesAdvanceAndTheLastRepeats()
	{
		PlayerPrefs.SetInt("playSecsEver", 60);
		PlayerPrefs.SetInt("lastScore", 5);
		PlayerPrefs.SetInt("msgIndex", 3);
		// Index 3 shows the rate message and moves to 4. The next continue moves it to 5, and from
		// 5 the share message repeats without the index moving further.
		string output = Play("continue");
		Assert.Contains("Adjust <ADJUST_EVENT_TOKEN_FAVOR_RATE>", output);
		Assert.Contains("message on", output);
		Assert.Equal(4, PlayerPrefs.GetInt("msgIndex"));
		Play("continue");
		output = Play("continue");
		Assert.Contains("Adjust <ADJUST_EVENT_TOKEN_FAVOR_SHARE>", output);
		Assert.Contains("email another friend", output);
		Assert.Equal(5, PlayerPrefs.GetInt("msgIndex"));
	}

	[Theory]
	[InlineData(0, null)]
	[InlineData(1, "open mailto:?subject=")]
	[InlineData(2, "open mailto:feedback@")]
	[InlineData(3, "open market://")]
	public void OkOnAFavourGrantsThreeContinues(int msgIndex, string url)
	{
		PlayerPrefs.SetInt("playSecsEver", 60);
		PlayerPrefs.SetInt("lastScore", 5);
		PlayerPrefs.SetInt("bestScore", 9);
		PlayerPrefs.SetInt("msgIndex", msgIndex);
		string output = Play("continue", "ok");
		// Index 0 opens nothing; only index 1 puts the best score, URL-encoded, into the address.
		Assert.Equal(url != null, url != null && output.Contains(url));
		Assert.Equal(msgIndex == 1, output.Contains("score%20of%209%20"));
		Assert.Contains("message off | CONTINUE[3]", output);
		Assert.Equal(3, PlayerPrefs.GetInt("continues"));
	}

	[Fact]
	public void LabelsShowTheBeatWhilePlayingAndTheSavedScoresOnTheTitle()
	{
		Assert.Contains("[] title on", Play());
		PlayerPrefs.SetInt("lastScore", 4);
		PlayerPrefs.SetInt("bestScore", 9);
		Assert.Contains("[left 9, right 4] title on", Play());
		Assert.Contains("[right 1] title off", Play("release Space", "segment"));
	}

	[Fact]
	public void QuitWhilePlayingPrintsTheEndBeatAndMusicTime()
	{
		output = new StringWriter();
		Console.SetOut(output);
		// Main reads these lines from the swapped input and stops at "quit". The expected text is
		// what is printed while OnApplicationQuit runs.
		Console.SetIn(new StringReader("release Space\nsegment\nframes 29\nquit\n"));
		Host.Main();
		Assert.Contains("end on beatindex:1 | time:0.5", output.ToString());
	}

	[Fact]
	public void NextSetAdvancesTheBeatAndStaysOpenPastTheEnd()
	{
		Level level = new LetsRockLevel();
		level.beatIndex = 2;
		// Beat 2's set has side 0 nonzero; reading it moves the beat to 3.
		Assert.NotEqual(0, level.NextSet()[0]);
		Assert.Equal(3, level.beatIndex);
		level.beatIndex = level.beats;
		Set past = level.NextSet();
		for (int i = 0; i < 6; i++)
		{
			Assert.Equal(0, past[i]);
		}
		Assert.Equal(level.beats + 1, level.beatIndex);
		// Beats a second times seconds a beat is 1 for any tempo.
		Assert.Equal(1f, level.BPS * level.SPB, 5);
	}
}
