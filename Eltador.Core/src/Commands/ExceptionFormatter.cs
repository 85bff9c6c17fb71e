/*
 * Breaks overlong space-separated words into fixed-size chunks so a message can wrap, then rejoins
 * all pieces with single spaces.
 */
using System.Text;

namespace Eltador.Commands
{
    public static class ExceptionFormatter
    {
        public static string SplitLongWords(string s, int maximumWordSize = 35)
        {
            var words = s.Split(new []{' '});
            var result = new StringBuilder();
            var firstWord = true;

            foreach (var word in words)
            {
                var remainingPartsOfWord = word;

                // With maximumWordSize 3, "abcdefgh" gives "abc" and "def" in this loop and "gh"
                // after it, so the result is "abc def gh". A word of exactly 3 characters is left
                // whole.
                while (remainingPartsOfWord.Length > maximumWordSize)
                {
                    var nextWordPart = remainingPartsOfWord.Substring(0, maximumWordSize);

                    if (!firstWord)
                    {
                        result.Append(" ");
                    }

                    firstWord = false;
                    result.Append(nextWordPart);
                    remainingPartsOfWord = remainingPartsOfWord.Substring(maximumWordSize);
                }

                // A space goes before every piece except the first. Empty entries from repeated
                // spaces still get one, so runs of spaces survive.
                if (!firstWord)
                {
                    result.Append(" ");
                }

                firstWord = false;
                result.Append(remainingPartsOfWord);
            }

            return result.ToString();
        }
    }
}
