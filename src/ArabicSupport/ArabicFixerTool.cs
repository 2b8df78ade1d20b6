/*
 * Converts one line of Arabic from logical order into shaped text in visual order, for a renderer
 * that draws left to right. FixLine first turns each character into a unit: the presentation form
 * chosen from its neighbours, plus any marks attached to it, with lam followed by alef merged into
 * one ligature. It then walks the units backwards, so Arabic reads right to left while each run of
 * Latin letters and digits keeps its own order.
 */
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    /// <summary>
    /// Shapes one line of Arabic into presentation forms (U+FE70..U+FEFF) and puts it in visual
    /// (right-to-left) order, with runs of Latin letters and digits left-to-right.
    /// </summary>
    public static class ArabicFixerTool
    {
        public static bool showTashkeel = true;
        /// <summary>
        /// Keeps each tashkeel mark after its letter in the reversed line, as a renderer drawing
        /// left-to-right needs; false reverses the marks with the letters.
        /// </summary>
        public static bool combineTashkeel = true;
        public static bool useHinduNumbers = false;

        /// <summary>
        /// Number of presentation forms of each letter U+0621..U+064A, which follow one another
        /// from U+FE80: 1 isolated only, 2 isolated and final (joins to the right only), 4 isolated,
        /// final, initial and medial; 0 none.
        /// </summary>
        const string Counts = "122224242444442222444444440000004444444224";
        const string Alefs = "\u0622\u0623\u0625\u0627";

        static int Count(char c)
        {
            // Tatweel counts as joining on both sides, so its neighbours connect through it, but
            // the tatweel itself is left unchanged below.
            if (c == '\u0640')
            {
                return 4;
            }
            return c >= '\u0621' && c <= '\u064A' ? Counts[c - 0x621] - '0' : 0;
        }

        static bool IsMark(char c)
        {
            return c >= '\u064B' && c <= '\u0652';
        }

        static bool IsRtl(char c)
        {
            return !char.IsDigit(c) && (c >= 0x600 && c <= 0x6FF || c >= 0xFB50);
        }

        static bool IsLtr(char c)
        {
            return char.IsDigit(c) || char.IsLetter(c) && !IsRtl(c);
        }

        public static string FixLine(string line)
        {
            List<string> units = new List<string>();
            char prev = ' ';
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (IsMark(c))
                {
                    if (showTashkeel)
                    {
                        AddMark(units, c);
                    }
                    continue;
                }
                int j = i + 1;
                while (j < line.Length && IsMark(line[j]))
                {
                    j++;
                }
                char next = j < line.Length ? line[j] : ' ';
                int n = Count(c);
                // prev is the last base letter, with marks skipped. It starts as a space, so the
                // first letter never joins backwards.
                bool joinPrev = n > 1 && Count(prev) == 4;
                if (c == '\u0644' && Alefs.IndexOf(next) >= 0)
                {
                    // Ligatures come in isolated/final pairs from U+FEF5, one pair per alef in
                    // Alefs order. Lam then U+0627 after a joining letter gives 0xFEF5 + 2 * 3 + 1
                    // = 0xFEFC.
                    units.Add(((char)(0xFEF5 + 2 * Alefs.IndexOf(next) + (joinPrev ? 1 : 0))).ToString());
                    for (int k = i + 1; k < j && showTashkeel; k++)
                    {
                        AddMark(units, line[k]);
                    }
                    // The alef is used up together with the lam, and prev becomes the alef so the
                    // next letter joins as if it follows the alef.
                    c = next;
                    i = j;
                }
                else if (n > 0 && c != '\u0640')
                {
                    int code = 0xFE80;
                    for (int k = 0x621; k < c; k++)
                    {
                        code += Counts[k - 0x621] - '0';
                    }
                    bool joinNext = n == 4 && Count(next) > 1;
                    // Offset 0 is isolated, 1 final, 2 initial and 3 medial. A letter joins
                    // forward only when it has four forms and the next letter has at least two.
                    units.Add(((char)(code + (joinPrev ? (joinNext ? 3 : 1) : (joinNext ? 2 : 0)))).ToString());
                }
                else if (useHinduNumbers && c >= '0' && c <= '9')
                {
                    units.Add(((char)(c - '0' + 0x660)).ToString());
                }
                else
                {
                    units.Add(c.ToString());
                }
                prev = c;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = units.Count - 1; i >= 0; i--)
            {
                if (!IsLtr(units[i][0]))
                {
                    sb.Append(units[i]);
                    continue;
                }
                int start = i;
                // Scans back to the start of the left-to-right run and stops at the first
                // right-to-left unit; neutral units between run members stay inside the run. Units
                // [beh, space, a, b] come out as "ab", then space, then beh.
                for (int m = i - 1; m >= 0 && !IsRtl(units[m][0]); m--)
                {
                    if (IsLtr(units[m][0]))
                    {
                        start = m;
                    }
                }
                for (int m = start; m <= i; m++)
                {
                    sb.Append(units[m]);
                }
                i = start;
            }
            return sb.ToString();
        }

        /// <summary>
        /// When combining is off, or there is no unit yet, the mark becomes a unit of its own and
        /// is reversed like a letter.
        /// </summary>
        static void AddMark(List<string> units, char mark)
        {
            if (combineTashkeel && units.Count > 0)
            {
                units[units.Count - 1] += mark;
            }
            else
            {
                units.Add(mark.ToString());
            }
        }
    }
}
