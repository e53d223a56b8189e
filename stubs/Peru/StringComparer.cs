// Stand-in for the maker's Peru library: string ordering for file lists, plain or with numbers compared by value.
using System;
using System.Globalization;

namespace Peru
{
    public enum StringCompareTypes
    {
        /// <summary>Character by character, ignoring case ("clip10" before "clip2").</summary>
        ALPHANUMERIC,
        /// <summary>Digit runs compared as numbers ("clip2" before "clip10"), the rest ignoring case.</summary>
        NUMERIC_BASED
    }

    public class StringComparer
    {
        private readonly StringCompareTypes m_type;

        private StringComparer(StringCompareTypes type)
        {
            m_type = type;
        }

        public static StringComparer CreateStringComparer(StringCompareTypes type)
        {
            return new StringComparer(type);
        }

        public int CompareStrings(string s1, string s2)
        {
            if (m_type == StringCompareTypes.ALPHANUMERIC)
            {
                return string.Compare(s1, s2, StringComparison.CurrentCultureIgnoreCase);
            }

            int i1 = 0;
            int i2 = 0;
            while (i1 < s1.Length && i2 < s2.Length)
            {
                if (char.IsDigit(s1[i1]) && char.IsDigit(s2[i2]))
                {
                    int nEnd1 = i1;
                    while (nEnd1 < s1.Length && char.IsDigit(s1[nEnd1])) nEnd1++;
                    int nEnd2 = i2;
                    while (nEnd2 < s2.Length && char.IsDigit(s2[nEnd2])) nEnd2++;

                    // Compare the values without leading zeros: longer is larger, equal length compares digit by digit.
                    string sNum1 = s1.Substring(i1, nEnd1 - i1).TrimStart('0');
                    string sNum2 = s2.Substring(i2, nEnd2 - i2).TrimStart('0');
                    int nResult = sNum1.Length != sNum2.Length
                        ? sNum1.Length.CompareTo(sNum2.Length)
                        : string.CompareOrdinal(sNum1, sNum2);
                    if (nResult != 0)
                    {
                        return nResult;
                    }
                    i1 = nEnd1;
                    i2 = nEnd2;
                }
                else
                {
                    int nResult = string.Compare(s1, i1, s2, i2, 1, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                    if (nResult != 0)
                    {
                        return nResult;
                    }
                    i1++;
                    i2++;
                }
            }
            return (s1.Length - i1).CompareTo(s2.Length - i2);
        }
    }
}
