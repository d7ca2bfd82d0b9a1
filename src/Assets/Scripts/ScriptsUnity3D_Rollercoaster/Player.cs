/*
 * Singleton holding the player's progression: best stars and scores per level, continent
 * thresholds and unlocks, hints, the ads flag and the next video time. Awake sets the instance and
 * fills defaults, reading each level prefab to count its stars. Start then adds a SaveGame
 * component and loads into this object, so saved values land on top of those defaults. The helper
 * methods map level numbers to continents and gate play on stars and on the highest level reached.
 */
using System;
using UnityEngine;

namespace Rollercoaster
{
    // Data maintained even if the application is closed
    public class Player : MonoBehaviour
    {
        public static Player instance;


        /// <summary>
        /// Filled by Initialize with five continents of 10, 10, 5, 5 and 5 levels, 35 in total to
        /// match levelsNum; the loops below assume exactly five.
        /// </summary>
        public int[] levelsPerContinent;
        public int[] starsRequiredPerContinent;
        public int[] maxStarsCollectedInLevels;
        public int[] starsAvailableInLevels;
        public int[] maxScoreInLevels;
        public int maxStarsInGame;

        public const int levelsNum = 35;

        // If == 0, then level 1 is reached
        public int maxLevelReached;
        public int maxLevelPlayed;
        public int maxContinentReached;

        public int maxContinentUnlocked;

        [HideInInspector]
        public SaveGame saveGame;

        public int hintsAvailable;
        public bool adsDisabled;

        public DateTime timeOfNextVideoAvailable;

        private void Awake()
        {
            instance = this;

            Initialize();

            TALRORA_StatesManager.instance.statesFlow.firstScene = StateIndex.INDEX_STATE_GAME;
        }

        // Use this for initialization
        void Start() {
            saveGame = gameObject.AddComponent<SaveGame>();
            saveGame.player = this;
            saveGame.Load();
        }

        // Set inital values
        public void Initialize()
        {
            // Index i of starsRequiredPerContinent is the star total needed to reach continent i,
            // so continent 0 is open from the start.
            levelsPerContinent = new int[] { 10, 10, 5, 5, 5 };

            starsRequiredPerContinent = new int[] { 0, 45, 140, 220, 330 };  // hard coded quì

            maxStarsCollectedInLevels = new int[levelsNum];
            maxScoreInLevels = new int[levelsNum];
            starsAvailableInLevels = new int[levelsNum];

            maxStarsInGame = 0;
            for (int i = 0; i < levelsNum; ++i)
            {
                maxStarsCollectedInLevels[i] = 0;
                maxScoreInLevels[i] = 0;


                // Format "{0,1:000}" pads to three digits, so i=0 gives LEVEL_001. Each prefab
                // under Resources/Levels must carry a Level component.
                string name = "LEVEL_" + string.Format("{0,1:000}", i + 1);
                GameObject prefab = (GameObject)Resources.Load("Levels/" + name, typeof(GameObject));

                Level l = prefab.GetComponent<Level>();

                starsAvailableInLevels[i] = l.editingSerialized.starsPositions.Length;

                maxStarsInGame += l.editingSerialized.starsPositions.Length;
            }

            // Level 1 is playable from the start.
            maxLevelReached = 1;
            maxLevelPlayed = 0;
            maxContinentReached = 0;
            maxContinentUnlocked = 0;
            hintsAvailable = 0;
            timeOfNextVideoAvailable = DateTime.Now;
        }

        // Call this during StateGame to check if new continent is reached
        public void UpdateReachedContinent()
        {
            // Picks the highest continent whose threshold is met and stops at the first one that
            // is not. For 150 stars, the thresholds 0, 45 and 140 are met but 220 is not, so the
            // result is 2.
            maxContinentReached = 0;
            int totalStars = GetTotalStarsCollected();
            for (int i = 0; i < 5; ++i)
            {
                if (totalStars >= starsRequiredPerContinent[i])
                {
                    maxContinentReached = i;
                }
                else
                {
                    break;
                }
            }
        }


        // Returns the continent of the specified level
        public Continents GetContinentOfLevel(int levelNum)
        {
            // Levels are 1-based; cumulative sums find the range. Level 22 passes sums of 10 and
            // 20 and stops at 25, giving continent 2. Numbers of 0 or below give continent 0, and
            // numbers above 35 give NONE.
            int levelsSum = 0;
            for (int i = 0; i < 5; ++i)
            {
                levelsSum += levelsPerContinent[i];
                if (levelNum <= levelsSum)
                {
                    return (Continents)i;
                }
            }

            Debug.Log("ERRORE: Livello di nessun continente");

            return Continents.NONE; // error
        }


        public int GetTotalStarsCollected()
        {
            int total = 0;
            for (int i = 0; i < maxStarsCollectedInLevels.Length; i++)
            {
                total += maxStarsCollectedInLevels[i];
            }

            return total;
        }

        public int GetTotalScore()
        {
            int total = 0;
            for (int i = 0; i < maxScoreInLevels.Length; i++)
            {
                total += maxScoreInLevels[i];
            }

            return total;
        }

        /// <summary>
        /// Controlla se il livello è stato già completato, se il precedente è stato completato, se il (continente) appartenente al livello è stato già sbloccato
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public bool IsLevelPlayable(int level)
        {
            // A level is playable only if its continent is reached and its number is at most
            // maxLevelReached.
            int cont = (int)GetContinentOfLevel(level);
            if (cont <= maxContinentReached)
                return (maxLevelReached >= level);
            else
                return false;
        }

        // Valid only if continent is playable
        public int GetFirstLevelOfContinent(Continents cont)
        {
            // Adds the sizes of all earlier continents to 1: continent 2 gives 1+10+10=21.
            int i = (int)cont;
            int levelFirst = 1; // +1 perche' il loop si arresta al primo livello del continente
            for (int j = 0; j < i; ++j)
            {
                levelFirst += levelsPerContinent[j];
            }


            return levelFirst;
        }
    }


}
