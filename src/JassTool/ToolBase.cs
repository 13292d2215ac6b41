/*
 * Static helpers that turn camel-case names into upper case with underscores between words, and
 * write console messages tagged with a severity level.
 */
using System;
using System.Windows.Forms;

namespace JassTool
{
    public class ToolBase
    {
        public const int LOG_INFO = 0;
        public const int LOG_WARNING = 1;
        public const int LOG_ERROR = 2;

        public static string FormatUpperCase(string str)
        {
            string res = string.Empty;
            // Holds the case of the last letter seen, and non-letters leave it unchanged, so
            // "myVarName" becomes "MY_VAR_NAME" while a run like "ABC" gets no underscores.
            bool lastCharCaseUpper = false;

            for (int i = 0; i < str.Length; i++)
            {
                Char ch = str[i];

                if (Char.IsLetter(ch))
                {
                    bool currentCharCaseUpper = Char.IsUpper(ch);
                    if (currentCharCaseUpper != lastCharCaseUpper)
                    {
                        // Adds an underscore only where lower case turns to upper case, and never
                        // before the first character.
                        if (currentCharCaseUpper && i > 0)
                            res += "_";
                        lastCharCaseUpper = currentCharCaseUpper;
                    }
                }

                res += Char.ToUpper(ch);
            }

            return res;
        }

        public static void Log(int level, object msg)
        {
            string text = string.Empty;
            // A level other than the three constants leaves the prefix empty.
            switch (level)
            {
                case LOG_INFO: text = "[Info]:"; break;
                case LOG_WARNING: text = "[Warning]:"; break;
                case LOG_ERROR: text = "[Error]:"; break;
            }
            Console.WriteLine(text + msg.ToString());
        }
    }
}
