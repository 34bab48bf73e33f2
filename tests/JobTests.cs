/*
 * Drives the game through the scene Program.BuildScene makes, calling GameController's public
 * methods as buttons would and asserting on Program.Screen's text and on the lines the engine
 * writes to the console. xUnit makes a new instance for each test, so the constructor points
 * PlayerPrefs at a fresh temporary file and captures the console, and Dispose undoes both. Start
 * builds the scene and runs one frame, Play adds a mode and the shipped category, and Run and
 * RunUntil advance the engine's clock. A small local HTTP server answers the download tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// One test for each of the game's jobs, through the example's scene, then the rules the jobs
/// rest on. Time passes on the engine's clock; only downloads wait in real time.
/// </summary>
public class JobTests : IDisposable {
	/// <summary>
	/// The questions file copied beside the test assembly; the questions and order the tests expect
	/// come from it.
	/// </summary>
	static string QuestionsFile = Path.Combine (AppContext.BaseDirectory, "Questions", "General.xml");
	/// <summary>
	/// A local address the tests expect no answer from; each test that passes it expects the
	/// shipped file's questions, or the error panel when the local file is bad.
	/// </summary>
	static string ClosedPort = "http://127.0.0.1:9/none.xml";
	/// <summary>
	/// GetTempFileName creates the file empty, which PlayerPrefs reads as no stored values, so a
	/// test starts from defaults unless it sets some first.
	/// </summary>
	string prefs = Path.GetTempFileName ();
	/// <summary>
	/// Everything written to Console.Out lands here, including each Engine.Log line, so Count can
	/// check sounds, vibration, ads and quitting.
	/// </summary>
	StringWriter heard = new StringWriter ();
	TextWriter console = Console.Out;
	GameController game;

	public JobTests () {
		// Set before any scene is built, so every PlayerPrefs read and write in the test uses this
		// test's own file.
		PlayerPrefs.FilePath = prefs;
		Console.SetOut (heard);
	}

	public void Dispose () {
		Console.SetOut (console);
		File.Delete (prefs);
	}

	/// <summary>
	/// Awake already ran inside AddComponent; this one frame runs each active behaviour's Start and
	/// then one Update.
	/// </summary>
	void Start (params string[] settings) {
		game = Program.BuildScene (settings);
		Run (Program.FrameTime);
	}

	// A solo or head-to-head game on the shipped file, in the file's order.
	void Play (bool h2h, params string[] settings) {
		Start (settings);
		if (h2h) {game.PlayH2HGame ();} else {game.PlayGame ();}
		// The roughly three frames after this let the category load; LocalCategory checks that the
		// game canvas then shows the file's first question.
		game.CategorySelection (QuestionsFile, ClosedPort, 1, false);
		Run (0.1f);
	}

	void Run (float seconds, int sleep = 0) {
		// Steps by FrameTime while t < seconds, so Run(FrameTime) is exactly one frame and
		// Run(1.6f) about 48; float sums may add or drop a frame at the boundary.
		for (float t = 0; t < seconds; t += Program.FrameTime) {
			Engine.Frame (Program.FrameTime);
			Thread.Sleep (sleep);
		}
	}

	// Frames pass with a little real time each, so a download can finish.
	void RunUntil (string shown) {
		// At most 600 frames with 5 ms of sleep each, so at least 3 s of real time; if the text
		// never shows it returns quietly and the assertion after it fails.
		for (int i = 0; i < 600 && !Screen.Contains (shown); i++) {Run (Program.FrameTime, 5);}
	}

	string Screen { get { return Program.Screen (game); } }

	int Count (string line) {
		// TrimEnd drops a trailing "\r", and a logged line counts only when it matches whole.
		return heard.ToString ().Split ('\n').Count (l => l.TrimEnd () == line);
	}

	/// <summary>
	/// Serves each request on 127.0.0.1 with the body, or with 404 when it is null.
	/// </summary>
	class Server : IDisposable {
		HttpListener listener = new HttpListener ();
		public string Url;
		public int Requests;

		public Server (string body) {
			// Port 0 lets the system pick a free port; the listener is stopped at once so
			// HttpListener can bind the same one.
			TcpListener free = new TcpListener (IPAddress.Loopback, 0);
			free.Start ();
			Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop ();
			listener.Prefixes.Add (Url);
			listener.Start ();
			// Requests is counted on this background task and read by the test only after RunUntil
			// has waited for the outcome.
			Task.Run (() => {
				while (listener.IsListening) {
					HttpListenerContext context = listener.GetContext ();
					Requests++;
					if (body == null) {
						// A 404 makes the game's download fail, which the two-failure test relies
						// on.
						context.Response.StatusCode = 404;
					} else {
						byte[] bytes = Encoding.UTF8.GetBytes (body);
						context.Response.OutputStream.Write (bytes, 0, bytes.Length);
					}
					context.Response.Close ();
				}
			});
		}

		public void Dispose () {
			// Once closed, GetContext can no longer wait for requests, which ends the serving
			// loop.
			listener.Close ();
		}
	}

	[Fact]
	public void StartUp () {
		PlayerPrefs.SetInt ("Sound", 0);
		// Seven is neither on nor off; the assertion below expects it rewritten as 1.
		PlayerPrefs.SetInt ("Vibration", 7);
		Start ();
		Assert.Equal ("[MenuCanvas]\nSoundImage: Mute\nSoundText: Sound OFF\nVibrationImage: VibrationOn\nVibrationText: Vibration ON\n", Screen);
		Assert.True (AudioListener.pause);
		Assert.Equal (1, PlayerPrefs.GetInt ("Vibration", 0));
		Assert.Equal (1, Count ("Ads: initialised ca-app-pub-3940256099942544~3347511713"));
		// A second scene in the same test logs a second initialise line, so each id is counted
		// once.
		Start ("TestMode=DisableTestMode");
		Assert.Equal (1, Count ("Ads: initialised INSERT_APP_ID_HERE"));
	}

	[Fact]
	public void Sidebar () {
		Start ();
		CanvasGroup menu = game.MenuCanvas.GetComponent<CanvasGroup> ();
		game.ShowSidebar ();
		// Mid-slide at 0.2 s the sidebar shows and the menu takes no presses; by 0.5 s both tweens
		// have finished.
		Run (0.2f);
		Assert.Contains ("[Sidebar]", Screen);
		Assert.False (menu.blocksRaycasts);
		Run (0.3f);
		Assert.Equal (300, game.Sidebar.position.x);
		Assert.Equal (1, game.BlackFadePanel.color.a);
		Assert.True (menu.blocksRaycasts);
		game.HideSidebar ();
		Run (0.5f);
		Assert.Equal (-300, game.Sidebar.position.x);
		Assert.DoesNotContain ("[Sidebar]", Screen);
		Assert.DoesNotContain ("[BlackFadePanel]", Screen);
	}

	[Fact]
	public void SoundToggle () {
		Start ();
		game.ToggleSound ();
		Assert.Equal (0, PlayerPrefs.GetInt ("Sound", 1));
		Assert.True (AudioListener.pause);
		Assert.Contains ("SoundImage: Mute\nSoundText: Sound OFF", Screen);
		// The next start restores it.
		Play (false);
		Assert.True (AudioListener.pause);
		// With the listener paused, PlayOneShot returns before logging, so no Correct line
		// appears.
		game.Answer (true);
		Assert.Equal (0, Count ("Sound: Correct"));
		game.ToggleSound ();
		Assert.False (AudioListener.pause);
		Assert.Equal (1, PlayerPrefs.GetInt ("Sound", 0));
	}

	[Fact]
	public void VibrationToggle () {
		Start ();
		game.ToggleVibration ();
		Assert.Equal (0, PlayerPrefs.GetInt ("Vibration", 1));
		Assert.Contains ("VibrationImage: VibrationOff\nVibrationText: Vibration OFF", Screen);
		Play (false);
		game.Answer (false);
		Assert.Equal (0, Count ("Vibrate"));
		game.ToggleVibration ();
		// After about 3 s the second question is up; its answer is false, so answering true is a
		// miss and vibrates once.
		Run (3);
		game.Answer (true);
		Assert.Equal (1, Count ("Vibrate"));
	}

	[Fact]
	public void ModeChoice () {
		Start ();
		game.PlayGame ();
		Run (0.1f);
		Assert.Equal ("[CategoryCanvas]\n[Categories]\n", Screen);
		Assert.Equal (1, Count ("Ads: interstitial ca-app-pub-3940256099942544/1033173712 loaded"));
		game.HideCategory ();
		Run (0.1f);
		Assert.StartsWith ("[MenuCanvas]", Screen);
		Start ("TestMode=DisableTestMode");
		game.PlayH2HGame ();
		Assert.Equal (1, Count ("Ads: interstitial INSERT_INTERSTITIAL_AD_UNIT_ID_HERE loaded"));
		// Escape on the category screen returns to the menu rather than quitting, unlike on the
		// menu itself.
		Engine.PressKey (KeyCode.Escape);
		Run (0.1f);
		Assert.StartsWith ("[MenuCanvas]", Screen);
		Assert.False (Engine.HasQuit);
	}

	[Fact]
	public void LocalCategory () {
		Play (false);
		Assert.Contains ("[GameCanvas]", Screen);
		Assert.Contains ("QuestionDisplay: Water boils at 100 °C at sea level.", Screen);
		Assert.Equal (ToFContainer.Load (QuestionsFile).Quizes.Select (q => q.Question), game.Questions.Select (q => q.Question));
	}

	[Fact]
	public void LocalCategory_MissingOrBrokenFile_ShowsErrorPanel () {
		string broken = Path.GetTempFileName ();
		// Truncated XML makes the serializer throw InvalidOperationException, which Load turns
		// into null just as it does a missing file's IOException.
		File.WriteAllText (broken, "<ToFContainer><Quizes>");
		foreach (string file in new[] { "missing.xml", broken }) {
			Start ();
			game.PlayGame ();
			game.CategorySelection (file, ClosedPort);
			Run (0.1f);
			Assert.Equal ("[CategoryCanvas]\n[ErrorPanel]\nErrorText: There was an error loading the questions.\nTry again later.\n", Screen);
			game.CloseError ();
			Run (0.1f);
			Assert.Equal ("[CategoryCanvas]\n[Categories]\n", Screen);
		}
		File.Delete (broken);
	}

	[Fact]
	public void DownloadedCategory () {
		using (Server server = new Server (File.ReadAllText (QuestionsFile))) {
			Start ();
			game.PlayH2HGame ();
			// With "missing.xml" as the local path, questions on screen can only have come from
			// the server.
			game.CategorySelection ("missing.xml", server.Url, 2, false);
			// Checked before any frame, so the animation must start inside CategorySelection
			// itself.
			Assert.True (game.LoadingAnimation.isPlaying);
			Assert.Contains ("[LoadingAnimation]", Screen);
			RunUntil ("[H2HCanvas]");
			Assert.Contains ("QuestionPlayer1: Water boils at 100 °C at sea level.", Screen);
		}
	}

	[Fact]
	public void DownloadedCategory_FailedTwice_ShowsErrorPanel () {
		using (Server server = new Server (null)) {
			Start ();
			game.PlayGame ();
			// A valid local file is passed, yet after two failed requests the error panel is
			// expected rather than that file's questions.
			game.CategorySelection (QuestionsFile, server.Url, 2);
			RunUntil ("[ErrorPanel]");
			Assert.Equal (2, server.Requests);
			Assert.DoesNotContain ("[LoadingAnimation]", Screen);
			Assert.Contains ("[ErrorPanel]", Screen);
		}
	}

	[Fact]
	public void DownloadWithFallback () {
		// The served copy differs only in its first question, so the screen tells which source was
		// used.
		string served = File.ReadAllText (QuestionsFile).Replace ("Water boils at 100 °C at sea level.", "Served question");
		using (Server server = new Server (served)) {
			Start ();
			game.PlayGame ();
			game.CategorySelection (QuestionsFile, server.Url, 3, false);
			RunUntil ("Served question");
			Assert.Contains ("QuestionDisplay: Served question", Screen);
		}
		Start ();
		game.PlayGame ();
		game.CategorySelection (QuestionsFile, ClosedPort, 0, false);
		RunUntil ("[GameCanvas]");
		Assert.Contains ("QuestionDisplay: Water boils at 100 °C at sea level.", Screen);
	}

	[Fact]
	public void SoloGame () {
		PlayerPrefs.SetFloat ("Highscore", 100);
		Play (false);
		game.Answer (true);
		Assert.Contains ("ResultDisplay: CORRECT", Screen);
		Assert.Contains ("QuizCounter: 1 / 1", Screen);
		Assert.Equal (1, Count ("Sound: Correct"));
		// By 1.4 s the score has updated while the answered question still shows; by 1.6 s the
		// next question is up.
		Run (1.4f);
		Assert.Contains ("ScoreText: Score: 10", Screen);
		Assert.Contains ("QuestionDisplay: Water boils", Screen);
		Run (0.2f);
		Assert.Contains ("QuestionDisplay: A spider has six legs.", Screen);
		game.Answer (true);
		Run (0.1f);
		// After a miss the question display shows the question's Fact, and the rightmost lit heart
		// turns grey.
		Assert.Contains ("QuestionDisplay: Spiders have eight legs; insects have six.\nResultDisplay: INCORRECT", Screen);
		Assert.Contains ("QuizCounter: 1 / 2", Screen);
		Assert.Contains ("Heart2: lit\nHeart3: grey", Screen);
		Assert.Equal (1, Count ("Sound: Fail"));
		Assert.Equal (1, Count ("Vibrate"));
		Run (2.8f);
		Assert.Contains ("QuestionDisplay: Spiders", Screen);
		Run (0.2f);
		Assert.Contains ("QuestionDisplay: The Pacific", Screen);
		// With three hearts the third miss ends the game, and a highscore not beaten stays.
		game.Answer (false);
		Run (3.2f);
		Assert.Contains ("Heart1: lit\nHeart2: grey\nHeart3: grey", Screen);
		game.Answer (true);
		Run (3.2f);
		Assert.Equal ("[GameOverCanvas]\nFinalScore: 10\nCurHighscore: Highscore: 100\n", Screen);
		Assert.Equal (100, PlayerPrefs.GetFloat ("Highscore", 0));
		// The last life lost on the last question is one game end: game over, not "Genius!".
		Play (false);
		foreach (bool answer in new[] { false, true, true, false, true, false, true, true }) {
			game.Answer (answer);
			Run (3.2f);
		}
		Run (1);
		// 150 beats the stored 100, so it is shown and saved as the new highscore.
		Assert.Equal ("[GameOverCanvas]\nFinalScore: 150\nCurHighscore: Highscore: 150\n", Screen);
		Assert.Equal (0, Count ("Ads: interstitial ca-app-pub-3940256099942544/1033173712 shown"));
	}

	[Fact]
	public void SoloGame_AllAnswered_ShowsGeniusAndSavesBeatenHighscore () {
		Play (false);
		// These answers match every question in the file, so all eight are right, and 1.6 s is
		// enough for each next question after a correct answer.
		foreach (bool answer in new[] { true, false, true, false, true, false, true, false }) {
			game.Answer (answer);
			Run (1.6f);
		}
		Assert.Equal ("[GameOverCanvas]\nFinalScore: Genius!\nCurHighscore: \nScore: 220\nHighscore: 220\n", Screen);
		// The last argument is the number of decimal places compared for the float.
		Assert.Equal (220, PlayerPrefs.GetFloat ("Highscore", 0), 1);
	}

	[Fact]
	public void QuestionTimer () {
		Play (false, "TimerAmount=6");
		// The timer starts at TimerAmount, and the first tick sound comes once a second has
		// passed.
		Assert.Contains ("Timer: 6''", Screen);
		Run (0.8f);
		Assert.Equal (0, Count ("Sound: Ticking"));
		Run (0.2f);
		Assert.Contains ("Timer: 5''", Screen);
		Assert.Equal (1, Count ("Sound: Ticking"));
		// Each tick waits for the first frame after its second, so six ticks may take 6.2 s.
		Run (5.3f);
		Assert.Contains ("ResultDisplay: TIME'S UP!", Screen);
		Assert.Contains ("Heart3: grey", Screen);
		Run (1.5f);
		Assert.Contains ("QuestionDisplay: A spider", Screen);
		Assert.Contains ("Timer: 6''", Screen);
		// The last life lost to the clock on the last question is a game over, not "Genius!".
		Play (false, "TimerAmount=6");
		foreach (bool answer in new[] { false, true, true, false, true, false, true }) {
			game.Answer (answer);
			Run (3.2f);
		}
		// Two misses among the seven answers; the 11 s without an answer lets the clock run out on
		// the eighth, costing the third life.
		Run (11);
		Assert.Equal ("[GameOverCanvas]\nFinalScore: 150\nCurHighscore: Highscore: 150\n", Screen);
	}

	[Fact]
	public void HeadToHead () {
		Play (true, "H2HWinningScore=3");
		Assert.Contains ("QuestionPlayer1: Water boils at 100 °C at sea level.\nQuestionPlayer2: Water boils", Screen);
		game.AnswerH2H (1);
		// Each player's label puts that player's score first, so ScoreTextP2 mirrors ScoreTextP1.
		Assert.Contains ("ScoreTextP1: 1 : 0\nScoreTextP2: 0 : 1", Screen);
		Run (1.6f);
		game.AnswerH2H (4);
		Assert.Contains ("ScoreTextP1: 1 : 1", Screen);
		Run (1.6f);
		game.AnswerH2H (3);
		Assert.Contains ("ScoreTextP1: 1 : 2\nScoreTextP2: 2 : 1", Screen);
		Run (1.6f);
		game.AnswerH2H (1);
		Assert.Contains ("QuestionPlayer1: Mount Everest is in the Himalayas, on the border of Nepal and China.\nQuestionPlayer2: Mount Everest is in the Himalayas", Screen);
		Run (3);
		// FinalScore and CurHighscore carry the winner's text in head-to-head.
		Assert.Equal ("[GameOverCanvas]\nFinalScore: Player 2\nCurHighscore: WINS\n", Screen);
	}

	[Fact]
	public void Pause () {
		Play (false);
		Run (1);
		game.PauseGame ();
		Run (3);
		// The timer is expected to stay at 14 through 3 s of paused frames.
		Assert.Contains ("Timer: 14''", Screen);
		Assert.Contains ("[PauseCanvas]", Screen);
		// Escape on the pause canvas resumes the game.
		Engine.PressKey (KeyCode.Escape);
		Run (1.1f);
		Assert.Contains ("Timer: 13''", Screen);
		Assert.DoesNotContain ("[PauseCanvas]", Screen);
		game.Answer (true);
		// Escape right after an answer pauses again, and the answer's result delay waits with the
		// clock.
		Engine.PressKey (KeyCode.Escape);
		Run (3);
		Assert.Contains ("QuestionDisplay: Water boils", Screen);
		game.ResumeGame ();
		Run (1.6f);
		Assert.Contains ("QuestionDisplay: A spider", Screen);
	}

	[Fact]
	public void Pause_HeadToHeadOrPausingOff_ShowsQuitPanel () {
		foreach (bool h2h in new[] { true, false }) {
			// With pausing off, PauseGame is expected to open the current mode's quit panel
			// instead of the pause canvas.
			Play (h2h, "EnablePausing=false");
			game.PauseGame ();
			Assert.Contains (h2h ? "[QuitPanelH2H]" : "[QuitPanel]", Screen);
			Assert.DoesNotContain ("[PauseCanvas]", Screen);
			game.CloseQuitPanel ();
			Assert.DoesNotContain ("[QuitPanel", Screen);
		}
	}

	[Fact]
	public void Forfeit () {
		Play (false);
		game.PauseGame ();
		game.ForfeitGame ();
		Run (0.1f);
		Assert.Equal (1, Count ("Ads: interstitial ca-app-pub-3940256099942544/1033173712 shown"));
		// Forfeiting from the pause is expected to bring back time scale 1 and show an
		// interstitial.
		Assert.Equal (1, Time.timeScale);
		Assert.StartsWith ("[MenuCanvas]", Screen);
	}

	[Fact]
	public void Retry () {
		Play (false);
		foreach (bool answer in new[] { true, true, true, false, true, false, true, false }) {
			game.Answer (answer);
			Run (3.2f);
		}
		game.Retry ();
		Run (1.1f);
		// Retry is expected to restore every counter, heart and label of a new solo game.
		Assert.Equal ("[GameCanvas]\nButtons: take presses\nQuestionDisplay: Water boils at 100 °C at sea level.\nTimer: 14''\nScoreText: Score: 0\nQuizCounter: 0 / 0\n[Hearts]\nHeart1: lit\nHeart2: lit\nHeart3: lit\n", Screen);
		Play (true, "H2HWinningScore=1");
		game.AnswerH2H (1);
		Run (3);
		game.Retry ();
		Assert.Contains ("[H2HCanvas]", Screen);
		// Head-to-head retry resets both players' scores.
		Assert.Contains ("ScoreTextP1: 0 : 0\nScoreTextP2: 0 : 0", Screen);
	}

	[Fact]
	public void Interstitials () {
		Start ("TimerAmount=1");
		for (int gameEnd = 1; gameEnd <= 4; gameEnd++) {
			game.PlayGame ();
			game.CategorySelection (QuestionsFile, ClosedPort);
			// With a one-second timer and no answers, three time-outs end each game within 7.5 s;
			// gameEnd / 2 expects 0, 1, 1, 2 shown, one for every second game end.
			Run (7.5f);
			Assert.Contains ("[GameOverCanvas]", Screen);
			Assert.Equal (gameEnd / 2, Count ("Ads: interstitial ca-app-pub-3940256099942544/1033173712 shown"));
		}
	}

	[Fact]
	public void LinksAndLeaving () {
		Start ();
		game.URL ("https://example.org/more");
		Assert.Equal (1, Count ("URL: https://example.org/more"));
		// Escape on the main menu quits.
		Engine.PressKey (KeyCode.Escape);
		Run (0.1f);
		Assert.Equal (1, Count ("Quit"));
		Assert.True (Engine.HasQuit);
	}
}
