/*
 * Plain data holder for animation settings: minimum tiers, rocket animation names, background and
 * foreground image names, and hue and saturation values for landing and planet.
 */
namespace IdleRocket
{
    public class AnimationDefinition
    {
        public int[] MinTier;
        public string[] RocketAnim;
        public string StaticBG1;
        public string StaticBG2;
        public string FadingBG;
        public string StaticFG1;
        public string StaticFG2;
        public double LandingHue;
        public double LandingSaturation;
        public double PlanetHue;
        public double PlanetSaturation;
    }
}
