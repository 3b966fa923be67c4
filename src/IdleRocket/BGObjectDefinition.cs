/*
 * Plain data holder that pairs an array of image names with an array of durations.
 */
namespace IdleRocket
{
    public class BGObjectDefinition
    {
        public string[] Images;
        public double[] Durations;
    }
}
