/*
 * Saves the player's progress and settings as a JSON object, encrypted with EncryptionHelper, in
 * GIF.dat under the persistent data path. Save writes per-level stars and scores, level and
 * continent markers, hints, the ads flag and the next video ad time. Tutorial and mute flags are
 * written only when set. Load reverses this and returns false when the file is missing or its
 * decrypted text parses to null. It also applies the mute flags straight to the audio managers.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Rollercoaster;


public class SaveGame : MonoBehaviour {
    
    private static string GIF_NAME = "GIF.dat";
    private static string SAVE_NAME = "SaveGame.dat";

    /// <summary>
    /// Must be assigned before Save or Load, since both use it without a null check.
    /// </summary>
    [HideInInspector]public Player player;

    public void Save()
    {
		SimpleJSON.JSONClass jsonObject = new SimpleJSON.JSONClass ();
		Player p = player;
		
		SimpleJSON.JSONArray starsArray = new SimpleJSON.JSONArray ();
		for (int i = 0; i < p.maxStarsCollectedInLevels.Length; i++) 
		{
			// Numbers are stored as strings; Load reads them back with AsInt.
			starsArray[i] = p.maxStarsCollectedInLevels[i].ToString();
		}
		jsonObject ["stars"] = starsArray;
		SimpleJSON.JSONArray pointsArray = new SimpleJSON.JSONArray ();
		for (int i = 0; i < p.maxScoreInLevels.Length; i++) 
		{
			pointsArray[i] = p.maxScoreInLevels[i].ToString();
		}
		jsonObject ["points"] = pointsArray;
		jsonObject ["max_level_play"] = p.maxLevelPlayed.ToString();
		jsonObject ["max_level_reach"] = p.maxLevelReached.ToString();
		jsonObject ["max_continent_unlocked"] = p.maxContinentUnlocked.ToString();
		jsonObject ["max_continent_reach"] = p.maxContinentReached.ToString();
		jsonObject ["adsDisabled"] = p.adsDisabled.ToString();
        jsonObject["hints"] = p.hintsAvailable.ToString();

        // The round-trip "o" format keeps the DateTimeKind, which Load asks for with
        // RoundtripKind.
        jsonObject["time_next_video_ad"] = p.timeOfNextVideoAvailable.ToString("o", CultureInfo.InvariantCulture);

        TutorialSystem ts = TutorialSystem.GetTutorialSystem();
        // The flags below are written only when true. Load sets them only on "1", so loading never
        // clears a flag that is already set.
        if(ts.insufficientBudgetTutorialSeen)
        {
            jsonObject["tut_budget"] =   "1";
        }

        if (!AudioManager.sfxActive)
        {
            jsonObject["mute_sfx"] = "1";
        }
        if (!MusicManager.musicActive)
        {
            jsonObject["mute_mus"] = "1";
        }

        string gifFile = Application.persistentDataPath +
        "/" + GIF_NAME;

        // false overwrites the file instead of appending.
        StreamWriter sw = new StreamWriter(gifFile, false, System.Text.Encoding.UTF8);
        sw.Write(EncryptionHelper.Encrypt(jsonObject.ToString()));
        sw.Close();
    }

    public bool Load()
    {
        string gifFile = Application.persistentDataPath +
        "/" + GIF_NAME;
        if (File.Exists(gifFile))
        {
            StreamReader sr = new StreamReader(gifFile);
            Player p = player;
            string content = sr.ReadToEnd();
            sr.Close();
            SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse(EncryptionHelper.Decrypt(content));
            if (data == null) {
                return false;
            }
            SimpleJSON.JSONNode starsArray = data ["stars"];
            // Values are copied by index into the player's existing arrays; levels past the stored
            // count keep their current values.
            for (int i = 0; i < starsArray.Count; i++) 
            {
                p.maxStarsCollectedInLevels[i] = starsArray [i].AsInt;
            }
            SimpleJSON.JSONNode pointsArray = data ["points"];
            for (int i = 0; i < pointsArray.Count; i++) 
            {
                p.maxScoreInLevels [i] = pointsArray [i].AsInt;
            }
            p.maxLevelPlayed = data ["max_level_play"].AsInt;
            p.maxLevelReached = data ["max_level_reach"].AsInt;
            p.maxContinentUnlocked = data ["max_continent_unlocked"].AsInt;
            p.maxContinentReached = data ["max_continent_reach"].AsInt;
            p.hintsAvailable = data["hints"].AsInt;
            // adsDisabled was saved from bool.ToString(), so the stored text is "True" or "False".
            p.adsDisabled = data ["adsDisabled"].AsBool;
            TutorialSystem ts = TutorialSystem.GetTutorialSystem();
            string tutBudget = (string)data["tut_budget"];
            if (tutBudget=="1")
            {
                ts.insufficientBudgetTutorialSeen = true;
            }
            string isMutedSFX = (string)data["mute_sfx"];
            if (isMutedSFX == "1")
            {
                AudioManager.SetSfxActive(false);
            }
            string isMutedMUS = (string)data["mute_mus"];

            if (isMutedMUS == "1")
            {
                MusicManager.SetMusicActive(false);
            }



            string timeOfNextAd = data["time_next_video_ad"];
            // When the stored text doesn't parse in the exact "o" format, it falls back to
            // culture-dependent DateTime.Parse, which throws on text it can't read.
            if(timeOfNextAd!=null)
            {
                if (!DateTime.TryParseExact(timeOfNextAd, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out p.timeOfNextVideoAvailable))
                    p.timeOfNextVideoAvailable = DateTime.Parse(timeOfNextAd);
            }

            return true;
        }
        return false;
    }

}
