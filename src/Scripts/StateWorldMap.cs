/*
 * Runs the level-selection map as a state: on entry it refreshes continent blocks, level buttons
 * and totals from the Player singleton, then decides which unlock animations are pending. When a
 * draggable map exists it scrolls to the furthest reached level and its end-of-movement callback
 * plays the pending animations one per call, continent before level. Level button clicks pick an
 * environment scene from the level number and start the transition to the game; other buttons
 * return to the main menu, open the shop or run cheats that rewrite progress.
 */
using UnityEngine;

namespace Rollercoaster
{
    public class StateWorldMap : TALRORA_State
    {
        public class MapSelectionParameters : TALRORA_TransitionParameters
        {
            public int levelSelected = 1;
            public int levelReached;
            public string environmentScene;
        }

        public UnityEngine.UI.Image fadeImage;
        public GameObject mainMenuObj;
        public LevelMainMenu world3d;
        public LevelButtonGUI[] levelButtons;
        public MapBlockGUI[] continentBlocks;

        public DraggableMap dragMap;

        /// <summary>
        /// Pending unlock animations, set in InitMap and cleared once played.
        /// </summary>
        private LevelButtonGUI levelToUnlock;
        private MapBlockGUI continentToUnlock;
        /// <summary>
        /// One instance reused for every transition to the game; each GoToGame overwrites its
        /// fields.
        /// </summary>
        private MapSelectionParameters parameters = new MapSelectionParameters();

        public Animator endGamePopupAnim;
        public UnityEngine.UI.Text totalStarsCollected;
        public UnityEngine.UI.Text totalScore;
        public UnityEngine.UI.Image lastLevelCrown;
        public Sprite goldenCrownSprite;

        public override void OnActiveState()
        {
            fadeImage.gameObject.SetActive(false);
            lastLevelCrown.overrideSprite = null;
        }

        public override void OnEnterState(TALRORA_TransitionParameters parameters)
        {
            // Hooked before InitMap starts the scroll, so the map's end-of-movement call reaches
            // NextAnimationsStep.
            if (dragMap != null)
                dragMap.onAutomaticMovementEnd = NextAnimationsStep;

            mainMenuObj.gameObject.SetActive(false);

            // A maxLevelPlayed of 0 means no level has been played yet.
            if (Player.instance.maxLevelPlayed == 0)
            {
                TutorialSystem.GetTutorialSystem().SetupLevelSelectionTutorial();
            }

            UpdateLevelAvailability();
            UpdateTotalScore();

            InitMap();
        }

        private void InitMap()
        {
            // maxLevelReached can exceed the level count after the last level, so it is clamped
            // before indexing level buttons for centering.
            int maxLevelReached = Mathf.Min(Player.instance.maxLevelReached, Player.levelsNum);

            Player player = Player.instance;
            if (player.maxContinentUnlocked < player.maxContinentReached)
            {
                // A continent unlock is pending only once the player has reached that continent's
                // first level.
                if (player.maxLevelReached >= player.GetFirstLevelOfContinent((Continents)player.maxContinentReached))
                {
                    // Block i stands for continent i + 1, so the index maxContinentUnlocked is the
                    // next locked continent.
                    continentToUnlock = continentBlocks[player.maxContinentUnlocked];
                    continentToUnlock.popup.SetActive(true);
                }
            }

            // A level reached but not yet played, outside the first session, gets an unlock
            // animation; past the final level the end-game popup opens instead.
            if (player.maxLevelReached > player.maxLevelPlayed && player.maxLevelPlayed > 0)
            {
                if (Player.instance.IsLevelPlayable(player.maxLevelReached))
                {
                    if (player.maxLevelReached > Player.levelsNum)
                    {
                        OpenEndGamePopup();
                        lastLevelCrown.overrideSprite = goldenCrownSprite;
                    }                    
                    else
                    {
                        levelToUnlock = levelButtons[player.maxLevelReached - 1];
                    }
                }
            }

            // With a draggable map, animations wait for the scroll to finish; without one, only
            // the level unlock plays, immediately.
            if (dragMap != null)
            {
                CenterMapOnLevel(maxLevelReached, 0.4f, 0.35f);
            }
            else if (levelToUnlock != null)
            {
                levelToUnlock.PlayUnlockAnimation();
                levelToUnlock = null;
            }

            if (player.maxLevelPlayed > 0)
            {
                Player p = Player.instance;
                WrapperSpil.TrackReturnMap("Level_" + p.maxLevelPlayed, p.GetTotalStarsCollected(), p.GetTotalScore());

                // Runs only when the collected stars equal maxStarsInGame.
                if (p.GetTotalStarsCollected() == p.maxStarsInGame)
                {
                    WrapperSpil.UnlockAchievement("com.telvivik.allstars");
                }
            }
        }

        void Update()
        {
            // Hides the 3D menu world each frame once it reports initialized.
            if (world3d.initialized && world3d.gameObject.activeSelf)
            {
                world3d.gameObject.SetActive(false);
            }
        }

        public void GoToGame(int level)
        {
            // Ignores the click when the drag map is enabled and marks it invalid, so dragging the
            // map does not start a level.
            if (dragMap != null && !dragMap.validClick && dragMap.enabled)
                return;

            parameters.levelSelected = level;
            parameters.levelReached = Player.instance.maxLevelReached;

            // Scene by level: 1–10 EU, 11–20 NORD_AMERICA, 21–25 SUD_AMERICA, 26–30 AFRICA, 31 and
            // above ASIA; later checks override earlier ones.
            parameters.environmentScene = "EU";
            if (level >= 11)
                parameters.environmentScene = "NORD_AMERICA";
            if (level >= 21)
                parameters.environmentScene = "SUD_AMERICA";
            if (level >= 26)
                parameters.environmentScene = "AFRICA";
            if (level >= 31)
                parameters.environmentScene = "ASIA";

            TALRORA_StatesManager.instance.StartTransition("WorldMapToGame", parameters);
        }

        public void GoToMainMenu()
        {
            GuiSfx.PlayButtonSfx();            
            TALRORA_StatesManager.instance.StartTransition("WorldMapToMainMenu", null);
        }

        public void OpenShopButton()
        {
            GuiSfx.PlayButtonSfx();
            ShopGui.OpenShop(GetComponentInChildren<Canvas>().gameObject);
        }

        public void UpdateLevelAvailability()
        {
            Player player = Player.instance;
            int totalStars = player.GetTotalStarsCollected();
            totalStarsCollected.text = "" + totalStars;

            // Only the first locked continent block gets true. Example: with maxContinentUnlocked
            // 1, block 0 is hidden, block 1 gets true and block 2 gets false.
            bool unlocking = true;
            for (int i=0; i< continentBlocks.Length; i++)
            {
                int continentNum = i + 1;
                if (player.maxContinentUnlocked < continentNum)
                {
                    continentBlocks[i].SetValues(this, unlocking, totalStars, player.starsRequiredPerContinent[continentNum]);
                    unlocking = false;
                }
                else
                    continentBlocks[i].gameObject.SetActive(false);
            }

            for (int i=0; i< levelButtons.Length; i++)
            {
                int levelNum = i + 1;
                // The newly reached level is shown locked until its unlock animation plays.
                bool lastlevelUnlocking = (levelNum == player.maxLevelReached && levelNum > player.maxLevelPlayed && player.maxLevelPlayed > 0);
                levelButtons[i].SetLevel(this, levelNum, player.IsLevelPlayable(levelNum) && !lastlevelUnlocking, player.maxStarsCollectedInLevels[i], player.starsAvailableInLevels[i], false);
            }
        }

        public void UpdateTotalScore()
        {
            totalScore.text = "" + Player.instance.GetTotalScore();
        }

        /// <summary>
        /// Gives every level full stars and marks all levels and four continents as reached, then
        /// refreshes the buttons.
        /// </summary>
        public void UnlockAllCheat()
        {
            for (int i=0; i<Player.levelsNum; ++i)
            {
                Player.instance.maxStarsCollectedInLevels[i] = Player.instance.starsAvailableInLevels[i];
            }

            Player.instance.maxLevelReached = Player.levelsNum;
            Player.instance.maxLevelPlayed = Player.levelsNum;
            Player.instance.maxContinentUnlocked = 4;
            Player.instance.maxContinentReached = 4;
            Player.instance.UpdateReachedContinent();

            UpdateLevelAvailability();
        }
        public void UnlockNextCheat()
        {
            // Fills the stars of the current furthest level only while it is below the level
            // count, then moves both counters up by one.
            if (Player.instance.maxLevelReached < Player.levelsNum)
            {
                Player.instance.maxStarsCollectedInLevels[Player.instance.maxLevelReached - 1] = Player.instance.starsAvailableInLevels[Player.instance.maxLevelReached - 1];
            }

            Player.instance.maxLevelReached++;
            Player.instance.maxLevelPlayed++;
            Player.instance.UpdateReachedContinent();

            UpdateLevelAvailability();
        }

        /// <summary>
        /// levelNum is 1-based and at least 1. The map scrolls from the position that centers the
        /// previous level to the one centering this level; for level 1 the start uses x = 0.
        /// </summary>
        public void CenterMapOnLevel(int levelNum, float time, float delay = 0)
        {
            dragMap.InitBounds();
            float centerX = levelButtons[levelNum - 1].transform.position.x;
            float mapPositionX = dragMap.map.transform.position.x;
            float centerX2 = 0;
            if (levelNum > 1)
                centerX2 = levelButtons[levelNum - 2].transform.position.x;

            // Offset that places the button at the horizontal screen center: half the screen width
            // plus the map's x minus the button's x.
            float targetPosx = Screen.width * 0.5f + mapPositionX - centerX;
            float targetPosx2 = Screen.width * 0.5f + mapPositionX - centerX2;
            dragMap.MoveToPosition(targetPosx2, targetPosx, time, delay);
        }

        /// <summary>
        /// Plays at most one pending animation per call, the continent first, and returns true when
        /// one played, false when nothing is pending.
        /// </summary>
        public bool NextAnimationsStep()
        {
            if (continentToUnlock != null)
            {
                continentToUnlock.PlayUnlockAnimation();
                continentToUnlock = null;

                // The unlocked continent catches up with the reached one as its animation starts,
                // so InitMap does not queue it again.
                Player.instance.maxContinentUnlocked = Player.instance.maxContinentReached;

                return true;
            }

            if (levelToUnlock != null)
            {
                levelToUnlock.PlayUnlockAnimation();
                levelToUnlock = null;
                return true;
            }

            return false;
        }

        public void OpenEndGamePopup()
        {
            endGamePopupAnim.gameObject.SetActive(true);
            endGamePopupAnim.Play("Open");
        }
        public void CloseEndGamePopup()
        {
            endGamePopupAnim.Play("Close");
            GuiSfx.PlayButtonSfx();
        }
    }
}
