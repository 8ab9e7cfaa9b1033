/*
 * Draws from one System.Random shared by all callers: Next(5) gives 0 to 4, and NextFloat gives at
 * least 0 and less than 1.
 */
namespace BelroRel
{
    public static class Rnd
    {
        static readonly System.Random random = new System.Random();

        public static int Next(int max)
        {
            return random.Next(max);
        }

        /// <summary>
        /// 0 to 1.
        /// </summary>
        public static float NextFloat()
        {
            return (float)random.NextDouble();
        }
    }
}
