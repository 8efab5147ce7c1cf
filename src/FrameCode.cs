/*
 * Runs a single music-synced run in Unity. Start finds the scene objects and restores the saved
 * scores, play time and continue count from PlayerPrefs. Each frame while a run is playing, Update
 * moves the player and camera forward, spins the pipe, samples the level animation at the music's
 * beat position and orbits the player from touch or key input. StartLevel begins a run from
 * startBeatIndex, and Continue chooses between a fresh start, spending a continue, or showing a
 * message panel that grants more. StopLevel saves the results, sends GameAnalytics and Adjust
 * events and reloads the scene, which runs Start again; OnGUI draws the current, last and best
 * beat counts.
 */
using System;
using System.Collections.Generic;
using TimeRunner.Levels;
using UnityEngine;
using UnityEngine.UI;

public class FrameCode : MonoBehaviour
{
    /// <summary>
    /// Beat the next run starts from; Continue rewinds it to three beats before the last score,
    /// never below zero.
    /// </summary>
    public int startBeatIndex;
    public float playerForwardSpeed;
    public float pipeRotateSpeed;
	public float cameraRotateSpeed;
    public float cameraFollowDistance;

    /// <summary>
    /// Copied into the ambient light only when it differs from lastBrightness, so the render
    /// setting is written once per change rather than every frame.
    /// </summary>
    public float brightness;
    private float lastBrightness;

    /// <summary>
    /// Edge-triggered: Update calls StopLevel only on the frame this turns from false to true, so
    /// leaving it set does not stop every frame.
    /// </summary>
    public bool startOver;
    private bool lastStartOver;

    /// <summary>
    /// Player orbit rate at full input in degrees per beat, turned into degrees per frame in
    /// OrbitPlayer.
    /// </summary>
    const float DEGREES_PER_BEAT = 270;

    // Static references
    private GameObject pipeUnit;
    private GameObject playerUnit;
    private GameObject maincam;
    private AudioSource music;
    private MusicControl musicControl;
    private VortexEffect vortex;
    private GameObject titleScreen;
    private GameObject player;
    private Animation levelAnimComp;
    Text continueText;
    GameObject msgPanel;
    Text msgText;
    GameObject controls;

    /// <summary>
    /// Loaded from PlayerPrefs in Start; StopLevel writes new values to PlayerPrefs but not to
    /// these fields, which are refreshed when the scene reload runs Start again.
    /// </summary>
    int lastScore;
    int bestScore;
    int continues;
    public bool playing;
    public int playSecsEver;

    /// <summary>
    /// Length of one audio sample in seconds, set in StartLevel from the clip frequency and
    /// multiplied by timeSamples to get the playback position.
    /// </summary>
    private float secondsPerSample;

    private float speedUp;

    /// <summary>
    /// Starting at -1 makes the first OnGUI call of a run format the beat text, even at beat 0.
    /// </summary>
    private int lastFrameBeatIndex = -1;

    public Level level;

    Dictionary<string, string> datums;

    /// <summary>
    /// Shown one per visit once continues run out; the index is stored in PlayerPrefs and clamped
    /// to the last entry, so after the fifth message the last one repeats.
    /// </summary>
    string[] messages = {"Hi, it's Sam from Earth.\n\nI've just given you 3 CONTINUES.\n\nUse them wisely. You only have 3!",
                         "Hi again! Have 3 more CONTINUES.\n\nWould you email a friend about Vortex Run?\n\nI really appreciate it!",
                         "I worked hard to make Vortex Run.\n\nDo you like it? Can I make it better?\n\nSend me an email!",
                         "You knew I'd give you more CONTINUES!\n\nIf you like this game, would you please rate it on the app store?",
                         "Have 3 more CONTINUES.\n\nI have no more favors to ask.\n\nBut you can email another friend if you want to... :)" };
    /// <summary>
    /// Adjust event tokens parallel to messages by index, sent when the matching message is about
    /// to be shown.
    /// </summary>
    string[] favors = {FAVOR_INTRO, FAVOR_SHARE, FAVOR_FEEDBACK, FAVOR_RATE, FAVOR_SHARE};
    int msgIndex;

    private float direction;

    void Start ()
    {
        // Static objects
		pipeUnit = GameObject.Find("PipeUnit");
        playerUnit = GameObject.Find("PlayerUnit");
		maincam = GameObject.Find("Camera");
        titleScreen = GameObject.Find("TitleScreen");
		music = GameObject.Find("Music").GetComponent<AudioSource>();
        musicControl = GameObject.Find("Music").GetComponent<MusicControl>();
        levelAnimComp = GetComponent<Animation>();
        vortex = maincam.GetComponent<VortexEffect>();

        msgPanel = GameObject.Find("MsgPanel");
        msgText = GameObject.Find("MsgText").GetComponent<Text>();
        msgPanel.SetActive(false);

        player = GameObject.Find("Player");
        player.SetActive(false);

        // Continue text
        continueText = GameObject.Find("ContinueText").GetComponent<Text>();

        lastScore = PlayerPrefs.GetInt("lastScore");
        bestScore = PlayerPrefs.GetInt("bestScore");
        playSecsEver = PlayerPrefs.GetInt("playSecsEver");
        continues = PlayerPrefs.GetInt("continues");
        continueText.text = "CONTINUE [" + continues + "]";

        controls = GameObject.Find("Controls");
        controls.SetActive(false);

        // The clamp keeps a stored index past the end from overrunning messages; with five
        // messages, any stored value of 4 or more reads as 4.
        msgIndex = Mathf.Min(messages.Length - 1, PlayerPrefs.GetInt("msgIndex"));

        // The Continue button stays hidden until a total of 60 seconds of play has been saved.
        if (playSecsEver < 60)
        {
            GameObject.Find("Continue").SetActive(false);
        }

		SetNextLevel();
    }

    void SetNextLevel()
    {
		// Only index 0 is used, so every run loads the first song and the LetsRock level.
		int levelPlay = 0;

        level = new LetsRockLevel();
		levelAnimComp.clip = levelAnimComp["LetsRockAnim"].clip;
		music.clip = musicControl.songs[levelPlay];
    }

    public void StartLevel()
    {
        level.beatIndex = startBeatIndex;
        // music.time is in seconds, so the beat index is scaled by level.SPB; for example, beat 7
        // with SPB 0.5 starts the audio at 3.5 s.
        music.time = startBeatIndex * level.SPB;
        playerForwardSpeed = level.playerForwardSpeed;

        // For a 44100 Hz clip this is 1/44100 s; Update uses it to turn the sample counter into
        // seconds.
        secondsPerSample = 1f / music.clip.frequency;

        Time.timeScale = level.defaultTimeScale;

        maincam.transform.eulerAngles = new Vector3(0, 180, 0);
        titleScreen.SetActive(false);
        controls.SetActive(true);
        player.SetActive(true);

        // Run analytics
        int playCount = PlayerPrefs.GetInt("playCount") + 1;
        PlayerPrefs.SetInt("playCount", playCount);
        GA.API.Design.NewEvent("Play:Start", Time.unscaledTime);
        GA.API.Design.NewEvent("Play:StartUTC", (float)(DateTime.UtcNow - epochStart).TotalSeconds);
        GA.API.Design.NewEvent("Play:StartCount", playCount);

        // Per-level start counter, kept in PlayerPrefs under the level name plus "Count".
        int thisLevelCount = PlayerPrefs.GetInt(level.levelName + "Count") + 1;
        PlayerPrefs.SetInt(level.levelName + "Count", thisLevelCount);
        GA.API.Design.NewEvent(level.levelName + ":StartCount", thisLevelCount);

        datums = new Dictionary<string, string>();
        datums.Add("playCount", playCount.ToString());
        datums.Add("playSecsEver", playSecsEver.ToString());
        Adjust.trackEvent(PLAY_START, datums);

        // Start
        playing = true;
        // With playing set above, the next Update takes the in-run branch, which reads
        // music.timeSamples, so the clip is started here.
        music.Play();
    }

    public void Continue()
    {
        // A lastScore of 0 means there is no saved run to resume, so the run starts from
        // startBeatIndex without spending a continue.
        if (lastScore == 0)
        {
            StartLevel();
        }
        else if (continues > 0) 
        {
            GA.API.Design.NewEvent("Continue:Use", Time.unscaledTime);
            Adjust.trackEvent(CONTINUE_USE, null);

            continues--;
            continueText.text = "CONTINUE[" + continues + "]";
            PlayerPrefs.SetInt("continues", continues);
            // Resumes three beats before the saved score: lastScore 10 gives beat 7, and lastScore
            // 2 gives 0.
            startBeatIndex = Mathf.Max(0, lastScore - 3);
            StartLevel();
        } else {
            // Out of continues: the panel shows a message and stores its index plus one, so each
            // visit advances by one message until the clamp holds it at the last.
            GA.API.Design.NewEvent("Favor:FavorIndex", msgIndex);
            Adjust.trackEvent(favors[msgIndex], null);

            msgIndex = Mathf.Min(messages.Length - 1, PlayerPrefs.GetInt("msgIndex"));
            msgText.text = messages[msgIndex];
            PlayerPrefs.SetInt("msgIndex", msgIndex + 1);
            msgPanel.SetActive(true);
        }
    }

    public void OKFavor()
    {
        // Indices 1 and 4 open a share mail, 2 a feedback mail and 3 the store page; index 0 opens
        // nothing, and every index grants three continues.
        if (msgIndex == 1 || msgIndex == 4)
        {
            Application.OpenURL("mailto:?subject=Play%20Vortex%20Run%20with%20me%3F&body=I%20got%20a%20score%20of%20" + bestScore + "%20on%20VORTEX%20RUN.%20Consider%20this%20a%20challenge!%0A%0AGet%20it%20at%20http%3A%2F%2Fplay.game.example");
            GA.API.Design.NewEvent("Favor:Share", Time.unscaledTime);
        } else if (msgIndex == 2)
        {
            Application.OpenURL("mailto:feedback@studio.example?subject=Vortex%20Run%20feedback&body=This%20is%20how%20to%20make%20Vortex%20Run%20better%3A%0A");
            GA.API.Design.NewEvent("Favor:Feedback", Time.unscaledTime);
        }
        else if (msgIndex == 3)
        {
            Application.OpenURL("market://details?id=com.qualalix.vortexrun");
            GA.API.Design.NewEvent("Favor:Rate", Time.unscaledTime);
        }
        msgPanel.SetActive(false);
        continues += 3;
        continueText.text = "CONTINUE[" + continues + "]";
        PlayerPrefs.SetInt("continues", continues);
    }

    public void StopLevel()
    {
        // The score is the beat index reached.
        PlayerPrefs.SetInt("lastScore", level.beatIndex);
        if (level.beatIndex > bestScore)
        {
            PlayerPrefs.SetInt("bestScore", level.beatIndex);
            GA.API.Design.NewEvent("Play:NewBest", Time.unscaledTime);
            GA.API.Design.NewEvent("Play:NewBestUTC", (float)(DateTime.UtcNow - epochStart).TotalSeconds);
            GA.API.Design.NewEvent(level.levelName + ":NewBest", level.beatIndex);
        }

        // Seconds played this run, truncated; beatIndex 40 with SPB 0.5 gives 20. Each check below
        // fires only when this run carries the total across its threshold, so 50 saved seconds
        // plus 15 crosses 60 but not 120, and one long run can cross several thresholds.
        int timePlayed = (int)(level.beatIndex * level.SPB);
        // Test Achieve:TimePlayed:
        if (playSecsEver < 60 && playSecsEver + timePlayed >= 60)
        {
            GA.API.Design.NewEvent("Acheive:OneMin", Time.unscaledTime);
            Adjust.trackEvent(ACHEIVE_ONEMIN, null);
        }
        if (playSecsEver < 120 && playSecsEver + timePlayed >= 120)
        {
            GA.API.Design.NewEvent("Acheive:TwoMin", Time.unscaledTime);
            Adjust.trackEvent(ACHEIVE_TWOMIN, null);
        }
        if (playSecsEver < 300 && playSecsEver + timePlayed >= 300)
        {
            GA.API.Design.NewEvent("Acheive:FiveMin", Time.unscaledTime);
            Adjust.trackEvent(ACHEIVE_FIVEMIN, null);
        }
        if (playSecsEver < 600 && playSecsEver + timePlayed >= 600)
        {
            GA.API.Design.NewEvent("Acheive:TenMin", Time.unscaledTime);
            Adjust.trackEvent(ACHEIVE_TENMIN, null);
        }
        if (playSecsEver < 1800 && playSecsEver + timePlayed >= 1800)
        {
            GA.API.Design.NewEvent("Acheive:ThirtyMin", Time.unscaledTime);
            Adjust.trackEvent(ACHEIVE_THIRTYMIN, null);
        }
        if (playSecsEver < 3600 && playSecsEver + timePlayed >= 3600)
        {
            GA.API.Design.NewEvent("Acheive:OneHour", Time.unscaledTime);
            Adjust.trackEvent(ACHEIVE_ONEHOUR, null);
        }

        playSecsEver += (int)(level.beatIndex * level.SPB);
        PlayerPrefs.SetInt("playSecsEver", playSecsEver);

        // Reaching or passing level.beats counts as completing the level.
        if (level.beatIndex >= level.beats)
        {
            GA.API.Design.NewEvent(level.levelName + ":Completed", Time.unscaledTime);
            datums = new Dictionary<string, string>();
            datums.Add("Level", level.levelName);
            Adjust.trackEvent(LEVEL_COMPLETED, datums);
        }
        GA.API.Design.NewEvent("Play:Stop", Time.unscaledTime);
        GA.API.Design.NewEvent("Play:StopUTC", (float)(DateTime.UtcNow - epochStart).TotalSeconds);
        GA.API.Design.NewEvent(level.levelName + ":StopBeat", level.beatIndex);
        Adjust.trackEvent(PLAY_STOP, null);
        datums = new Dictionary<string, string>();
        datums.Add("StopBeat", level.beatIndex.ToString());
        Adjust.trackEvent(LEVEL_STOPBEAT, datums);
        // Reloading the active scene discards all runtime state; Start runs again and reads the
        // values just saved.
        Application.LoadLevel(Application.loadedLevel);
    }

	/// <summary>
	/// Base time scale that Update applies on each in-run frame, with speedUp added.
	/// </summary>
	public float timeScale = 1f;
	public float vortexRadius = 0.09f;

	void Update ()
    {
        // -1 asks Unity for the platform's default frame rate; it is set again every frame.
        Application.targetFrameRate = -1;

        // Camera spin is scaled by level.BPS, so its rate is per beat, and it runs even outside a
        // run, such as behind the title screen.
        maincam.transform.Rotate(0, 0, cameraRotateSpeed * Time.deltaTime * level.BPS);
        // Dividing x by the aspect and multiplying it back makes radius.y equal vortexRadius while
        // x shrinks on wide screens: an aspect of 1.78 with 0.09 gives x about 0.051 and y 0.09.
        float aspect = (float)Screen.width / Screen.height;
        vortex.radius.x = vortexRadius / aspect;
        vortex.radius.y = vortex.radius.x * aspect;

		// A zero forward speed sends Update to the else branch, so Space can start a run even
		// while playing is true.
		if (playing && playerForwardSpeed != 0.0f)
		{
			// Animation time is in beats: samples times seconds per sample gives playback seconds,
			// and times BPS gives beats. For example, 88200 samples at 44100 Hz with BPS 2 samples
			// the clip at 4. Driving it from the audio clock keeps the level in step with the
			// music.
			gameObject.SampleAnimation(levelAnimComp.clip, music.timeSamples * secondsPerSample * level.BPS);

            float ds = playerForwardSpeed * Time.deltaTime;
            playerUnit.transform.position += new Vector3(0, 0, ds);
            // The camera keeps its x and y and sits cameraFollowDistance along z from the player
            // unit.
            maincam.transform.position = new Vector3(maincam.transform.position.x, maincam.transform.position.y, playerUnit.transform.position.z + cameraFollowDistance);

            // Move pipe
            pipeUnit.transform.Rotate(0, 0, pipeRotateSpeed * Time.deltaTime * level.BPS);

            if (brightness != lastBrightness)
            {
                RenderSettings.ambientLight = new Color(brightness, brightness, brightness, 1);
                lastBrightness = brightness;
            }

            // Reapplied every in-run frame, overriding the level default set in StartLevel.
            Time.timeScale = timeScale + speedUp;

            // Move player

            OrbitPlayer(InputDirectionOngoing());

            if (startOver && lastStartOver != startOver)
            {
                StopLevel();
            }

            lastStartOver = startOver;
		}
        else if (Input.GetKeyUp(KeyCode.Space))
        {
            StartLevel();
        }
	}

    /// <summary>
    /// Rotates the player about the z axis through the world origin, with angle = 270 * BPS *
    /// deltaTime * direction; at BPS 2, 60 fps and full input that is 9 degrees a frame, or 4.5 on
    /// a smoothed frame.
    /// </summary>
    void OrbitPlayer(float direction)
    {
        if (direction != 0)
        {
            float angle = DEGREES_PER_BEAT * level.BPS * Time.deltaTime * direction;
            player.transform.RotateAround(Vector3.zero, Vector3.forward, angle);
        }
    }

    /// <summary>
    /// Input direction from the previous frame, used to spot a change.
    /// </summary>
    private float lastDirection;

    // Returns rate of player rotation in beats unit
    float InputDirectionOngoing()
    {
        float inputDirection = 0;
        float inputSmoothing = 1;
        // Exactly one touch steers by screen half, and a touch exactly on the centre line gives 0;
        // no touch or two or more touches fall through to the keyboard.
        if (Input.touchCount == 1)
        {
            if (Input.GetTouch(0).position.x < Screen.width / 2)
            {
                inputDirection = -1;
            }
            if (Input.GetTouch(0).position.x > Screen.width / 2)
            {
                inputDirection = 1;
            }
            if (inputDirection != lastDirection)
            {
                inputSmoothing = 0.5f;
            }
            lastDirection = inputDirection;
        }
        else
        {
            // Right keys are tested second, so holding both sides gives 1.
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftArrow))
            {
                inputDirection = -1;
            }
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.RightArrow))
            {
                inputDirection = 1;
            }
            // On the frame the direction changes, including release and reversal, the output is
            // halved: switching from -1 to 1 yields 0.5 for one frame.
            if (inputDirection != lastDirection)
            {
                inputSmoothing = 0.5f;
            }
            lastDirection = inputDirection;
        }

        return inputDirection*inputSmoothing;
    }

    void OnApplicationQuit()
    {
        // Logs the beat and music time when the app quits mid-run.
        if (playing)
        {
            print("end on beatindex:" + level.beatIndex + " | time:" + music.time);
        }
    }

    public GUISkin titleSkin;

    string rightTimeText;
    string leftTimeText;
    GUIStyle plainStyle;
    float rightTextWidth;
    float scaler;

    /// <summary>
    /// Unix epoch, subtracted from UtcNow to send start, stop and best times as seconds since 1970.
    /// </summary>
    System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    protected void OnGUI()
    {
        GUI.skin = titleSkin;

        // Scale from a 1024-pixel reference on the longer screen side: 1920x1080 gives 1.875, and
        // the score font becomes 153.
        scaler = Mathf.Max(Screen.height, Screen.width) / 1024f;

        plainStyle = GUI.skin.GetStyle("PlainText");

        if (playing)
        {
            // Formats the score only when the beat changes.
            if (level.beatIndex != lastFrameBeatIndex)
            {
                rightTimeText = level.beatIndex.ToString("F0");
            }
            lastFrameBeatIndex = level.beatIndex;
        }
        else
        {

            // Both texts stay null until a run has been saved with a nonzero score, so a first
            // launch shows no numbers; once set, they are not refreshed until the scene reloads.
            if (rightTimeText == null && lastScore != 0)
            {
                rightTimeText = lastScore.ToString("F0");
            }

            if (leftTimeText == null && lastScore != 0)
            {
                leftTimeText = bestScore.ToString("F0");
            }

            // The best score is drawn on the left only while not playing.
            GUI.Label(new Rect(25 * scaler, 0, 200 * scaler, 50 * scaler), leftTimeText, plainStyle);
        }        

        // The width is measured before fontSize is set below, so it uses whatever size the style
        // carries from earlier calls.
        rightTextWidth = plainStyle.CalcSize(new GUIContent(rightTimeText)).x;

        plainStyle.fontSize = (int)(82 * scaler);

        // Right-aligned 25 scaled pixels from the edge by subtracting the measured width.
        GUI.Label(new Rect(Screen.width - rightTextWidth - (25 * scaler), 0, rightTextWidth, 50 * scaler), rightTimeText, plainStyle);
    }

    #region constant declarations

    /// <summary>
    /// Event tokens passed to Adjust.trackEvent.
    /// </summary>
    const string ACHEIVE_FIVEMIN = "<ADJUST_EVENT_TOKEN_ACHEIVE_FIVEMIN>";

	const string ACHEIVE_ONEHOUR = "<ADJUST_EVENT_TOKEN_ACHEIVE_ONEHOUR>";

	const string ACHEIVE_ONEMIN = "<ADJUST_EVENT_TOKEN_ACHEIVE_ONEMIN>";

	const string ACHEIVE_TENMIN = "<ADJUST_EVENT_TOKEN_ACHEIVE_TENMIN>";

	const string ACHEIVE_THIRTYMIN = "<ADJUST_EVENT_TOKEN_ACHEIVE_THIRTYMIN>";

	const string ACHEIVE_TWOMIN = "<ADJUST_EVENT_TOKEN_ACHEIVE_TWOMIN>";

	const string CONTINUE_USE = "<ADJUST_EVENT_TOKEN_CONTINUE_USE>";

	const string FAVOR_FEEDBACK = "<ADJUST_EVENT_TOKEN_FAVOR_FEEDBACK>";

	const string FAVOR_INTRO = "<ADJUST_EVENT_TOKEN_FAVOR_INTRO>";

	const string FAVOR_RATE = "<ADJUST_EVENT_TOKEN_FAVOR_RATE>";

	const string FAVOR_SHARE = "<ADJUST_EVENT_TOKEN_FAVOR_SHARE>";

	const string LEVEL_COMPLETED = "<ADJUST_EVENT_TOKEN_LEVEL_COMPLETED>";

	const string LEVEL_STOPBEAT = "<ADJUST_EVENT_TOKEN_LEVEL_STOPBEAT>";

	const string PLAY_START = "<ADJUST_EVENT_TOKEN_PLAY_START>";

	const string PLAY_STOP = "<ADJUST_EVENT_TOKEN_PLAY_STOP>";

    #endregion
}
