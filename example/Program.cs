using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start. It plays the engine's part: builds the scene that GameController's fields point to,
/// runs the frames in real time and hands each typed command to GameController, as the scene's
/// buttons would.
/// </summary>
public static class Program {
	public const float FrameTime = 1f / 30;

	public static void Main(string[] args) {
		GameController game = BuildScene (args);
		ConcurrentQueue<string> commands = new ConcurrentQueue<string> ();
		bool inputEnded = false;
		new Thread (() => {
			string line;
			while ((line = Console.ReadLine ()) != null) {commands.Enqueue (line);}
			inputEnded = true;
		}) { IsBackground = true }.Start ();
		int waitFrames = 0;
		string shown = "";
		while (!Engine.HasQuit) {
			if (waitFrames > 0) {
				waitFrames--;
			} else if (commands.TryDequeue (out string line)) {
				waitFrames = Command (game, line);
			} else if (inputEnded && commands.IsEmpty) {
				break;
			}
			Engine.Frame (FrameTime);
			// The screen is printed only after a frame that changed it.
			string screen = Screen (game);
			if (screen != shown) {Console.WriteLine (screen);}
			shown = screen;
			Thread.Sleep (33);
		}
	}

	/// <summary>
	/// Runs one typed line: "escape", "wait N", or a public method of GameController with its
	/// arguments. Gives the number of frames to wait before the next line.
	/// </summary>
	static int Command(GameController game, string line) {
		string[] words = line.Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
		try {
			if (words.Length == 0) {return 0;}
			if (words[0] == "escape") {
				Engine.PressKey (KeyCode.Escape);
			} else if (words[0] == "wait") {
				return (int)(float.Parse (words[1], CultureInfo.InvariantCulture) / FrameTime);
			} else {
				// Trailing optional parameters may be left off, as a button's call may.
				MethodInfo method = typeof(GameController).GetMethod (words[0]);
				object[] values = method.GetParameters ().Select (p => p.Position + 1 < words.Length ? Parse (words[p.Position + 1], p.ParameterType) : p.DefaultValue).ToArray ();
				method.Invoke (game, values);
			}
		} catch (Exception e) {
			Console.WriteLine ("Cannot run \"" + line + "\": " + (e.InnerException ?? e).Message);
		}
		return 0;
	}

	static object Parse(string word, Type type) {
		return type.IsEnum ? Enum.Parse (type, word) : Convert.ChangeType (word, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A fresh engine with the game's scene, before its first frame. Each setting "Field=value"
	/// sets a public field of GameController, as the inspector would.
	/// </summary>
	public static GameController BuildScene(params string[] settings) {
		Engine.Reset ();
		new GameObject ("AdmobManager").AddComponent<AdmobManager> ();
		GameObject controller = new GameObject ("GameController");
		controller.AddComponent<AudioSource> ();
		GameController game = controller.AddComponent<GameController> ();

		game.MenuCanvas = Child ("MenuCanvas", null);
		game.MenuCanvas.AddComponent<CanvasGroup> ();
		game.SoundImage = Child ("SoundImage", game.MenuCanvas).AddComponent<Image> ();
		game.SoundText = Label ("SoundText", game.MenuCanvas);
		game.VibrationImage = Child ("VibrationImage", game.MenuCanvas).AddComponent<Image> ();
		game.VibrationText = Label ("VibrationText", game.MenuCanvas);
		game.BlackFadePanel = Child ("BlackFadePanel", game.MenuCanvas, false).AddComponent<Image> ();
		game.BlackFadePanel.color = new Color (0, 0, 0, 0);
		game.Sidebar = Child ("Sidebar", game.MenuCanvas, false).transform;
		// The sidebar rests off the left edge, and slides in to the mirror of this x.
		game.Sidebar.position = new Vector3 (-300, 0, 0);

		game.CategoryCanvas = Child ("CategoryCanvas", null);
		game.Categories = Child ("Categories", game.CategoryCanvas);
		game.ErrorPanel = Child ("ErrorPanel", game.CategoryCanvas, false);
		game.ErrorText = Label ("ErrorText", game.ErrorPanel);
		game.LoadingAnimation = Child ("LoadingAnimation", game.CategoryCanvas, false).AddComponent<Animation> ();

		game.GameCanvas = Child ("GameCanvas", null);
		game.Buttons = Child ("Buttons", game.GameCanvas).AddComponent<CanvasGroup> ();
		game.QuestionDisplay = Label ("QuestionDisplay", game.GameCanvas);
		game.ResultDisplay = Label ("ResultDisplay", game.GameCanvas);
		game.Timer = Label ("Timer", game.GameCanvas);
		game.ScoreText = Label ("ScoreText", game.GameCanvas);
		game.QuizCounter = Label ("QuizCounter", game.GameCanvas);
		game.Hearts = Child ("Hearts", game.GameCanvas).transform;
		for (int i = 1; i <= 3; i++) {Child ("Heart" + i, game.Hearts.gameObject).AddComponent<Image> ();}
		game.QuitPanel = Child ("QuitPanel", game.GameCanvas, false);

		game.H2HCanvas = Child ("H2HCanvas", null);
		game.QuestionDisplays = new Text[] { Label ("QuestionPlayer1", game.H2HCanvas), Label ("QuestionPlayer2", game.H2HCanvas) };
		game.ButtonsPlayer1 = Child ("ButtonsPlayer1", game.H2HCanvas).AddComponent<CanvasGroup> ();
		game.ButtonsPlayer2 = Child ("ButtonsPlayer2", game.H2HCanvas).AddComponent<CanvasGroup> ();
		game.ScoreTextP1 = Label ("ScoreTextP1", game.H2HCanvas);
		game.ScoreTextP2 = Label ("ScoreTextP2", game.H2HCanvas);
		game.QuitPanelH2H = Child ("QuitPanelH2H", game.H2HCanvas, false);

		game.PauseCanvas = Child ("PauseCanvas", null);
		game.GameOverCanvas = Child ("GameOverCanvas", null);
		game.FinalScore = Label ("FinalScore", game.GameOverCanvas);
		game.CurHighscore = Label ("CurHighscore", game.GameOverCanvas);

		game.PointsEasy = 10;
		game.PointsMedium = 20;
		game.PointsHard = 30;
		game.PointsBonus = 50;
		game.EmptyHeartColor = new Color (0.5f, 0.5f, 0.5f);
		game.MuteGraphic = new Sprite { name = "Mute" };
		game.SoundOnGraphic = new Sprite { name = "SoundOn" };
		game.VibrationOn = new Sprite { name = "VibrationOn" };
		game.VibrationOff = new Sprite { name = "VibrationOff" };
		game.CorrectSound = new AudioClip { name = "Correct" };
		game.FailSound = new AudioClip { name = "Fail" };
		game.TickingSound = new AudioClip { name = "Ticking" };
		game.Questions = new List<ToF> ();

		foreach (string setting in settings) {
			string[] pair = setting.Split ('=', 2);
			FieldInfo field = typeof(GameController).GetField (pair[0]);
			field.SetValue (game, Parse (pair[1], field.FieldType));
		}
		return game;
	}

	static GameObject Child(string name, GameObject parent, bool active = true) {
		GameObject child = new GameObject (name);
		if (parent) {child.transform.SetParent (parent.transform);}
		child.SetActive (active);
		return child;
	}

	static Text Label(string name, GameObject parent) {
		return Child (name, parent).AddComponent<Text> ();
	}

	/// <summary>
	/// What a player sees: the showing canvases and panels, each showing text, the hearts, the sound
	/// and vibration sprites, and whether the answer buttons take presses.
	/// </summary>
	public static string Screen(GameController game) {
		List<string> lines = new List<string> ();
		foreach (GameObject canvas in new[] { game.MenuCanvas, game.CategoryCanvas, game.GameCanvas, game.H2HCanvas, game.PauseCanvas, game.GameOverCanvas }) {
			Describe (canvas.transform, game, lines);
		}
		return string.Join ("\n", lines) + "\n";
	}

	static void Describe(Transform item, GameController game, List<string> lines) {
		GameObject shown = item.gameObject;
		if (!shown.activeInHierarchy) {return;}
		Text text = shown.GetComponent<Text> ();
		Image image = shown.GetComponent<Image> ();
		CanvasGroup group = shown.GetComponent<CanvasGroup> ();
		if (text) {
			lines.Add (shown.name + ": " + text.text);
		} else if (image && item.parent == game.Hearts) {
			lines.Add (shown.name + ": " + (image.color.Equals (game.EmptyHeartColor) ? "grey" : "lit"));
		} else if (image && image.sprite) {
			lines.Add (shown.name + ": " + image.sprite.name);
		} else if (group && item.childCount == 0) {
			lines.Add (shown.name + ": " + (group.interactable ? "take presses" : "locked"));
		} else {
			lines.Add ("[" + shown.name + "]");
		}
		for (int i = 0; i < item.childCount; i++) {
			Describe (item.GetChild (i), game, lines);
		}
	}
}
