/*
 * Runs a true-or-false quiz in a Unity scene, in single-player mode with lives, a per-question
 * timer and a high score, or in a two-player head-to-head race to a target score. Play moves from
 * the menu through category selection, where questions load from a local file or a download into
 * the shared Questions list, then into the game or head-to-head canvas and finally the game-over
 * canvas. Delayed steps such as the next question, the lives check and the end screens run through
 * Invoke and coroutines, so Time.timeScale drives both pausing and resuming. A countdown of game
 * ends sets how often an interstitial ad is shown. Sound and vibration settings persist in
 * PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The AudioSource this attribute requires is the one Start stores in SoundFX, and every sound
/// effect, including the ticking clock, plays through it.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class GameController : MonoBehaviour {
	[Tooltip ("Enable Admob Test Mode.")]
	public TestMethod TestMode;
	/// <summary>
	/// Counts down the game ends left before the next interstitial; Start sets it to
	/// ShowAfterHowManyGameovers, and checkLives, Completed and CheckWinner each lower it or show
	/// the ad and reset it.
	/// </summary>
	int AdCount = 0; //Do not Touch!

	#region Admob IDs
	[SerializeField] string appId = "INSERT_APP_ID_HERE";
	[SerializeField] string InterstitialAdUnitId = "INSERT_INTERSTITIAL_AD_UNIT_ID_HERE";
	/// <summary>
	/// With 2, AdCount runs 2 then 1, so the ad shows on every second game end; with 1 it shows on
	/// every one.
	/// </summary>
	[Tooltip ("How often should the ad appear?"), Range(1,10)] public int ShowAfterHowManyGameovers = 2;
	/// <summary>
	/// Each download attempt polls once a second, so this is the number of one-second waits before
	/// an attempt gives up.
	/// </summary>
	[Tooltip ("The time in seconds before a download is declared to have failed. Make sure to factor devices with slow internet."), Range (5, 60)] public int DownloadTimeout = 10;
	#endregion

	#region Header Information
	[Tooltip ("The Menu Canvas")] public GameObject MenuCanvas;
	[Tooltip ("The Category Canvas")] public GameObject CategoryCanvas;
	[Tooltip ("The Game Canvas")] public GameObject GameCanvas;
	[Tooltip ("The Head to Head Canvas")] public GameObject H2HCanvas;
	[Tooltip ("The Pause Canvas")] public GameObject PauseCanvas;
	[Tooltip ("The GameOver Canvas")] public GameObject GameOverCanvas;
    [Tooltip ("The Sidebar")] public Transform Sidebar;
	[Tooltip ("The black fade panel")] public Image BlackFadePanel;
	[Tooltip ("The sound button image")] public Image SoundImage;
	[Tooltip ("The sound button text")] public Text SoundText;
	[Tooltip ("The vibration image")] public Image VibrationImage;
	[Tooltip ("The vibration button text")] public Text VibrationText;
	[Tooltip ("The category button parent")] public GameObject Categories;
	[Tooltip ("The Error Panel")] public GameObject ErrorPanel;
	[Tooltip ("The Error Text")] public Text ErrorText;
	[Tooltip ("The Loading Animation")] public Animation LoadingAnimation;
	#endregion

	#region Game Control
	/// <summary>
	/// NextQuestion copies this into TimeLeft, and UpdateTimer lowers it by one each second.
	/// </summary>
	[Tooltip ("The amount of time available to answer a question"), Range (0, 1000)] public float TimerAmount = 15.0f;
	[Tooltip ("Parent GameObject that holds the true and false buttons")] public CanvasGroup Buttons;
	[Tooltip ("Text component used to display the question")] public Text QuestionDisplay;
	[Tooltip ("Text component used to display result of the question answered. i.e. Correct or Incorrect")] public Text ResultDisplay;
	[Tooltip ("Text component used to display the time left to answer a question")] public Text Timer;
	[Tooltip ("Text component used to display the current score")] public Text ScoreText;
	[Tooltip ("Text component used to display the number of questions answered")] public Text QuizCounter;
	[Tooltip ("An parent transform for lives images")] public Transform Hearts;
	[Tooltip ("The quit game panel")] public GameObject QuitPanel;
	[Tooltip ("Text component used to display the score on GameOver")] public Text FinalScore;
	[Tooltip ("Text component used to display the highscore on GameOver")] public Text CurHighscore;
	#endregion

	#region Head to Head Game Control
	/// <summary>
	/// CheckWinner tests for exact equality, which works because each answer adds exactly one point
	/// to one player.
	/// </summary>
	[Tooltip ("The first to get this score wins")] public int H2HWinningScore = 5;
	[Tooltip ("Enable pausing in-game")] public bool EnablePausing = true;
	[Tooltip ("Text component used to display the question")] public Text[] QuestionDisplays;
	[Tooltip ("Parent GameObject that holds the true and false buttons")] public CanvasGroup ButtonsPlayer1;
	[Tooltip ("Parent GameObject that holds the true and false buttons")] public CanvasGroup ButtonsPlayer2;
	[Tooltip ("Text component used to display the current score")] public Text ScoreTextP1;
	[Tooltip ("Text component used to display the current score")] public Text ScoreTextP2;
	[Tooltip ("The quit game panel")] public GameObject QuitPanelH2H;
	#endregion

	#region Graphics & Fonts
	[Tooltip ("The amount of points to award for an easy question")] public int PointsEasy;
	[Tooltip ("The amount of points to award for an medium difficulty question")] public int PointsMedium;
	[Tooltip ("The amount of points to award for a hard question")] public int PointsHard;
	[Tooltip ("The amount of points to award for a bonus question")] public int PointsBonus;
	[Tooltip ("The image to display when the game sound is muted")] public Sprite MuteGraphic;
	[Tooltip ("The image to display when the game sound is ON")] public Sprite SoundOnGraphic;
	[Tooltip ("The image to display when vibration is ON")] public Sprite VibrationOn;
	[Tooltip ("The image to display when vibration is OFF")] public Sprite VibrationOff;
	#endregion

	#region SFX
	[Tooltip ("The correct answer sound effects")] public AudioClip CorrectSound;
	[Tooltip ("The fail sound effects")] public AudioClip FailSound;
	[Tooltip ("The ticking clock sound effects")] public AudioClip TickingSound;
	#endregion

	#region Private Variable Declarations (Do not touch)
	[Tooltip ("The color for a lost life")] public Color EmptyHeartColor;
	/// <summary>
	/// Filled by PrepareNewGame from the Image on each child of Hearts, in child order.
	/// </summary>
	Image[] Lives = new Image[0];
	[HideInInspector] public List<ToF> Questions;
	int AvailableLives;
	int currentQuiz;
	int currentH2HQuiz;
	int CorrectAnswer;
	float TimeLeft;
	/// <summary>
	/// scoreCount is the earned total and score is the displayed value, which Update eases toward
	/// it; the end screens and the high score use score.
	/// </summary>
	float score;
	float scoreCount;
	string Prefix = "Score: ";
	int ScoreP1;
	int ScoreP2;
	float highscore;
	/// <summary>
	/// True when the timer coroutine chain has ended, which tells NextQuestion to start a new one.
	/// </summary>
	bool TimeOver = false;
	bool Started = false;
	bool Paused = false;
	bool Answered;
	bool EnteredAns;
	bool GameOver = true;
	bool CategoryShow = false;
	bool H2HMode = false;
	/// <summary>
	/// Set by CategorySelection for each category and read by ShuffleQuestions.
	/// </summary>
	bool ShuffleCategoryQuestions = true;
	/// <summary>
	/// Used as the loop counter in ShuffleQuestions.
	/// </summary>
	int index;
	AudioSource SoundFX;
	int Sound, VibrateState;
	bool CanVibrate;
	/// <summary>
	/// True once the ticking clip has started for the current question, so the clip starts only
	/// once and pause, resume and forfeit know whether to stop or replay it.
	/// </summary>
	bool ticking;
	CanvasGroup CGMenu;
	/// <summary>
	/// The sidebar's closed world position, taken in Start and used as the target for HideSidebar
	/// and HideCategory.
	/// </summary>
	Vector3 sidebarLoc;
	#endregion

	/// <summary>
	/// Initializes the ad library and tweening, restores the sound and vibration settings, and
	/// shows only the menu canvas.
	/// </summary>
	void Start () {
		DOTween.Init ();
		AdCount = ShowAfterHowManyGameovers;

		// In test mode the library's sample app id is used, and the chosen mode is passed on to
		// AdmobManager for later ad requests.
		if (TestMode == TestMethod.DisableTestMode) {
			GoogleMobileAds.Api.MobileAds.Initialize (appId);
			AdmobManager.instance.TestMode = TestMethod.DisableTestMode;
		}else {
			GoogleMobileAds.Api.MobileAds.Initialize (AdmobManager.instance.GoogleSampleAppId);
			AdmobManager.instance.TestMode = TestMethod.EnableTestMode;
		}

        DOTween.Init ();
        SoundFX = GetComponent<AudioSource>();
		// A stored value other than 0 or 1 is written back as 1, so the toggles later only ever
		// see 0 or 1.
		Sound = PlayerPrefs.GetInt ("Sound", 1);
		CGMenu = MenuCanvas.GetComponent<CanvasGroup> ();
		if(Sound==0) {
			AudioListener.pause = true;
            SoundImage.sprite = MuteGraphic;
            SoundText.text = "Sound OFF";
		}else if(Sound==1) {
			AudioListener.pause = false;
            SoundImage.sprite = SoundOnGraphic;
            SoundText.text = "Sound ON";
        }else {
            PlayerPrefs.SetInt("Sound", 1);
            AudioListener.pause = false;
            SoundImage.sprite = SoundOnGraphic;
            SoundText.text = "Sound ON";
        }
		VibrateState = PlayerPrefs.GetInt ("Vibration",1);
		if(VibrateState==0) {
			CanVibrate = false;
			VibrationText.text = "Vibration OFF";
			VibrationImage.sprite = VibrationOff;
		}else if(VibrateState==1) {
			CanVibrate = true;
			VibrationText.text ="Vibration ON";
			VibrationImage.sprite = VibrationOn;
		}else {
			CanVibrate = true;
			PlayerPrefs.SetInt("Vibration",1);
			VibrationText.text="Vibration ON";
			VibrationImage.sprite = VibrationOn;
		}
		if (GameCanvas) {GameCanvas.SetActive (false);}
		if (H2HCanvas) {H2HCanvas.SetActive (false);}
		if (CategoryCanvas) {CategoryCanvas.SetActive (false);}
		if (GameOverCanvas) {GameOverCanvas.SetActive (false);}
		if (PauseCanvas) {PauseCanvas.SetActive (false);}
		if (MenuCanvas) {MenuCanvas.SetActive (true);}
		Started = false;
		GameOver = true;
		Paused = false;
		CategoryShow = false;
		// Read after the canvases are set up, so it records the sidebar's starting, closed
		// position.
		sidebarLoc = Sidebar.position;
	}

	/// <summary>
	/// Runs each frame to ease the displayed score and to route the Escape key.
	/// </summary>
	void Update () {
		// Each frame closes 15% of the gap: from 0 toward 10, score goes 1.5, then 2.775, and
		// UpdateScore rounds up, showing 2, then 3.
		if(!H2HMode && scoreCount > score) {
			score = Mathf.Lerp (score, scoreCount, 0.15f);
			UpdateScore ();
		}

		// During a running single-player game Escape toggles pause; in head-to-head PauseGame only
		// opens the quit panel and leaves Paused false.
		if(Input.GetKeyDown(KeyCode.Escape) && Started && !GameOver && !Paused) {
			PauseGame ();
		}else if(Input.GetKeyDown(KeyCode.Escape) && Started && !GameOver && Paused) {
			ResumeGame ();
		}
		// On the category screen Escape returns to the menu; on the menu with nothing else open it
		// quits the application.
		if(Input.GetKeyDown(KeyCode.Escape) && CategoryShow) {
			HideCategory ();
		}else if(Input.GetKeyDown(KeyCode.Escape) && !Started && GameOver && !Paused && !CategoryShow) {
			Application.Quit();
		}
	}

    /// <summary>
    /// Fades in the black panel and slides the sidebar to the mirror of its closed x position over
    /// 0.4 seconds, blocking menu clicks until the slide ends.
    /// </summary>
    public void ShowSidebar() {
        BlackFadePanel.gameObject.SetActive(true);
        Sidebar.gameObject.SetActive(true);
		CGMenu.blocksRaycasts = false;
		BlackFadePanel.DOFade(1f, .4f);
        Sidebar.DOMoveX(-1f * sidebarLoc.x, .4f).OnComplete(() => {
			CGMenu.blocksRaycasts = true;
		});
    }

    /// <summary>
    /// Reverses ShowSidebar and deactivates the sidebar and fade panel only after the slide back
    /// finishes.
    /// </summary>
    public void HideSidebar() {
        BlackFadePanel.DOFade(0f, .4f);
        CGMenu.blocksRaycasts = false;
        Sidebar.DOMoveX(sidebarLoc.x, .4f).OnComplete(() => {
            Sidebar.gameObject.SetActive(false);
            BlackFadePanel.gameObject.SetActive(false);
            CGMenu.blocksRaycasts = true;
        });
    }

	/// <summary>
	/// Flips the stored sound setting and pauses or resumes all audio through AudioListener.pause.
	/// </summary>
	public void ToggleSound() {
		Sound = PlayerPrefs.GetInt ("Sound", 1);
		if(Sound==0) {
			AudioListener.pause = false;
			PlayerPrefs.SetInt ("Sound", 1);
            SoundImage.sprite = SoundOnGraphic;
            SoundText.text = "Sound ON";
		}else if(Sound==1) {
			AudioListener.pause = true;
			PlayerPrefs.SetInt ("Sound", 0);
            SoundImage.sprite = MuteGraphic;
            SoundText.text = "Sound OFF";
		}
        // Stops any effect still playing, such as the ticking clip, whichever way the setting
        // went.
        SoundFX.Stop();
	}

	/// <summary>
	/// Flips the stored vibration setting; CanVibrate gates each Handheld.Vibrate call.
	/// </summary>
	public void ToggleVibration() {
		VibrateState = PlayerPrefs.GetInt ("Vibration",1);
		if(VibrateState==0) {
			CanVibrate = true;
			PlayerPrefs.SetInt ("Vibration", 1);
			VibrationText.text ="Vibration ON";
			VibrationImage.sprite = VibrationOn;
		}else if(VibrateState==1) {
			CanVibrate = false;
			PlayerPrefs.SetInt ("Vibration", 0);
			VibrationText.text = "Vibration OFF";
			VibrationImage.sprite = VibrationOff;
		}
	}

	/// <summary>
	/// Returns from category selection to the menu and does nothing when the category screen is not
	/// showing.
	/// </summary>
	public void HideCategory() {
		if (!CategoryShow) {return;}
        // Snaps the sidebar back to its closed position without a tween.
        Sidebar.position = sidebarLoc;
		CategoryCanvas.SetActive (false);
		MenuCanvas.SetActive (true);
		CategoryShow = false;
	}

	public void PlayGame() {
		H2HMode = false;
		StartGame ();
	}

	public void PlayH2HGame() {
		H2HMode = true;
		StartGame ();
	}

	/// <summary>
	/// Opens the category screen for the mode PlayGame or PlayH2HGame has just set, and requests an
	/// interstitial so one is loaded by the time a game ends.
	/// </summary>
	void StartGame() {
		Resources.UnloadUnusedAssets ();
		if (LoadingAnimation) {LoadingAnimation.gameObject.SetActive (false);}
		if (ErrorPanel) {ErrorPanel.SetActive (false);}
		MenuCanvas.SetActive (false);
		CategoryCanvas.SetActive (true);
		if (Categories) {Categories.SetActive (true);}
		Started = false;
		GameOver = true;
		Paused = false;
		CategoryShow = true;
		// A test-mode request uses the library's sample ad unit id instead of the configured one.
		if (TestMode == TestMethod.DisableTestMode) {
			AdmobManager.instance.RequestInterstitial (InterstitialAdUnitId);
		} else {
			AdmobManager.instance.RequestInterstitial (AdmobManager.instance.GoogleSampleTestID);
		}
	}

	/// <summary>
	/// Source picks where the questions come from: 1 loads the local file, 2 downloads, and any
	/// other value tries the download and then falls back to the local file.
	/// </summary>
	public void CategorySelection(string OfflinePath, string OnlinePath, int Source = 1, bool AllowShuffle = true) {
		// Source chooses the loader; all three paths fill Questions and start the game for the
		// current mode once loading succeeds.
		ShuffleCategoryQuestions = AllowShuffle;
		if(Source==1) {
			LoadQuestions (OfflinePath);
		}else if(Source==2) {
			StartCoroutine (DownloadXML (OnlinePath));
		}else {
			StartCoroutine (OnlineOffline (OfflinePath, OnlinePath));
		}
		
		// Started is set before a download finishes, so Escape during loading is handled as
		// in-game.
		CategoryShow = false;
		Started = true;
		Categories.SetActive (false);
	}

	/// <summary>
	/// Downloads the question XML with at most one retry, then starts the game for the current mode
	/// or shows the error panel.
	/// </summary>
	IEnumerator DownloadXML(string OnlineXML) {
		LoadingAnimation.gameObject.SetActive (true);
		LoadingAnimation.Play ();
		bool retried = false;
		while (true) {
			WWW www = new WWW(OnlineXML);
			int timeout = DownloadTimeout;
			// The loop ends on completion, an error or timeout; with DownloadTimeout 10 a stalled
			// attempt stops after ten one-second waits.
			while (!www.isDone && www.error == null && timeout > 0) {
				yield return new WaitForSeconds (1);
				timeout--;
			}
			if (www.error == null && www.isDone) {
				StringReader stringReader = new StringReader (www.text);
				www.Dispose ();
				ToFContainer container = ToFContainer.DownloadedXML (stringReader);
				// Questions is refilled in place, not replaced.
				if (Questions.Count > 0) {
					Questions.Clear ();
				}
				foreach (ToF quiz in container.Quizes) {
					Questions.Add (quiz);
				}
				// Single-player also starts the timer chain; head-to-head has no timer.
				if (!H2HMode) {
					PrepareNewGame ();
					NextQuestion ();
					GameOver = false;
					StartCoroutine (UpdateTimer ());
				} else {
					PrepareNewH2HGame ();
					NextH2HQuestion ();
					GameOver = false;
				}
				yield break;
			}
			// A timed-out request is still running, so it is ended before the retry or the error.
			www.Dispose ();
			// The first failure waits two seconds and tries again, so with DownloadTimeout 10 a
			// stalled server gives about 22 seconds before the error shows.
			if (!retried) {
				yield return new WaitForSeconds (2f);
				retried = true;
				continue;
			}
			LoadingAnimation.Stop();
			LoadingAnimation.gameObject.SetActive (false);
			ErrorText.text = "There was an error loading the questions.\nTry again later.";
			ErrorPanel.SetActive (true);
			yield break;
		}
	}

	/// <summary>
	/// Closing the error goes back to category selection through StartGame, which also requests
	/// another interstitial.
	/// </summary>
	public void CloseError() {
		ErrorPanel.SetActive (false);
		StartGame ();
	}

    /// <summary>
    /// Tries the download once and falls back to the local file on an error or timeout.
    /// </summary>
    IEnumerator OnlineOffline(string OfflinePath, string OnlinePath) {
        LoadingAnimation.gameObject.SetActive(true);
        LoadingAnimation.Play();
        WWW www = new WWW(OnlinePath);
        int timeout = DownloadTimeout;
        while (!www.isDone && www.error == null && timeout > 0) {
            yield return new WaitForSeconds(1);
            timeout--;
        }
        if (www.error == null && www.isDone) {
            StringReader stringReader = new StringReader(www.text);
            www.Dispose();
            ToFContainer container = ToFContainer.DownloadedXML(stringReader);
            if (Questions.Count > 0) {
                Questions.Clear();
            }
            foreach (ToF quiz in container.Quizes) {
                Questions.Add(quiz);
            }
            if(!H2HMode) {
                PrepareNewGame();
                NextQuestion();
                GameOver = false;
                StartCoroutine(UpdateTimer());
            }else {
                PrepareNewH2HGame();
                NextH2HQuestion();
                GameOver = false;
            }
        }else {
            // A timed-out request is still running, so it is ended before the local file loads.
            www.Dispose();
            // Repeats the flags CategorySelection set before the local load starts the game.
            CategoryShow = false;
            Started = true;
            LoadQuestions(OfflinePath);
        }
    }

	/// <summary>
	/// Loads the local question file into Questions and starts the game for the current mode.
	/// </summary>
	void LoadQuestions(string category) {
		ToFContainer container = ToFContainer.Load (category);
		// When ToFContainer.Load returns null, the loading animation stops and the error panel
		// shows instead.
		if(container==null) {
			LoadingAnimation.Stop();
			LoadingAnimation.gameObject.SetActive (false);
			ErrorText.text = "There was an error loading the questions.\nTry again later.";
			ErrorPanel.SetActive (true);
			return;
		}
		if (Questions.Count > 0) {
			Questions.Clear ();
		}
		foreach(ToF quiz in container.Quizes) {
			Questions.Add(quiz);
		}
		if (!H2HMode) {
			PrepareNewGame ();
			NextQuestion ();
			GameOver = false;
			StartCoroutine (UpdateTimer ());
		} else {
			PrepareNewH2HGame ();
			NextH2HQuestion ();
			GameOver = false;
		}
    }

    /// <summary>
    /// Shuffles Questions in place by swapping each slot with a random slot at or after it, and
    /// does nothing when the category turned shuffling off.
    /// </summary>
    void ShuffleQuestions() {
        if (!ShuffleCategoryQuestions) {return;}
        for(index=0; index < Questions.Count; index++) {
            ToF temp = Questions[index];
            // The integer Random.Range excludes its upper bound, so the pick runs from index
            // through the last element, including index itself.
            int randomIndex = Random.Range(index, Questions.Count);
            Questions[index] = Questions[randomIndex];
            Questions[randomIndex] = temp;
        }
    }

	/// <summary>
	/// Handles a single-player answer: a correct one scores and moves on after 1.5 seconds; a wrong
	/// one costs a heart, shows the question's Fact and moves on after 3 seconds.
	/// </summary>
	public void Answer(bool Value) {
		Answered = true;
		Buttons.interactable = false;
		ResultDisplay.gameObject.SetActive (true);
		if(Value==Questions[currentQuiz].IsTrue) {
			if(SoundFX.isPlaying) {
				SoundFX.Stop ();
				SoundFX.PlayOneShot (CorrectSound);
			}else {
				SoundFX.PlayOneShot (CorrectSound);
			}
			SetScore ();
			CorrectAnswer += 1;
			ResultDisplay.color = Color.green;
			ResultDisplay.text = "CORRECT";
			// Runs before currentQuiz advances, so the counter includes the question just
			// answered.
			UpdateCounter ();
			// On the last question the next step is the end screen instead of another question.
			if (currentQuiz < Questions.Count-1) {
				currentQuiz += 1;
			}else {
				Invoke ("Completed", 1.5F);
				return;
			}
			Invoke ("NextQuestion", 1.5F);
		}else {
			if(SoundFX.isPlaying) {
				SoundFX.Stop ();
				SoundFX.PlayOneShot (FailSound);
			}else {
				SoundFX.PlayOneShot (FailSound);
			}
			if(CanVibrate) {
				Handheld.Vibrate();
			}
			// Greys the heart at the AvailableLives index before that index is lowered.
			if(AvailableLives>=0) {
				Lives [AvailableLives].color = EmptyHeartColor;
			}
			ResultDisplay.color = Color.red;
			ResultDisplay.text = "INCORRECT";
			if (AvailableLives >= 0) {
				AvailableLives -= 1;
			}
			StartCoroutine (HideResultText ());
			// Replaces the question text with its Fact while the next question is pending.
			QuestionDisplay.text = Questions[currentQuiz].Fact;
			// checkLives runs at 2.75 seconds, ahead of the next question at 3 seconds, so a miss
			// that used the last life shows the game-over screen.
			Invoke ("checkLives", 2.75f);
			UpdateCounter ();
			if (currentQuiz < Questions.Count-1) {
				currentQuiz += 1;
			}else {
				// A miss that took the last life ends the game in checkLives, not with "Genius!".
				if (AvailableLives >= 0) {Invoke ("Completed", 3);}
				return;
			}
			Invoke ("NextQuestion", 3);
		}
	}

	#region Head to Head Modes
	/// <summary>
	/// Ans 1 and 2 are player 1 answering true and false; 3 and 4 are player 2 answering true and
	/// false. Both players' buttons lock until the next question.
	/// </summary>
	public void AnswerH2H(int Ans) {
		ButtonsPlayer1.interactable = false;
		ButtonsPlayer2.interactable = false;
		// EnteredAns keeps its previous value for any other Ans.
		if(Ans==1 || Ans==3) {
			EnteredAns = true;
		}
		if(Ans==2 || Ans==4) {
			EnteredAns = false;
		}
		if(EnteredAns==Questions[currentH2HQuiz].IsTrue) {
			if(SoundFX.isPlaying) {
				SoundFX.Stop();
				SoundFX.PlayOneShot (CorrectSound);
			}else {
				SoundFX.PlayOneShot (CorrectSound);
			}
			// A correct answer scores for the player who answered (codes 1 and 2); a wrong one
			// scores for the opponent (codes 3 and 4).
			if(Ans==1 || Ans==2) {
				UpdateH2HCounter (1);
			}else {
				UpdateH2HCounter (2);
			}
			// On the last question the index stays put, so that question is asked again.
			if (currentH2HQuiz < Questions.Count-1) {
				currentH2HQuiz += 1;
			}
			// CheckWinner runs before the next question is shown, 1 second after a correct answer
			// or 2.75 seconds after a wrong one.
			Invoke ("CheckWinner", 1F);
			Invoke ("NextH2HQuestion", 1.5F);
		}else {
			if(SoundFX.isPlaying) {
				SoundFX.Stop();
				SoundFX.PlayOneShot (FailSound);
			}else {
				SoundFX.PlayOneShot (FailSound);
			}
			if(CanVibrate) {
				Handheld.Vibrate();
			}
			for(int i=0; i<QuestionDisplays.Length; i++) {
				QuestionDisplays [i].text = Questions[currentH2HQuiz].Fact;
			}
			if(Ans==1 || Ans==2) {
				UpdateH2HCounter (3);
			}else {
				UpdateH2HCounter (4);
			}

			if (currentH2HQuiz < Questions.Count-1) {
				currentH2HQuiz += 1;
			}
			Invoke ("CheckWinner", 2.75F);
			Invoke ("NextH2HQuestion", 3);
		}
	}
	#endregion

	/// <summary>
	/// Hides the result label half a second after a wrong answer so the Fact can be read.
	/// </summary>
	IEnumerator HideResultText() {
		yield return new WaitForSeconds (0.5f);
		ResultDisplay.gameObject.SetActive (false);
	}

	/// <summary>
	/// Adds the points for the current question's difficulty to scoreCount; Update then eases the
	/// display toward it.
	/// </summary>
	void SetScore() {
		if(Questions[currentQuiz].Difficulty == Difficulty.Easy) {
			scoreCount += PointsEasy;
		}
		if(Questions[currentQuiz].Difficulty == Difficulty.Medium) {
			scoreCount += PointsMedium;
		}
		if(Questions[currentQuiz].Difficulty == Difficulty.Hard) {
			scoreCount += PointsHard;
		}
		if(Questions[currentQuiz].Difficulty == Difficulty.Bonus) {
			scoreCount += PointsBonus;
		}
	}

	/// <summary>
	/// Rounding up lets the eased score reach the full total on screen while score is still
	/// slightly below it.
	/// </summary>
	void UpdateScore() {
		ScoreText.text = Prefix + Mathf.CeilToInt(score).ToString();
	}

	/// <summary>
	/// Shows correct answers over questions answered: two right out of three gives "2 / 3".
	/// </summary>
	void UpdateCounter() {
		QuizCounter.text = CorrectAnswer.ToString() + " / " + (currentQuiz + 1).ToString();
	}

	/// <summary>
	/// Codes 1 and 4 add a point for player 1, codes 2 and 3 for player 2; each player's label
	/// shows their own score first.
	/// </summary>
	void UpdateH2HCounter(int Code) {
		if(Code==1 || Code==4) {
			ScoreP1 += 1;
			ScoreTextP1.text = ScoreP1.ToString()+ " : "+ScoreP2.ToString();
			ScoreTextP2.text = ScoreP2.ToString()+ " : "+ScoreP1.ToString();
		}else if(Code==2 || Code==3) {
			ScoreP2 += 1;
			ScoreTextP1.text = ScoreP1.ToString()+ " : "+ScoreP2.ToString();
			ScoreTextP2.text = ScoreP2.ToString()+ " : "+ScoreP1.ToString();
		}
	}

	/// <summary>
	/// Ends the single-player game once AvailableLives has gone below zero, and does nothing
	/// otherwise.
	/// </summary>
	void checkLives() {
		if(AvailableLives < 0) {
			// At 1 or less the ad shows and the countdown restarts; otherwise it counts down one
			// game end.
			if (AdCount <= 1) {
				AdmobManager.instance.ShowInterstitial ();
				AdCount = ShowAfterHowManyGameovers;
			} else {
				AdCount--;
			}

			Buttons.interactable = false;
			GameOver = true;
			// highscore is read in PrepareNewGame, so the stored value changes only when this game
			// beat it.
			if(score > highscore) {
				PlayerPrefs.SetFloat("Highscore",score);
			}
			GameCanvas.SetActive (false);
			GameOverCanvas.SetActive (true);
			FinalScore.text = score.ToString("0");
			CurHighscore.text = "Highscore: " + PlayerPrefs.GetFloat ("Highscore", 0).ToString ("0");
		}
	}

	/// <summary>
	/// End screen for getting past the last question with lives to spare; it uses the same ad
	/// countdown and high score save as checkLives.
	/// </summary>
	void Completed() {
		if (AdCount <= 1) {
			AdmobManager.instance.ShowInterstitial ();
			AdCount = ShowAfterHowManyGameovers;
		} else {
			AdCount--;
		}
		GameOver = true;
		if(score > highscore) {
			PlayerPrefs.SetFloat("Highscore",score);
		}
		GameCanvas.SetActive (false);
		GameOverCanvas.SetActive (true);
		FinalScore.text = "Genius!";
		CurHighscore.text = "\nScore: " + score.ToString ("0") + "\nHighscore: " + PlayerPrefs.GetFloat ("Highscore", 0).ToString ("0");
	}

	/// <summary>
	/// Ends head-to-head when either player reaches H2HWinningScore and names the leader.
	/// </summary>
	void CheckWinner() {
		// Only one player gains a point per answer, so the scores cannot tie here.
		if(ScoreP1==H2HWinningScore || ScoreP2==H2HWinningScore) {
			if (AdCount <= 1) {
				AdmobManager.instance.ShowInterstitial ();
				AdCount = ShowAfterHowManyGameovers;
			} else {
				AdCount--;
			}
			ButtonsPlayer1.interactable = false;
			ButtonsPlayer2.interactable = false;
			GameOver = true;
			H2HCanvas.SetActive (false);
			GameOverCanvas.SetActive (true);
			if(ScoreP1>ScoreP2) {
				FinalScore.text = "Player 1";
				CurHighscore.text = "WINS";
			}else if(ScoreP2>ScoreP1) {
				FinalScore.text = "Player 2";
				CurHighscore.text = "WINS";
			}
		}
    }

	/// <summary>
	/// Shows the question at currentQuiz with a full timer and re-enables the answer buttons.
	/// </summary>
	void NextQuestion() {
		TimeLeft = TimerAmount;
		Timer.text = TimeLeft.ToString("0") + "''";
		ResultDisplay.gameObject.SetActive (false);
		Answered = false;
		QuestionDisplay.text = Questions [currentQuiz].Question;
		Buttons.interactable = true;
		// Starts a new timer chain only when the previous one has ended, so two chains never run
		// at once.
		if(TimeOver) {StartCoroutine(UpdateTimer());TimeOver=false;}
		if(SoundFX.isPlaying) {SoundFX.Stop();}
	}

	/// <summary>
	/// Shows the head-to-head question on every question label and unlocks both players' buttons.
	/// </summary>
	void NextH2HQuestion() {
		for(int i=0; i<QuestionDisplays.Length; i++) {
			QuestionDisplays [i].text = Questions[currentH2HQuiz].Question;
		}
		ButtonsPlayer1.interactable = true;
		ButtonsPlayer2.interactable = true;
		if(SoundFX.isPlaying) {SoundFX.Stop();}
	}

	/// <summary>
	/// Counts down one second per run by starting a fresh copy of itself after each wait. The chain
	/// ends, setting TimeOver, once an answer or game over is seen, or after it handles running out
	/// of time.
	/// </summary>
	IEnumerator UpdateTimer() {
		if(TimeLeft>0 && !Answered && !GameOver) {
			yield return new WaitForSeconds (1);
			// An answer or game over during the wait ends the chain and stops the ticking clip.
			if(Answered || GameOver) {
				if (ticking) {
					SoundFX.Stop ();
				}
				TimeOver = true;
				ticking = false;
			} else {
				TimeLeft -= 1;
				Timer.text = TimeLeft.ToString ("0") + "''";
				// With TimerAmount 15 the display counts 14, 13 and so on, and the ticking clip
				// starts when it reaches 5.
				if (TimeLeft <= 5) {
					if (!ticking) {
						SoundFX.PlayOneShot (TickingSound);
					}
					ticking = true;
				}
				StartCoroutine (UpdateTimer ());
			}
		}else if(!Answered && !GameOver) {
			Buttons.interactable = false;
			ResultDisplay.gameObject.SetActive (true);
			ResultDisplay.color = Color.red;
			ResultDisplay.text = "TIME'S UP!";
			SoundFX.Stop();
			SoundFX.PlayOneShot (FailSound);
			if(CanVibrate) {
				Handheld.Vibrate();
			}
			if(AvailableLives>=0) {
				Lives [AvailableLives].color = EmptyHeartColor;
			}
			if (AvailableLives >= 0) {
				AvailableLives -= 1;
			}
			Invoke ("checkLives", 0.75f);
			UpdateCounter ();
			if (currentQuiz < Questions.Count-1) {
				currentQuiz += 1;
			}else {
				if (AvailableLives >= 0) {Invoke ("Completed", 3);}
				yield break;
			}
			Invoke ("NextQuestion", 1.5f);
			TimeOver = true;
			ticking = false;
		}else if(Answered) {
			TimeOver = true;
			ticking = false;
		}
	}
		
	/// <summary>
	/// Head-to-head, or a game with pausing disabled, opens a quit panel instead of pausing.
	/// </summary>
	public void PauseGame() {
		if (H2HMode) {
			QuitPanelH2H.SetActive (true);
			return;
		}
		if (!EnablePausing) {
			QuitPanel.SetActive (true);
			return;
		}
		// Timescale 0 also holds WaitForSeconds and Invoke, so the timer chain and any pending
		// next question wait while paused.
		Time.timeScale = 0;
		if(ticking) {SoundFX.Stop ();}
		Paused = true;
		PauseCanvas.SetActive (true);
	}

	/// <summary>
	/// Restores timescale and restarts the ticking clip from its beginning if it was playing.
	/// </summary>
	public void ResumeGame() {
		Time.timeScale = 1;
		if(ticking) {SoundFX.PlayOneShot (TickingSound);}
		Paused = false;
		PauseCanvas.SetActive (false);
	}

	/// <summary>
	/// Closes whichever quit panel the current mode opened.
	/// </summary>
	public void CloseQuitPanel() {
		if(H2HMode) {
			QuitPanelH2H.SetActive (false);
		}else {
			QuitPanel.SetActive (false);
		}
	}

	/// <summary>
	/// Leaves the current game for the menu from either mode.
	/// </summary>
	public void ForfeitGame() {
        // The interstitial is shown on every forfeit, outside the AdCount countdown.
        AdmobManager.instance.ShowInterstitial();
		// A pending game over, "Genius!" or next question belongs to the game left behind.
		CancelInvoke ();
        if (ticking) {SoundFX.Stop ();}
		Paused = false;
		Started = false;
		if (GameCanvas) {GameCanvas.SetActive (false);}
		if (H2HCanvas) {H2HCanvas.SetActive (false);}
		if (CategoryCanvas) {CategoryCanvas.SetActive (false);}
		if (GameOverCanvas) {GameOverCanvas.SetActive (false);}
		if (PauseCanvas) {PauseCanvas.SetActive (false);}
		if (MenuCanvas) {MenuCanvas.SetActive (true);}
		GameOver = true;
		Time.timeScale = 1;
	}

	/// <summary>
	/// Replays the loaded Questions, reshuffled, without loading them again.
	/// </summary>
	public void Retry() {
		if (!H2HMode) {
			PrepareNewGame ();
			Started = true;
			GameOver = false;
			NextQuestion ();
			StartCoroutine (UpdateTimer ());
		} else {
			PrepareNewH2HGame ();
			Started = true;
			GameOver = false;
			NextH2HQuestion ();
		}
	}

	/// <summary>
	/// Resets lives, hearts, counters and score for a single-player game and shows only the game
	/// canvas; callers then call NextQuestion and start UpdateTimer.
	/// </summary>
	void PrepareNewGame() {
		Resources.UnloadUnusedAssets();
		LoadingAnimation.Stop ();
		LoadingAnimation.gameObject.SetActive (false);
		Time.timeScale = 1;
		int availableHearts = Hearts.childCount;
		Lives = new Image[availableHearts];
		// AvailableLives is the index of the last lit heart, not a count. With 3 hearts it goes 2,
		// 1, 0, -1, so the third miss ends the game. Hearts are greyed from the last child
		// backwards.
		AvailableLives = availableHearts - 1 ;
		for(int i=0; i<availableHearts; i++) {
			Lives [i] = Hearts.GetChild (i).GetComponent<Image> ();
		}
		for(int i=0; i<Lives.Length; i++) {
			Lives [i].color = Color.red;
		}
		ShuffleQuestions ();
		// The caller starts the one timer chain, so a chain left by the last game is not restarted.
		TimeOver = false;
		currentQuiz = 0;
		CorrectAnswer = 0;
		QuizCounter.text = "0 / 0";
		score = 0;
		scoreCount = 0;
		ScoreText.text = Prefix + "0";
		// Taken once per game so the end screens can tell whether this game beat it.
		highscore = PlayerPrefs.GetFloat ("Highscore", 0);
		if (MenuCanvas) {MenuCanvas.SetActive (false);}
		if (CategoryCanvas) {CategoryCanvas.SetActive (false);}
		if (GameOverCanvas) {GameOverCanvas.SetActive (false);}
		if (PauseCanvas) {PauseCanvas.SetActive (false);}
		if (H2HCanvas) {H2HCanvas.SetActive (false);}
		QuitPanel.SetActive (false);
		GameCanvas.SetActive (true);
	}

	/// <summary>
	/// Resets both scores and the question index, reshuffles, and shows only the head-to-head
	/// canvas.
	/// </summary>
	void PrepareNewH2HGame() {
		Resources.UnloadUnusedAssets();
		LoadingAnimation.Stop ();
		LoadingAnimation.gameObject.SetActive (false);
		Time.timeScale = 1;
		ShuffleQuestions ();
		currentH2HQuiz = 0;
		ScoreP1 = 0;
		ScoreP2 = 0;
		ScoreTextP1.text = "0 : 0";
		ScoreTextP2.text = "0 : 0";
		if (MenuCanvas) {MenuCanvas.SetActive (false);}
		if (CategoryCanvas) {CategoryCanvas.SetActive (false);}
		if (GameOverCanvas) {GameOverCanvas.SetActive (false);}
		if (PauseCanvas) {PauseCanvas.SetActive (false);}
		GameCanvas.SetActive (false);
		QuitPanelH2H.SetActive (false);
		if (H2HCanvas) {H2HCanvas.SetActive (true);}
	}
	/// <summary>
	/// Opens the given link through the platform's default handler.
	/// </summary>
	public void URL(string link) {
		Application.OpenURL(link);
	}
}
