/*
 * Adds a StringBuilder extension that appends the decimal digits of an int one character at a
 * time, with a leading minus sign for negative values.
 */
namespace ValtaRa
{
    using System;
    using System.Text;

    public static class Extensions
    {
        public static void IntToString(this StringBuilder strBuilder, int value)
        {
            if (value < 0)
            {
                strBuilder.Append("-");
            }
            int place = 100000000;
            int digit = 0;
            int remainder = 0;
            int absValue = Math.Abs(value);
            // Digits are emitted from the hundred-millions place down, and only once place no
            // longer exceeds the value, so no leading zeros appear; for -305, places 100 and 10
            // give 3 and 0, and the last digit gives 5, producing "-305".
            while (place >= 10)
            {
                if (absValue >= place)
                {
                    remainder = absValue % (place * 10);
                    digit = remainder / place;
                    strBuilder.Append((char) (digit + '0'));
                }
                place = place / 10;
            }
            if (absValue >= 0)
            {
                digit = absValue % 10;
                strBuilder.Append((char) (digit + '0'));
            }
        }
    }
}
