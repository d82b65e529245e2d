/*
 * A persistent singleton that runs the game's loading overlays: a reference-counted input blocker,
 * a small spinner panel that fades in and out, and a full-screen "big load" with a progress bar,
 * text and a background chosen per game mode. Progress is kept in two layers: partialProgress is a
 * committed base, and each value set through the progress setter fills only the span left above
 * it, while Update can ease lastProgress toward a target set by ApproachProgress. ShowBigLoad and
 * HideBigLoad do their main work inside FadeAndDoAction while the fade image is opaque. LateUpdate
 * keeps the visible objects in step with HideLoading.LoadingHidden().
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LoadingManager : Singleton<LoadingManager> {
	
	/// <summary>
	/// BlitzPlayerPrefs key: 0 or absent picks the intro background and download text; HideBigLoad
	/// sets it to 1 once a first load ends without keepFirstLoad.
	/// </summary>
	private static readonly string FIRST_LOAD_KEY = "FirstLoadingScreen";
	
	/// <summary>
	/// Resources paths for the big-load background prefab; ShowBigLoad picks one by first-load
	/// state or game mode.
	/// </summary>
	public string introLoadingScreenPath;
	public string restartLoadingScreenPath;
	public string pveLoadingScreenPath;
	public string pvpLoadingScreenPath;
	public string ddLoadingScreenPath;
	public string villageLoadingScreenPath;
	
	public GameObject inputBlocker;
	public Image fade;
	
	public GameObject smallLoad;
	public Image smallLoadBackground;
	public GameObject smallLoadSpinner;
	public Text smallLoadingText;
	
	public GameObject bigLoad;
	public RectTransform bigLoadBG;
	public Text bigLoadingText;
	public Image bigLoadingBar;
	public Text loadingTip;
    public Text bytesText;
	
	public bool isFading {get; private set;}
	/// <summary>
	/// Stays true until a big load is hidden with keepFirstLoad false; while true the intro or
	/// restart background is used and no loading tip is picked.
	/// </summary>
	public bool isFirstLoad = true;
	
	private float fadeTime = 0.1f;
	private float smallLoadRotationSpeed = -50;

	
	private int lastProgressDisplayed;
	
	private float lastProgress;
	/// <summary>
	/// Committed share of the bar. With partialProgress 0.5, setting progress to 0.4 gives
	/// lastProgress 0.5 + 0.4 * 0.5 = 0.7.
	/// </summary>
	private float partialProgress;
	
	/// <summary>
	/// End and time values of -1 mean no easing is active, because Update runs only while
	/// lastProgress is below approachProgressEnd.
	/// </summary>
	private float approachProgressStart = -1;
	private float approachProgressEnd = -1;
	private float approachTimeStart = -1;
	private float approachTimeEnd = -1;
	
	private bool inputBlockerEnabled;
	private bool showingSmallLoad;
	private bool showingBigLoad;
	private bool showingFirstLoad;
    private bool isDownloading;
    private bool isIntro;
	
	private float smallLoadRotation;
	private float bigLoadStart;
	private float smallLoadAlpha;
	private bool approachingProgress;

    /// <summary>
    /// Counts enable calls minus disable calls, never below zero. It is only logged; any single
    /// DisableInputBlocker call hides the blocker.
    /// </summary>
    private int m_RefCount;
	
	
	/// <summary>
	/// A value of -1 with partialProgress 0 gives lastProgress -1, which UpdateText shows as plain
	/// "loading" text with no percentage.
	/// </summary>
	public float progress {
		set {
			float remaining = 1f - partialProgress;
			float val = partialProgress + (value * remaining);
			lastProgress = val;
			this.UpdateText();
		}
	}
	
	private void Awake() {
		this.isFading = false;
	}
	
	private void Start () {
		DontDestroyOnLoad(this.gameObject);
	}
	
    /// <summary>
    /// Negative progress keeps the generic text; otherwise it shows a rounded percent, e.g. 0.456
    /// becomes 46. isIntro switches to the downloading wording.
    /// </summary>
    private void UpdateText() {
        var txt = ScriptLocalization.TXT_UI_Generic_Loading;
		if (this.lastProgress >= 0) {
			int progressInt = Mathf.RoundToInt(this.lastProgress * 100);
            var progressString = isIntro ? ScriptLocalization.TXT_UI_Downoading_Screen_Progress : ScriptLocalization.TXT_UI_Loading_Screen_Progress;
            txt = string.Format(progressString, progressInt);
            lastProgressDisplayed = progressInt;
		}
        this.smallLoadingText.text = txt;
        this.bigLoadingText.text = txt;
        this.bigLoadingBar.fillAmount = this.lastProgress;
	}

    /// <summary>
    /// Shows "downloaded / total" in MB; does nothing if no bytes label is assigned.
    /// </summary>
    public void SetDownloadedBytesText(long bytes, long total) {
        var txt = Core.UIUtil.BytesToMB(bytes) + " / " + Core.UIUtil.BytesToMB(total) + " " + LocUtil.Localize("TXT_SCRIPTS_Bytes_MB");
        if (this.bytesText != null) {
            this.bytesText.text = txt;
        }
    }

    public void SetDownloadingTextActive(bool active) {
        isDownloading = active;
        if (this.bytesText != null) {
            this.bytesText.gameObject.SetActive(active);
        }
        this.UpdateText();
    }
	
	/// <summary>
	/// Eases from the current lastProgress toward percent. Update passes the eased value through
	/// the progress setter, so it is rescaled by partialProgress like any other value.
	/// </summary>
	public void ApproachProgress(float percent, float seconds) {
		this.approachTimeStart = Time.realtimeSinceStartup;
		this.approachTimeEnd = this.approachTimeStart + seconds;
		this.approachProgressStart = this.lastProgress;
		this.approachProgressEnd = percent;
	}
	
	private void Update() {
        if(this.showingSmallLoad) {
            smallLoadRotation +=  Time.deltaTime * smallLoadRotationSpeed;
            smallLoadSpinner.transform.rotation = Quaternion.Euler(0, 0, smallLoadRotation);
        }
		// Eases by 1 - 1/(t+1)^2, where t is elapsed time over the requested seconds. From 0.2 to
		// 0.6 over 2 s, at 2 s t = 1 and progress = 0.2 + 0.4 * 0.75 = 0.5. The curve nears the
		// target but never reaches it, so this runs every frame until MarkPartialProgress or
		// ShowBigLoad resets the end.
		if (this.lastProgress < this.approachProgressEnd) {
			float totalRange = (this.approachTimeEnd - this.approachTimeStart);
			float currentPercent = (Time.realtimeSinceStartup - this.approachTimeStart) / totalRange;
			float partialAmount = this.approachProgressEnd - this.approachProgressStart;
			this.progress = this.approachProgressStart + (partialAmount * (1f - (1f / Mathf.Pow(currentPercent + 1, 2f))));
		}
	}
	
	/// <summary>
	/// Commits progress into the base the same way the setter does: marking 0.5 twice gives 0.5,
	/// then 0.75. It also cancels any running easing.
	/// </summary>
	public void MarkPartialProgress(float progress) {
		float remaining = 1f - this.partialProgress;
		float progressPartial = this.partialProgress + (progress * remaining);
		this.partialProgress = progressPartial;
		
		this.approachProgressEnd = -1;
	}
	
	/// <summary>
	/// Reads the state flags, not which objects are active; LateUpdate uses this to decide whether
	/// to resync visibility.
	/// </summary>
	public bool IsLoading() {
		return (this.inputBlockerEnabled || this.showingBigLoad || this.showingFirstLoad || this.showingSmallLoad);
	}
	
	/// <summary>
	/// The flag is set even while loading is hidden, so LateUpdate can show the blocker once
	/// HideLoading allows it.
	/// </summary>
	public void EnableInputBlocker() {
        m_RefCount++;
        Debug.Log("Enabled Blocker, InputBlockers: " + m_RefCount);

		this.inputBlockerEnabled = true;
        if (!HideLoading.LoadingHidden()) {
            this.inputBlocker.SetActive(true);
        }
    }
	
	public void DisableInputBlocker() {
        if (m_RefCount > 0) {
            m_RefCount--;
        }
        Debug.Log("Disabled Blocker, InputBlockers: " + m_RefCount);

        this.inputBlockerEnabled = false;
		this.inputBlocker.SetActive(false);
	}
	
	/// <summary>
	/// If a big load is already up, both callbacks run at once with no fade and nothing is reset.
	/// </summary>
	public void ShowBigLoad(Action actionWhileBlack = null, float startingProgress = -1, Action actionAfterShown = null, GameState gameState = GameState.None, GameMode battleMode = GameMode.None) {
        Debug.Log("ShowBigLoad()");
        if (this.showingBigLoad) {
            if (actionWhileBlack != null) {
                actionWhileBlack();
            }
            if (actionAfterShown != null) {
                actionAfterShown();
            }
            return;
        }
        // Keeps the screen awake, raises asset-loading priority and pauses background downloads;
        // HideBigLoad restores these.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.backgroundLoadingPriority = ThreadPriority.High;
        ABMs.SetBackgroundDownloadingAllowed(false);
        this.bigLoadStart = Time.realtimeSinceStartup;
		// Clears committed progress and sets an easing end of 0, then applies the starting value
		// (-1 by default, shown as no percentage).
		this.partialProgress = 0;
		this.approachProgressEnd = 0;
        this.progress = startingProgress;
		if (this.showingSmallLoad) {
			this.HideSmallLoad();
		}
		if (this.isFirstLoad) {
			this.showingFirstLoad = true;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

        bytesText.text = Str.EMPTY;
        loadingTip.text = Str.EMPTY;

        // Restores full alpha on the loading text and every child renderer before the overlay is
        // shown.
        bigLoadingText.transform.ApplyRecursively(t => t.GetComponent<CanvasRenderer>().SetAlpha(1));
        
		// Get the background
        var bgPrefabPath = Str.EMPTY;

        // The key is read only on the first load, choosing between intro and restart backgrounds.
        if (isFirstLoad) {
            isIntro = BlitzPlayerPrefs.GetInt(FIRST_LOAD_KEY, 0) == 0;
            if (isIntro) {
                bgPrefabPath = introLoadingScreenPath;
            } else {
                bgPrefabPath = restartLoadingScreenPath;
            }
        } else {

			// None arguments fall back to the current game state and the battle's game mode.
			if (gameState == GameState.None) {
				gameState = GameStateManager.GetGameState();
			}
			if (battleMode == GameMode.None) {
				battleMode = BattleInitData.gameMode;
			}
			
			// Tournament and Arena use the PvP background, DraftDungeon its own, Story and
			// ChallengeEvent the PvE one, and any other mode the village background.
			switch(battleMode) {
			case GameMode.Tournament:
			case GameMode.Arena:
					bgPrefabPath = pvpLoadingScreenPath;
				break;
			case GameMode.DraftDungeon:
					bgPrefabPath = ddLoadingScreenPath;
				break;
				
			case GameMode.Story:
			case GameMode.ChallengeEvent:
					bgPrefabPath = pveLoadingScreenPath;
				break;
				
			default:
				bgPrefabPath = villageLoadingScreenPath;
				break;
			}
		}
		
		// The background is added under bigLoadBG, and HideBigLoad destroys it. If the prefab is
		// missing, only an error is logged and the load still shows.
		var prefab = (RectTransform)Resources.Load(bgPrefabPath, typeof(RectTransform));
		if (prefab != null) {
			var smallLoad = (RectTransform)Instantiate(prefab, this.bigLoadBG, false);
		} else {
			Debug.LogError("LoadingManager.ShowBigLoad() Could not find prefab " + bgPrefabPath);
		}
		// do the fading
		StartCoroutine(this.FadeAndDoAction(() => {
			this.showingBigLoad = true;
            
            if (!isFirstLoad) {
                loadingTip.text = GSLoadingTip.PickLoadingTip();
            }

            if (!HideLoading.LoadingHidden()) {
                this.bigLoad.SetActive(true);
                this.bytesText.gameObject.SetActive(true);
                this.loadingTip.gameObject.SetActive(true);
            }
			if (actionWhileBlack != null) {
				actionWhileBlack();
			}
        }, actionAfterShown));
	}



    /// <summary>
    /// Does nothing except run the callback if any overlay is already showing. Otherwise it resets
    /// progress and the spinner angle before fading in.
    /// </summary>
    public void ShowSmallLoad(float opacity = 0.6f, Action actionOnceDone = null, float startingProgress = -1) {
        if (showingBigLoad || showingSmallLoad) {
            if (actionOnceDone != null) {
                actionOnceDone();
            }
            return;
        }
        
		Debug.Log("LoadingManager: Showing small load");
        this.showingSmallLoad = true;
        this.partialProgress = 0;
        this.progress = startingProgress;
        this.smallLoadRotation = 0;
        this.smallLoadSpinner.transform.rotation = Quaternion.Euler(0, 0, this.smallLoadRotation);

        if (!HideLoading.LoadingHidden()) {
            this.smallLoad.SetActive(true);
        }
        StartCoroutine(this.FadeSmallLoadCoroutine(opacity, actionOnceDone));
    }

    /// <summary>
    /// Fades the text in a separate coroutine and waits only on the panel fade. Both write
    /// smallLoadAlpha, and isFading covers only the panel fade.
    /// </summary>
    IEnumerator FadeSmallLoadCoroutine(float opacity, Action actionOnceDone) {
		this.isFading = true;
		StartCoroutine(Util.Fade(this.smallLoadingText.transform, opacity, this.fadeTime, this.smallLoadAlpha, new Action<float>(a => this.smallLoadAlpha = a)));
		yield return Util.Fade(this.smallLoad.transform, opacity, this.fadeTime, this.smallLoadAlpha, new Action<float>(a => this.smallLoadAlpha = a));
		this.isFading = false;
		if (actionOnceDone != null) {
			actionOnceDone();
		}
	}
	
	/// <summary>
	/// Deactivates only after fading to zero, then resets the text hierarchy's alpha to 1 before
	/// the callback.
	/// </summary>
	IEnumerator HideSmallLoadCoroutine(Action actionOnceDone) {
		yield return FadeSmallLoadCoroutine(0f, null);
		this.showingSmallLoad = false;
		this.smallLoad.SetActive(false);
        smallLoadingText.transform.ApplyRecursively(t => t.GetComponent<CanvasRenderer>().SetAlpha(1));
		if (actionOnceDone != null) {
			actionOnceDone();
		}
	}
	
    /// <summary>
    /// Seconds since the last big load began; it keeps growing after the load is hidden.
    /// </summary>
    public float GetBigLoadTime() {
        return Time.realtimeSinceStartup - bigLoadStart;
    }

    /// <summary>
    /// Does nothing unless a big load is showing. It releases the input blocker and restores the
    /// sleep timeout (except during the intro tutorial), loading priority and background downloads.
    /// </summary>
    public void HideBigLoad(bool keepFirstLoad = false) {
        if (!this.showingBigLoad) {
            return;
        }
        this.DisableInputBlocker();
        if (!IntroTutorialManager.isTutorial) {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
        Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
        ABMs.SetBackgroundDownloadingAllowed(true);
        
        StartCoroutine(FadeAndDoAction(() => {
            Singleton<AnalyticsManager>.Instance.LoadScreen(Time.realtimeSinceStartup - bigLoadStart, this.isFirstLoad);
            long downloadSize = 0;
            long doNotNeedThisReally = 0;
            // Only the first value is used for the log.
            ABMs.GetBytes(ref downloadSize, ref doNotNeedThisReally);
            Debug.Log(Str.Build("LoadingManager: Loading time "
                , (Time.realtimeSinceStartup - bigLoadStart).ToString("F2")
                , " downloaded ", UIUtil.BytesToString(downloadSize)));
            
            bigLoad.SetActive(false);
            
            // Unloads each background texture before destroying its component or material, so the
            // prefab's textures do not stay in memory.
            foreach(var bgImageComp in bigLoadBG.GetComponentsInChildren<Image>()) {
                if(bgImageComp.mainTexture != null) {
                    Resources.UnloadAsset(bgImageComp.mainTexture);
                }
                Destroy(bgImageComp);
            }
            foreach(var bgImageComp in bigLoadBG.GetComponentsInChildren<Renderer>()) {
                foreach (var mat in bgImageComp.materials) {
                    if (mat.mainTexture != null) {
                        Resources.UnloadAsset(mat.mainTexture);
                    }
                    DestroyImmediate(mat);
                }
            }
            
            // Removes the background instances that ShowBigLoad added under bigLoadBG.
            foreach(Transform c in bigLoadBG.transform) {
                Destroy(c.gameObject);
            }

            Resources.UnloadUnusedAssets();
            GC.Collect(100);
			
			// With keepFirstLoad true, the flag is cleared but isFirstLoad stays true, so the next
			// big load again uses the intro or restart background.
			if (this.showingFirstLoad) {
                this.showingFirstLoad = false;
                if (!keepFirstLoad)
                {
                    BlitzPlayerPrefs.SetInt(FIRST_LOAD_KEY, 1);
                    this.isFirstLoad = false;
                }
			}
			// Cleared only inside the faded action, so a ShowBigLoad call during the fade-out
			// takes its early-return path.
			this.showingBigLoad = false;
		}));
	}
    
    /// <summary>
    /// Also drops the input blocker, even if the small load is still fading out.
    /// </summary>
    public void HideSmallLoad(Action actionOnceDone = null) {
        if (!showingSmallLoad) {
            if (actionOnceDone != null) {
                actionOnceDone();
            }
			return;
		}
		
		Debug.Log("LoadingManager: Hiding small load");
        this.DisableInputBlocker();
		StartCoroutine(this.HideSmallLoadCoroutine(actionOnceDone));
	}
	
	/// <summary>
	/// Fades the overlay to opaque, runs during, then fades back to clear; isFading stays true for
	/// the whole sequence.
	/// </summary>
	private IEnumerator FadeAndDoAction(Action during, Action after = null) {
		
        this.isFading = true;
        this.fade.gameObject.SetActive(true);
		yield return Util.Fade(this.fade.transform, 1f, this.fadeTime);
		
		during();
		
		yield return Util.Fade(this.fade.transform, 0f, this.fadeTime, 1f);
		this.fade.gameObject.SetActive(false);
		this.isFading = false;
		if (after != null) {
			after();
		}
	}

    /// <summary>
    /// Reports which overlay objects are actually active, as opposed to the flags that IsLoading
    /// reads.
    /// </summary>
    private bool IsShowingLoading() {
        return (this.inputBlocker != null && this.inputBlocker.activeInHierarchy) ||
               (this.smallLoad != null && this.smallLoad.activeInHierarchy) ||
               (this.bigLoad != null && this.bigLoad.activeInHierarchy);
    }

    /// <summary>
    /// Acts only on a mismatch: loading hidden but something still visible, or not hidden but
    /// nothing visible. It then sets each overlay whose flag is on to match the hidden state.
    /// </summary>
    private void LateUpdate() {
        if (!this.IsLoading()) {
            return;
        }
        if (HideLoading.LoadingHidden() != this.IsShowingLoading()) {
            return;
        }
        bool hideLoad = HideLoading.LoadingHidden();

        if (this.smallLoad != null && this.showingSmallLoad) {
            this.smallLoad.SetActive(!hideLoad);
            this.smallLoadingText.gameObject.SetActive(!hideLoad);
        }
        if (this.inputBlocker != null && this.inputBlockerEnabled) {
            this.inputBlocker.SetActive(!hideLoad);
        }
        // Hiding removes the big load at once; unhiding goes through FadeBackIn.
        if (this.showingBigLoad) {
            if (!hideLoad) {
                StartCoroutine(FadeBackIn());
            } else {
                this.bigLoad.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fades from black to clear before showing the big load, and checks LoadingHidden again
    /// because it may have changed during the fade.
    /// </summary>
    private IEnumerator FadeBackIn() {
        this.fade.gameObject.SetActive(true);
        yield return Util.Fade(this.fade.transform, 0f, this.fadeTime, 1f);
        this.fade.gameObject.SetActive(false);
        if (!HideLoading.LoadingHidden()) {
            this.bigLoad.SetActive(true);
        }
    }
}
