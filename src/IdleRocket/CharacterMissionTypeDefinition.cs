/*
 * Plain data holder that gives each of three difficulties (easy, medium and hard) an icon name and
 * an array of titles.
 */
namespace IdleRocket
{
    public class CharacterMissionTypeDefinition
    {
        public string EasyIcon;
        public string MediumIcon;
        public string HardIcon;
        public string[] EasyTitles;
        public string[] MediumTitles;
        public string[] HardTitles;
    }
}
