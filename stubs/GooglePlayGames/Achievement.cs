// Stand-in for Google Play Games' GooglePlayGames.BasicApi.Achievement (sign-in and achievements service): a plain record of an achievement's name and steps.
namespace GooglePlayGames.BasicApi
{
    public class Achievement
    {
        public string Name { get; set; }
        public bool IsIncremental { get; set; }
        public int CurrentSteps { get; set; }
        public int TotalSteps { get; set; }
    }
}
