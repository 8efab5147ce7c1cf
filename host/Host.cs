// Console host: does the engine's part for the game's scripts on the engine stand-in in stubs/. It builds
// the scene in code, runs frames at a fixed step and hands on typed commands, one a line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	/// <summary>
	/// Seconds of one frame, so 60 frames make one second of game time at a time scale of 1.
	/// </summary>
	public const float Step = 1f / 60f;

	/// <summary>
	/// Both fields are set again by each BuildScene, so after a reload they point into the new
	/// scene.
	/// </summary>
	public static FrameCode frame;
	public static GameObject player;
	static GameObject titleScreen, continueButton, controls, msgPanel;
	static Text continueText, msgText;
	static Transform pipeUnit;

	public static void Main()
	{
		Begin();
		string line;
		// Reading ends at end of input or at a line that is "quit" once trimmed; Application.Quit
		// then calls OnApplicationQuit on the behaviours still live.
		while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
		{
			Run(line);
		}
		Application.Quit();
	}

	// Loads the scene and runs its first frame.
	public static void Begin()
	{
		// The stub calls this builder on every LoadScene, including reloads that
		// Application.LoadLevel asks for. Running one frame lets Start run before the first
		// command.
		Engine.buildScene = BuildScene;
		Engine.LoadScene();
		Run("frames 1");
	}

	public static void BuildScene()
	{
		GameObject frameObject = new GameObject("Frame");
		frame = frameObject.AddComponent<FrameCode>();
		// The stub's GetStyle looks a style up by name with First, so it throws if no style of the
		// requested name is in the skin.
		frame.titleSkin = new GUISkin { customStyles = new[] { new GUIStyle { name = "PlainText" } } };
		frame.pipeRotateSpeed = 30f;
		frame.cameraRotateSpeed = 20f;
		frame.cameraFollowDistance = 2f;
		frame.brightness = 0.5f;
		// The stub's Animation indexer reads a dictionary and throws on an unknown name, so the
		// clip is added under this key.
		frameObject.AddComponent<Animation>().AddClip(new AnimationClip { name = "LetsRockAnim" }, "LetsRockAnim");

		GameObject music = new GameObject("Music");
		music.AddComponent<AudioSource>();
		// A nonzero frequency keeps timeSamples (time × frequency) from always being 0; 0.5 s of
		// play gives 22050.
		music.AddComponent<MusicControl>().songs = new[] { new AudioClip { name = "song", frequency = 44100 } };
		GameObject sound = new GameObject("Sound");
		sound.AddComponent<AudioSource>();
		SoundEffects effects = sound.AddComponent<SoundEffects>();
		effects.ding = new AudioClip { name = "ding" };
		effects.dieSound1 = new AudioClip { name = "dieSound1" };
		effects.dieSound2 = new AudioClip { name = "dieSound2" };

		GameObject cam = new GameObject("Camera");
		cam.AddComponent<Camera>();
		cam.AddComponent<VortexEffect>();
		new GameObject("PlayerCam");

		// Six segments, 5 long each, make the 30-long tunnel.
		pipeUnit = new GameObject("PipeUnit").transform;
		// Segment s sits at z = 5s, so the segments start at 0, 5, 10, 15, 20 and 25.
		for (int s = 0; s < 6; s++)
		{
			GameObject segment = Child("Segment", pipeUnit);
			segment.transform.localPosition = new Vector3(0, 0, 5 * s);
			segment.AddComponent<BoxCollider>();
			segment.AddComponent<RecyclerCollide>();
			// Sides is added first and Barriers second, so the tests reach the barriers as child 1
			// of a segment.
			GameObject sides = Child("Sides", segment.transform);
			GameObject barriers = Child("Barriers", segment.transform);
			for (int i = 0; i < 6; i++)
			{
				Child("Side", sides.transform);
				GameObject barrier = Child("Barrier", barriers.transform);
				barrier.tag = "Barrier";
				barrier.AddComponent<Collider>();
				// Every barrier starts hidden.
				barrier.SetActive(false);
			}
		}

		// The player is placed 1.5 below its parent's origin. The tests work out its angle from
		// this world position.
		player = Child("Player", new GameObject("PlayerUnit").transform);
		player.transform.localPosition = new Vector3(0, -1.5f, 0);
		player.AddComponent<Rigidbody>();
		player.AddComponent<PlayerBarrierCollide>();

		titleScreen = new GameObject("TitleScreen");
		continueButton = Child("Continue", titleScreen.transform);
		continueText = Child("ContinueText", continueButton.transform).AddComponent<Text>();
		msgPanel = new GameObject("MsgPanel");
		msgText = Child("MsgText", msgPanel.transform).AddComponent<Text>();
		Child("OK", msgPanel.transform);
		controls = new GameObject("Controls");
	}

	static GameObject Child(string name, Transform parent)
	{
		GameObject child = new GameObject(name);
		// Passing false keeps the new child's zero local position, so it lands on the parent's
		// origin.
		child.transform.SetParent(parent, false);
		return child;
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.RunFrame(Step);
			// A released key is seen for a single frame only.
			Input.released.Clear();
		}
		// A scene built again in the last frame starts on the next.
		if (frame.level == null) Engine.RunFrame(Step);
	}

	// Runs one command and prints what the player sees after it.
	public static void Run(string line)
	{
		string[] w = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
		string command = w.Length == 0 ? "" : w[0];
		// count defaults to 1, so "touch n x" and "hit tag" each hold one touch.
		int n = 0, count = 1;
		float x = 0;
		int skip = command == "release" ? 1 : 2;
		// Keys are read after the command for "release" and after the frame count otherwise. For
		// "frames 2 A D", A and D are held and keysKnown is true. For "frames 2 Q", nothing
		// parses, 0 ≠ 1, and the command is refused.
		KeyCode[] keys = w.Skip(skip).Where(k => System.Enum.IsDefined(typeof(KeyCode), k)).Select(System.Enum.Parse<KeyCode>).ToArray();
		bool keysKnown = keys.Length == w.Length - skip;
		// The second word must be a whole number of at least 0, such as the frame count.
		bool number = w.Length > 1 && int.TryParse(w[1], out n) && n >= 0;
		if (command == "frames" && number && keysKnown)
		{
			Input.held.UnionWith(keys);
			Frames(n);
			Input.held.Clear();
		}
		else if (command == "release" && keys.Length == 1 && keysKnown)
		{
			Input.released.Add(keys[0]);
			Frames(1);
		}
		else if (command == "touch" && number && w.Length > 2 && float.TryParse(w[2], out x) && (w.Length == 3 || int.TryParse(w[3], out count)) && count >= 0)
		{
			// For "touch 2 1000 2", two touches at x = 1000 are held for 2 frames. A negative
			// count is refused above because Enumerable.Repeat throws on one.
			Input.touches.AddRange(Enumerable.Repeat(new Touch { position = new Vector2(x, 0) }, count));
			Frames(n);
			Input.touches.Clear();
		}
		else if (command == "continue" && continueButton.activeInHierarchy)
		{
			frame.Continue();
			Frames(1);
		}
		else if (command == "ok" && msgPanel.activeInHierarchy)
		{
			frame.OKFavor();
			Frames(1);
		}
		else if (command == "segment" && player.activeInHierarchy)
		{
			// The player enters the nearest segment whose trigger is on.
			Enumerable.Range(0, pipeUnit.childCount).Select(pipeUnit.GetChild).Where(t => t.GetComponent<BoxCollider>().enabled)
				.OrderBy(t => t.position.z).First().gameObject.SendMessage("OnTriggerEnter", null);
			Frames(1);
		}
		else if (command == "hit" && w.Length > 1 && player.activeInHierarchy && (w.Length == 2 || int.TryParse(w[2], out count)) && count >= 0)
		{
			// A contact with a collider of that tag, while the given number of touches is held.
			GameObject other = new GameObject("Contact") { tag = w[1] };
			// The touches exist only during the contact call and are gone before the frame runs.
			// The contact object is destroyed before that frame, so it never gets Start or Update.
			Input.touches.AddRange(Enumerable.Repeat(new Touch(), count));
			player.SendMessage("OnTriggerEnter", other.AddComponent<Collider>());
			Input.touches.Clear();
			Object.Destroy(other);
			Frames(1);
		}
		else
		{
			// Refused lines print no state.
			System.Console.WriteLine("unknown or unavailable here: " + line);
			return;
		}
		PrintState();
	}

	static void PrintState()
	{
		// A label whose x is left of the screen's middle (640) is "left", otherwise "right",
		// giving for example "[left 20, right 16]".
		IEnumerable<string> labels = GUI.labels.Where(l => l.Value != null).Select(l => (l.Key.x < Screen.width / 2 ? "left " : "right ") + l.Value);
		System.Console.WriteLine("[" + string.Join(", ", labels) + "] title " + Shown(titleScreen) + ", continue " + Shown(continueButton)
			+ ", controls " + Shown(controls) + ", player " + Shown(player) + ", message " + Shown(msgPanel) + " | " + continueText.text
			+ " | beat " + frame.level.beatIndex + " | player at " + player.transform.position);
		if (msgPanel.activeInHierarchy)
		{
			System.Console.WriteLine(msgText.text);
		}
	}

	static string Shown(GameObject g)
	{
		return g.activeInHierarchy ? "on" : "off";
	}
}
