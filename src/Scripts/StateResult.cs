/*
 * Runs the end-of-level result screen from the ResultParameters the game state passes in.
 * OnEnterState decides win or loss and computes a two-part score. On a win it updates the player's
 * records, progress and achievements, and it then sets texts, bars and buttons before stopping the
 * simulation without resetting it. StartDrain and EndDrain methods switch flags on and off, and
 * while a flag is set Update calls the matching UpdateDrain method each frame. Those methods
 * interpolate the texts and bars by animT. Retry and Continue only leave once endAnimationFinished
 * is set; before that, they make time run ten times faster, and EndDrainBudgetBar sets it back to
 * normal.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rollercoaster
{
    public class StateResult : TALRORA_State
    {
        /// <summary>
        /// Decides which buttons, title and end sound are used, and whether Continue reports
        /// completion or failure.
        /// </summary>
        bool levelWin;
        public UnityEngine.UI.Image fadeImage = null;
        public Animator animator;
        public Animator newRecordAnim;
        public Text titleText, resultText, failHTML5;
        public Text starsCollectedNumTxt, starsMinimumTagTxt;

        public Image starsBarImg, starsMinimumTagImg;

        public GameObject budgetObj;
        public Text budgetNumTxt;
        public Text scoreNumTxt;
        public Text finalScoreTxt;
        public Image budgetBarImg;
        public Image lightRays;
        public GameObject starsBarObject;

        public GIFRecorder gifRecorder;
        public GameObject gifContainer;

        public Text shareTxt;
        public Animator shareTxtAnim;
        int levelEnded;
        /// <summary>
        /// Fraction of the level's stars that are required; Update uses it to place the
        /// minimum-stars tag along the bar.
        /// </summary>
        float minStarsPercentage;
        /// <summary>
        /// The two score parts: the stars part counts up during the stars drain, and the budget
        /// part is added during the budget drain.
        /// </summary>
        int scorePartialStars;
        int scorePartialBudget;
        float collectedStarsPercentage;
        float budgetPercentage;

        public GameObject winButtons;
        public GameObject loseButtons;
        /// <summary>
        /// The looping sound of the drain in progress, stopped when that drain ends.
        /// </summary>
        AudioSource currentSfx;
        public GameObject shareButtonFB;
        public GameObject shareButtonTW;
        public GameObject getOnMobileButtons;

        //sound
        public AudioClip sfxBudgetBar, sfxBudgetBarEnd;
        public AudioClip sfxStarsBar, sfxStarsBarEnd;

        bool drainingStarsBar = false;
        bool drainingBudgetBar = false;
        /// <summary>
        /// Gate for Retry and Continue. It is set at once on a loss, since no drain animation is
        /// played then.
        /// </summary>
        bool endAnimationFinished = false;
        bool newRecord = false;

        /// <summary>
        /// Read by both drain updates as interpolation progress from 0 to 1; nothing in this class
        /// writes it.
        /// </summary>
        [HideInInspector]
        public float animT = 0;

        Level currentLevel;

        [Space(5f)]
        public Camera camera;

        public override void OnActiveState()
        {
            fadeImage.gameObject.SetActive(false);

        }

        public override void OnEnterState(TALRORA_TransitionParameters parameters)
        {
            Player p = Player.instance;
            StateGame.ResultParameters rp = parameters as StateGame.ResultParameters;
            Level l = rp.level;

            currentLevel = l;

            levelEnded = rp.levelSelected;

            // The player's per-level arrays are zero-based, so level n's records sit at index n −
            // 1.
            int levelSelectedMinusOne = rp.levelSelected - 1;
            // For example, budget 1000 with 250 spent gives 0.75 left.
            float budgetLeftPercentage = (float)(l.budget - l.BudgetSpent(0)) / l.budget;
            bool budgetEnoughForWin = l.BudgetSpent(0) <= l.budget;
            bool allStarsCollected = p.starsAvailableInLevels[levelSelectedMinusOne] == l.StarsCollected();
            bool enoughStarsForWin = l.StarsCollected() >= l.starsRequired;
            // A win needs spending within the budget, enough stars, and no forced failure.
            levelWin = budgetEnoughForWin && enoughStarsForWin && !rp.forceLevelFailed;
            bool html5_failed = false;


            // Configure social networks, GIF HAS TO BE CREATED BEFORE THIS
            if (rp.forceLevelFailed && !html5_failed)
            {
                shareButtonFB.SetActive(GIFRecorder.IsFacebookInstalled());
                shareButtonTW.SetActive(GIFRecorder.IsTwitterInstalled());
            }
            else
            {
                shareButtonFB.SetActive(false);
                shareButtonTW.SetActive(false);
            }

            //calculate current score
            scorePartialStars = 500 * l.StarsCollected() + (allStarsCollected ? 1000 : 0);
            scorePartialBudget = Mathf.CeilToInt(scorePartialStars * (1 + budgetLeftPercentage));

            newRecord = false;
            if (levelWin)
            {
                // The comparison runs before the stored best is raised, so it reflects the old
                // record.
                newRecord = scorePartialStars + scorePartialBudget > p.maxScoreInLevels[levelSelectedMinusOne];
                p.maxScoreInLevels[levelSelectedMinusOne] = Mathf.Max(p.maxScoreInLevels[levelSelectedMinusOne], scorePartialStars + scorePartialBudget);
                p.maxStarsCollectedInLevels[levelSelectedMinusOne] = Mathf.Max(p.maxStarsCollectedInLevels[levelSelectedMinusOne], l.StarsCollected());

                // The next level unlocks only when the won level is the furthest one reached;
                // replaying earlier levels does not advance progress.
                if (p.maxLevelReached == rp.levelSelected)
                {
                    p.maxLevelReached++;
                }

                p.UpdateReachedContinent();

                // Achievements depend on how far maxLevelReached now goes, checked against the
                // total level count and the first level of each continent.
                if (p.maxLevelReached > Player.levelsNum)
                {
                    WrapperSpil.UnlockAchievement("com.telvivik.asia");
                }

                if (p.maxLevelReached >= p.GetFirstLevelOfContinent(Continents.ASIA))
                {
                    WrapperSpil.UnlockAchievement("com.telvivik.africa");
                }

                if (p.maxLevelReached >= p.GetFirstLevelOfContinent(Continents.AFRICA))
                {
                    WrapperSpil.UnlockAchievement("com.telvivik.southamerica");
                }

                if (p.maxLevelReached >= p.GetFirstLevelOfContinent(Continents.SAMERICA))
                {
                    WrapperSpil.UnlockAchievement("com.telvivik.northamerica");
                }

                if (p.maxLevelReached >= p.GetFirstLevelOfContinent(Continents.NAMERICA))
                {
                    WrapperSpil.UnlockAchievement("com.telvivik.europe");
                }
            }

            // Save player progress
            p.maxLevelPlayed = Mathf.Max(p.maxLevelPlayed, rp.levelSelected);
            p.saveGame.Save();

            if (levelWin)
            {
                if (allStarsCollected)
                {
                    titleText.SetText("RCCE.EndGame.TitlePerfect", true);
                }
                else
                {
                    titleText.SetText("RCCE.EndGame.TitleYouDidIt", true);
                }

                resultText.SetText("RCCE.EndGame.LevelComplete", true);
                // The localized text holds a "#" placeholder that is replaced by the level number.
                resultText.text = resultText.text.Replace("#", rp.levelSelected.ToString());
            }
            else
            {
                if (rp.forceLevelFailed)
                {
                    titleText.SetText("RCCE.EndGame.TitleCrash", true);
                }
                else
                {
                    titleText.SetText("RCCE.EndGame.TitleFailure", true);
                }


                if (html5_failed)
                {
                    failHTML5.text = "THE ROLLERCOASTER DID NOT REACH ITS DESTINATION!\nTRY AGAIN!!";
                }
                else
                {
                    resultText.SetText("RCCE.EndGame.LevelFail", true);
                }
            }

            failHTML5.gameObject.SetActive(html5_failed);
            // A forced failure hides the score, both bars and the result text, and shows the GIF
            // container instead.
            resultText.gameObject.SetActive(!rp.forceLevelFailed);
            scoreNumTxt.gameObject.SetActive(!rp.forceLevelFailed);
            finalScoreTxt.gameObject.SetActive(!rp.forceLevelFailed);
            lightRays.gameObject.SetActive(levelWin);
            starsBarObject.SetActive(!rp.forceLevelFailed);
            budgetObj.SetActive(!rp.forceLevelFailed);
            gifContainer.SetActive(rp.forceLevelFailed && !html5_failed);

            //hide social media button
            shareTxtAnim.gameObject.SetActive(false);

            //set the minimum stars tag visual info
            starsMinimumTagTxt.text = l.starsRequired.ToString();
            // The bars and counters start at the level's final values; the drain animations later
            // run them down to zero.
            starsCollectedNumTxt.text = l.StarsCollectedToString();

            budgetNumTxt.text = l.BudgetRemainingToString(0);

            budgetPercentage = l.BudgetRemainingPercentage(0);
            collectedStarsPercentage = l.StarsCollectedBarPercentage();

            //set bar and stars minimum tag visibility
            budgetBarImg.fillAmount = budgetPercentage;
            starsBarImg.fillAmount = collectedStarsPercentage;

            getOnMobileButtons.SetActive(false);

            // For example, 2 stars required out of 3 available gives about 0.667.
            minStarsPercentage = (float)l.starsRequired / p.starsAvailableInLevels[levelSelectedMinusOne];
            scoreNumTxt.text = "0";
            //configure win or lose buttons
            winButtons.SetActive(levelWin);
            loseButtons.SetActive(!levelWin);

            endAnimationFinished = false;
            if (levelWin)
            {
                if (allStarsCollected)
                {
                    GuiSfx.PlayLevelPerfectSfx();
                    animator.Play("EndResultAnimationPerfect");
                }
                else
                {
                    GuiSfx.PlayLevelWinSfx();
                    animator.Play("EndResultAnimation");
                }
            }
            else
            {
                GuiSfx.PlayLevelLoseSfx();
                // A loss plays no drain animation, so the buttons respond at once.
                endAnimationFinished = true;
            }

            //disable game playground
            StateGame.instance.SetCamera(camera);
            StateGame.instance.StopSimulation(false);

            if (levelWin)
            {
                WrapperSpil.TrackLevelEvent(StateGame.instance.levelName, l.StarsCollected(), scorePartialStars + scorePartialBudget);
            }
        }

        /// <summary>
        /// Counts down in Update; the minimum-stars tag is positioned on the frame it first drops
        /// below zero.
        /// </summary>
        float placeTagTimer = 0.05f;

        void Update()
        {
            if (placeTagTimer > 0)
            {
                placeTagTimer -= Time.deltaTime;
                if (placeTagTimer < 0)
                {
                    // The tag's x is the bar's position plus bar width × required fraction ×
                    // canvas scale. For example, width 400, fraction 0.5 and scale 1.5 put it 300
                    // pixels further along.
                    float pos = starsBarImg.transform.position.x + starsBarImg.rectTransform.sizeDelta.x * minStarsPercentage * GetComponentInChildren<Canvas>().scaleFactor;
                    Vector3 pos3 = starsMinimumTagImg.transform.position;
                    pos3.x = pos;
                    starsMinimumTagImg.transform.position = pos3;
                }
            }


            if (drainingStarsBar)
                UpdateDrainStarsBar();

            if (drainingBudgetBar)
                UpdateDrainBudgetBar();
        }

        #region Animations
        public void StartDrainStarsBar()
        {
            drainingStarsBar = true;
            currentSfx = AudioManager.Play(sfxStarsBar, 1.0f, true);
        }

        /// <summary>
        /// The score counts up from 0 to the stars part while the bar and star counter run down to
        /// zero; the counter is floored, so it shows whole stars.
        /// </summary>
        public void UpdateDrainStarsBar()
        {
            scoreNumTxt.text = Mathf.CeilToInt(Mathf.Lerp(0, scorePartialStars, animT)).ToString();
            starsBarImg.fillAmount = Mathf.Lerp(collectedStarsPercentage, 0, animT);
            starsCollectedNumTxt.text = Mathf.FloorToInt(Mathf.Lerp(currentLevel.StarsCollected(), 0, animT)).ToString() + " / " + Player.instance.starsAvailableInLevels[currentLevel.idx - 1];
        }

        /// <summary>
        /// Snaps every value to its end state, so the result is exact whatever animT last was.
        /// </summary>
        public void EndDrainStarsBar()
        {
            drainingStarsBar = false;
            scoreNumTxt.text = scorePartialStars.ToString();
            starsCollectedNumTxt.text = "0 / " + Player.instance.starsAvailableInLevels[currentLevel.idx - 1];
            starsBarImg.fillAmount = 0f;

            currentSfx.Stop();
            AudioManager.Play(sfxStarsBarEnd);
        }

        public void StartDrainBudgetBar()
        {
            drainingBudgetBar = true;
            currentSfx = AudioManager.Play(sfxBudgetBar, 1.0f, true);
        }

        /// <summary>
        /// The score counts from the stars part to the full total while the remaining budget runs
        /// down to zero.
        /// </summary>
        public void UpdateDrainBudgetBar()
        {
            scoreNumTxt.text = Mathf.CeilToInt(Mathf.Lerp(scorePartialStars, scorePartialStars + scorePartialBudget, animT)).ToString();
            budgetBarImg.fillAmount = Mathf.Lerp(budgetPercentage, 0, animT);
            int budgetUsed = currentLevel.BudgetSpent(0);
            int budgetTotal = currentLevel.budget;
            budgetNumTxt.text = Mathf.FloorToInt(Mathf.Lerp(budgetTotal - budgetUsed, 0, animT)).ToString() + " / " + budgetTotal;
        }

        /// <summary>
        /// Ends the sequence: it opens the Retry and Continue gate, restores normal time after any
        /// skip, and shows the new-record animation if one was set.
        /// </summary>
        public void EndDrainBudgetBar()
        {
            drainingBudgetBar = false;
            scoreNumTxt.text = (scorePartialStars + scorePartialBudget).ToString();
            budgetNumTxt.text = "0 / " + currentLevel.budget;
            budgetBarImg.fillAmount = 0f;

            currentSfx.Stop();
            AudioManager.Play(sfxBudgetBarEnd);

            endAnimationFinished = true;
            Time.timeScale = 1f;

            if (newRecord)
            {
                newRecordAnim.Play("RecordAppears");
            }
        }

        /// <summary>
        /// Speeds up every time-scaled animation tenfold; EndDrainBudgetBar sets the time scale
        /// back to 1.
        /// </summary>
        public void SkipAnimToEnd()
        {
            Time.timeScale = 10f;
        }
        #endregion

        #region Button Events
        /// <summary>
        /// Null parameters make the game state reuse the already loaded level instead of loading it
        /// again.
        /// </summary>
        public void Retry()
        {
            if (endAnimationFinished)
            {
                TALRORA_StatesManager.instance.StartTransition("ResultToGame", null);
                gifRecorder.StopPreview();
            }
            else
            {
                SkipAnimToEnd();
            }
            GuiSfx.PlayButtonSfx();
        }

        /// <summary>
        /// Reports completion or failure using "LEVEL_" plus the level number, without zero
        /// padding, and switches to the main menu music.
        /// </summary>
        public void Continue()
        {
            if (endAnimationFinished)
            {
                TALRORA_StatesManager.instance.StartTransition("ResultToWorldMap", null);
                gifRecorder.StopPreview();
                MusicManager.PlayMainMenuMusic(true);

                if (levelWin)
                {
                    WrapperSpil.LevelComplete("LEVEL_" + levelEnded);
                }
                else
                {
                    WrapperSpil.LevelFail("LEVEL_" + levelEnded);
                }
            }
            else
            {
                SkipAnimToEnd();
            }
            GuiSfx.PlayButtonSfx();
        }
        #endregion
    }
}
