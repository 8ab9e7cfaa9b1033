namespace BelroRel
{
    public static class Strings
    {
        /// <summary>
        /// The Russian plural form of a word for number: one for 1, 21, 101; few for 2 to 4, 22 to
        /// 24; many for 0, 5 to 20 and 11 to 14 of each hundred.
        /// </summary>
        public static string NumEnding(int number, string one, string few, string many, string lang)
        {
            number = System.Math.Abs(number);
            if (number % 100 >= 11 && number % 100 <= 14)
                return many;
            switch (number % 10)
            {
                case 1:
                    return one;
                case 2:
                case 3:
                case 4:
                    return few;
                default:
                    return many;
            }
        }
    }
}
