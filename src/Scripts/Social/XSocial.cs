/*
 * Links a table of game achievements to the platform's Social API. Awake stores the instance in
 * the static s_current, which every static method uses, and Start activates Play Games as the
 * platform. Authentication stores a callback and starts sign-in, and ProcessAuthentication reports
 * the result to that callback. IncAchievements and SetAchievement turn step counts into
 * percentages and report them. On success they reload the achievements, and
 * ProcessLoadedAchievements writes completion and steps back into _x_achs and notifies
 * s_social_ach_response.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.OurUtils;
using UnityEngine.SocialPlatforms.GameCenter;
using System;

[System.Serializable]
public class XAchievement
{
    /// <summary>
    /// The game-side key used by GetAchByGameId and GetAndroidID, while _id_android is the store
    /// key used for reporting.
    /// </summary>
    public string _id;
    public string _id_android;
    public int _total_step;
    public bool _incremental;
    public bool _completed;
    /// <summary>
    /// Set by ProcessLoadedAchievements from the store's percentage.
    /// </summary>
    public int _current_step;

    public XAchievement()
    {
    }
}

[System.Serializable]
public class XSocial : MonoBehaviour
{
    public static XSocial s_current;
    /// <summary>
    /// Passed as the id when authentication fails, and returned by GetAndroidID when no entry
    /// matches.
    /// </summary>
    private static string _void = "##";

    public XAchievement[] _x_achs;

    public delegate void SocialAuthentication(MESSAGE_SOCIAL message, string id);

    public delegate void SocialAchievements(MESSAGE_SOCIAL message, IAchievement[] achievements);

    public SocialAuthentication s_social_response;
    public SocialAchievements s_social_ach_response;

    public ILocalUser _user_active;
    public IAchievement[] _achievements;

    private void Awake()
    {
        s_current = this;
    }

    public void SetStaticCurrent()
    {
        s_current = this;
    }

    // Use this for initialization
    private void Start()
    {
        _user_active = null;
        _achievements = null;
        GooglePlayGames.PlayGamesPlatform.Activate();
        Debug.Log("START");
    }

    public static void Authentication(SocialAuthentication social_response)
    {
        s_current.s_social_response = social_response;
        // The result comes back through ProcessAuthentication on this instance, which forwards it
        // to the callback stored here.
        Social.localUser.Authenticate(s_current.ProcessAuthentication);
    }

    private static System.Action<bool> lp;

    private void ProcessAuthentication(bool success)
    {
        Debug.Log("ProcessAuthentication");
        if (success && Social.localUser != null)
        {
            Debug.Log("Authenticated " + Social.localUser.id + "   Name " + Social.localUser.userName);
            _user_active = Social.localUser;
            if (s_social_response != null)
            {
                s_social_response(MESSAGE_SOCIAL.user_authenticated, (Social.localUser.id));
            }
        }
        else
        {
            Debug.Log("Failed to authenticate");
            if (s_social_response != null)
            {
                s_social_response(MESSAGE_SOCIAL.failed_autentichation, _void);
            }
        }
    }

    //ACH
    public void ProcessLoadedAchievements(IAchievement[] achievements)
    {
        // Only when a listener is set does an empty result end here, leaving _achievements
        // unchanged. Without a listener the method continues and stores the empty array.
        if (achievements.Length == 0 && s_social_ach_response != null)
        {
            s_social_ach_response(MESSAGE_SOCIAL.achievements_no_found, null);
            return;
        }

        Debug.Log("ProcessLoadedAchievements Got " + achievements.Length + " achievements");
        _achievements = achievements;
        foreach (var ach in achievements)
        {
            Debug.Log("ACH:: " + ach.id + " -- > " + ach.percentCompleted);
            XAchievement x_ach = GetAchByStoreId(ach.id);
            // Store achievements with no matching entry in _x_achs are logged and skipped.
            if (x_ach == null)
                continue;
            x_ach._completed = ach.completed;
            // Converts percent back to steps, truncating: 33.3% of 10 steps becomes 3.
            x_ach._current_step = (int)((ach.percentCompleted / 100.0) * x_ach._total_step);
        }

        if (s_social_ach_response != null)
        {
            s_social_ach_response(MESSAGE_SOCIAL.achievements_ready, (_achievements));
        }
    }

    public static void IncAchievements(string id_game, int value_inc)
    {
        Debug.Log("IncAchievements " + id_game);
        string id_android = s_current.GetAndroidID(id_game);
        Debug.Log("IncAchievements Android " + id_android);
        // Game ids with no table entry return without reporting anything.
        if (id_android == _void)
            return;
        GooglePlayGames.BasicApi.Achievement ach = GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(id_android);
        if (ach == null)
            return;
        if (ach.IsIncremental)
        {
            Debug.Log("inc di 1 " + (ach.Name) + " actaual value::  " + ach.CurrentSteps + " Total:: " + ach.TotalSteps);
            // The new percentage is (current + increment) / total: 3 steps plus 2 out of 10
            // reports 50.
            double new_steps = ach.CurrentSteps + value_inc;
            double new_progress = new_steps / ach.TotalSteps;
            double value = new_progress * 100;
            Social.ReportProgress(id_android, value, (bool success_a) =>
            {
                if (!success_a)
                    return;
                Debug.Log("ReportProgress  --- res " + ach.Name);
                Social.LoadAchievements(s_current.ProcessLoadedAchievements);
            });
        }else
        {
            Debug.Log("Report unlocked  ");
            // A non-incremental achievement is reported as 100% whatever value_inc is.
            Social.ReportProgress(id_android, 100, (bool success_b) =>
            {
                if (!success_b)
                    return;

                Social.LoadAchievements(s_current.ProcessLoadedAchievements);
                Debug.Log("Report unlocked with report progress  --- " + ach.Name);
            });
        }
    }

    public static void SetAchievement(string id_game, int value)
    {
        XAchievement x_ach = s_current.GetAchByGameId(id_game);
        // Values are capped at the total, so 12 out of 10 reports 100, and 4 out of 10 reports 40.
        if (value > x_ach._total_step)
            value = x_ach._total_step;
        string id_store;

        // The Android store id is used as the report key.
        id_store = x_ach._id_android;
        double d_val = (double)value / x_ach._total_step;
        d_val *= 100;


        Social.ReportProgress(id_store, d_val, (bool success) =>
        {
            if (!success)
                return;

            Social.LoadAchievements(s_current.ProcessLoadedAchievements);
            Debug.Log("Report unlocked with report progress  --- ");
        });
    }

    /// <summary>
    /// A linear search that returns the first entry whose _id matches, or null.
    /// </summary>
    private XAchievement GetAchByGameId(string id_game)
    {
        for (int i = 0; i < _x_achs.Length; i++)
        {
            var ach = _x_achs[i];
            if (ach._id == id_game)
            {
                return ach;
            }
        }
        return null;
    }

    /// <summary>
    /// Same as GetAchByGameId, but matched on the store id that loaded achievements carry.
    /// </summary>
    private XAchievement GetAchByStoreId(string id_store)
    {
        for (int i = 0; i < _x_achs.Length; i++)
        {
            var ach = _x_achs[i];
            string s_id_store;
            s_id_store = ach._id_android;
            if (s_id_store == id_store)
            {
                return ach;
            }
        }
        return null;
    }

    private string GetiOSID(string id_game)
    {
        // Returns the game id unchanged.
        return id_game;
    }

    private string GetAndroidID(string id_game)
    {
        for (int i = 0; i < _x_achs.Length; i++)
        {
            if (_x_achs[i]._id == id_game)
                return _x_achs[i]._id_android;
        }

        return _void;
    }
}
