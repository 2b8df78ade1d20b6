using UnityEngine;


namespace ArabicSupport
{
    /// <summary>
    /// Converts Arabic letters to isolate format and converts Arabic text to right-to-left text.
    /// </summary>
    public class ArabicFixer
    {
		
        /// <summary>
        /// Fixing Arabic Text to be able to draw it in textbox.
        /// </summary>
        /// <param name="str">Arabic text.</param>
        public static string Fix(string str)
        {
            return Fix(str, false, true);
        }

		
        /// <summary>
        /// Fixing Arabic Text to be able to draw it in textbox.
        /// </summary>
        /// <param name="str">Arabic text</param>
        /// <param name="rtl">if "false" .. will detect if text is RTL</param>
        /// <returns></returns>
        public static string Fix(string str, bool rtl)
        {
            // rtl true shapes the whole string; false splits on spaces and keeps Latin words
            // unchanged.
            if (rtl)
                return Fix(str);

            string[] lngLines = str.Split(' ');

            string fixedData = string.Empty;
            string ltrData = string.Empty;

            foreach (string s in lngLines)
            {
                // A word counts as Latin when its middle character is a letter that has a lower
                // case form after lowering; other runs are shaped together.
                if (s.Length > 0 && char.IsLower(s.ToLower()[s.Length / 2]))
                {
                    fixedData += Fix(ltrData) + s + " ";
                    ltrData = string.Empty;
                }
                else
                    ltrData += s + " ";
            }
            if (ltrData != string.Empty)
                fixedData += Fix(ltrData);

            return fixedData;
        }

        /// <summary>
        /// Fixing Arabic Text to be able to draw it in textbox.
        /// </summary>
        /// <param name="str">Arabic text</param>
        /// <param name="showTashkeel">true if you want to show Tashkeel</param>
        /// <param name="useHinduNumbers">true if you want to use Hindu Numbers</param>
        /// <returns>Arabic string to be able to draw it in textbox</returns>
        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            // Static flags on ArabicFixerTool, so they persist into later calls.
            ArabicFixerTool.showTashkeel = showTashkeel;
            ArabicFixerTool.useHinduNumbers = useHinduNumbers;
            // Normalises \r\n and bare \n so each line is shaped on its own.
            if (str.Contains("\n"))
                str = str.Replace("\r\n", "\n").Replace("\n", System.Environment.NewLine);
            if (str.Contains(System.Environment.NewLine))
            {
                string[] stringSeparators = new string[] { System.Environment.NewLine };
                string[] parts = str.Split(stringSeparators, System.StringSplitOptions.None);

                if (parts.Length == 0)
                    return ArabicFixerTool.FixLine(str);
                if (parts.Length == 1)
                    return ArabicFixerTool.FixLine(str);
                string result = ArabicFixerTool.FixLine(parts[0]);
                if (parts.Length > 1)
                    for (int i = 1; i < parts.Length; i++)
                        result += System.Environment.NewLine + ArabicFixerTool.FixLine(parts[i]);
                return result;
            }
            else
                return ArabicFixerTool.FixLine(str);
        }
    
		
        /// <summary>
        /// Fixing Arabic Text to be able to draw it in textbox.
        /// </summary>
        /// <param name="str">Arabic text</param>
        /// <param name="showTashkeel">true if you want to show Tashkeel</param>
        /// <param name="combineTashkeel">change position of letter of Tashkeel</param>
        /// <param name="useHinduNumbers">true if you want to use Hindu Numbers</param>
        /// <returns>Arabic string to be able to draw it in textbox</returns>
        public static string Fix(string str, bool showTashkeel, bool combineTashkeel, bool useHinduNumbers)
        {
            // Also persists as a static setting for later calls.
            ArabicFixerTool.combineTashkeel = combineTashkeel;
            return Fix(str, showTashkeel, useHinduNumbers);
        }
    }
}
