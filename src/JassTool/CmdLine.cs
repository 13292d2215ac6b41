/*
 * Splits one command string into named arguments, each with a list of option/value pairs, and
 * answers queries about them. Parse makes a single pass with a small state machine: '-' starts an
 * argument name, '/' starts an option, '=' starts that option's value, and a double quote turns
 * these three characters into plain text until the next quote. The results live in static fields,
 * so each Parse replaces what HasArg, HasArgOption and GetArgOption see, and those queries only
 * have data once Parse has run. For example "-template/file=a.j" yields argument "template" with
 * option "file" set to "a.j".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JassTool
{
    public static class CmdLine
    {
        /// <summary>
        /// Marks "no index found" for the trailing-space trim in Parse.
        /// </summary>
        const int INVALID = -1;

        /// <summary>
        /// Parse results shared across the process; cleared and rebuilt by each Parse call.
        /// </summary>
        static List<CmdArg> mArgs = new List<CmdArg>();
        /// <summary>
        /// Raw text from the last Parse call, returned unchanged by GetCmdString.
        /// </summary>
        static string mCmdString = String.Empty;


        static bool Valid(int v)
        {
            return v != INVALID;
        }

        static bool Invalid(int v)
        {
            return v == INVALID;
        }

        /// <summary>
        /// start marks where the current token began, just after the last delimiter. state records
        /// which delimiter opened it: 0 before any '-', 1 after '-', 2 after '/', 3 after '='. Each
        /// delimiter first closes the pending token according to the old state, then sets start and
        /// state for the next token. Text before the first '-' is dropped, and quote characters
        /// stay inside the extracted text.
        /// </summary>
        public static void Parse(string str)
        {
            mCmdString = str;
            mArgs.Clear();

            int start = 0;
            int state = 0;

            CmdArg arg = new CmdArg();
            CmdSubOption opts = new CmdSubOption();

            bool text_block = false;

            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];
                // Flips on every quote, so an unmatched quote leaves the rest of the string
                // without delimiters.
                if (ch == '"') // "
                {
                    text_block = !text_block;
                }
                else if (ch == '-' && text_block == false)
                {
                    // A '/' option with no '=' ends here and is stored with an empty value. For
                    // example, "-precompile/clipboard-showdir" gives "precompile" the option
                    // "clipboard" before "showdir" starts.
                    if (state == 2)
                    {
                        string option = str.Substring(start, i - start);
                        option = option.Replace(" ", "");
                        opts.option = option;

                        arg.subOptions.Add(opts);
                        mArgs.Add(arg);

                        arg = new CmdArg();
                        opts = new CmdSubOption();
                    }
                    else if (state == 3)
                    {
                        string value = str.Substring(start, i - start);
                        int index = INVALID;

                        // trim trailing spaces from the value
                        for (int j = value.Length - 1; Valid(j); j--)
                        {
                            if (value[j] != ' ')
                            {
                                index = j + 1;
                                break;
                            }
                        }

                        opts.value = value.Substring(0, index);
                        arg.subOptions.Add(opts);
                        mArgs.Add(arg);

                        arg = new CmdArg();
                        opts = new CmdSubOption();

                    }
                    else if (state == 1)
                    {
                        string name = str.Substring(start, i - start);
                        arg.name = name.Replace(" ", "");
                        mArgs.Add(arg);
                        arg = new CmdArg();
                    }
                    start = i + 1;
                    state = 1;
                }
                else if (ch == '/' && text_block == false)
                {
                    string name = str.Substring(start, i - start);
                    name = name.Replace(" ", "");

                    // In state 1 the text since '-' becomes the argument name. The argument itself
                    // is not stored until a later '-' or the end of the string.
                    if (state == 1)
                    {
                        arg.name = name;
                    }
                    else if (state == 3)
                    {
                        // A value ended by '/' has every space removed, unlike a value ended by
                        // '-', which only loses trailing spaces. A fresh option then begins.
                        opts.value = name;
                        arg.subOptions.Add(opts);
                        opts = new CmdSubOption();
                    }
                    else if (state == 2)
                    {
                        opts.option = name;
                        // Skips the empty option that two '/' in a row would produce.
                        if (opts.option != string.Empty || opts.value != String.Empty)
                        {
                            arg.subOptions.Add(opts);
                        }
                        opts = new CmdSubOption();
                    }

                    start = i + 1;
                    state = 2;
                }
                else if (ch == '=' && text_block == false)
                {
                    // Option name between '/' and '='; unlike the other tokens, its spaces are
                    // kept.
                    string option = str.Substring(start, i - start);
                    opts.option = option;
                    start = i + 1;
                    state = 3;
                }

                // Runs on the last character after that character's delimiter handling above, so a
                // string ending in a delimiter leaves an empty last token. The pending argument is
                // always stored here, even with an empty name when no '-' appeared.
                if (i == str.Length - 1)
                {
                    string last = str.Substring(start);

                    if (state == 1)
                    {
                        arg.name = last;
                    }
                    else if (state == 2)
                    {
                        opts.option = last;
                    }
                    else if (state == 3)
                    {
                        opts.value = last;
                    }

                    // Stores the pending option only if it received a name or a value.
                    if (opts.value != string.Empty || opts.option != string.Empty)
                    {
                        arg.subOptions.Add(opts);
                    }

                    mArgs.Add(arg);
                }
            }
        }

        public static string GetCmdString()
        {
            return mCmdString;
        }

        /// <summary>
        /// True if any parsed argument has exactly this name, compared case-sensitively; false
        /// before any Parse.
        /// </summary>
        public static bool HasArg(string arg)
        {
            try
            {
                return mArgs.Exists(x => x.name == arg);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks only at the first argument with the given name, so options on a repeated argument
        /// of the same name are not seen.
        /// </summary>
        public static bool HasArgOption(string arg, string option)
        {
            try
            {
                CmdArg cmd_arg = mArgs.FirstOrDefault(x => x.name == arg);
                if (cmd_arg != null && cmd_arg.name == arg)
                {
                    return cmd_arg.subOptions.Exists(x => x.option == option);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// On success, value is the first matching option's value, which is empty for an option
        /// given without '='. On false, value stays empty.
        /// </summary>
        public static bool GetArgOption(string arg, string option, out string value)
        {
            value = String.Empty;
            try
            {
                CmdArg cmd_arg = mArgs.FirstOrDefault(x => x.name == arg);
                if (cmd_arg != null && cmd_arg.name == arg)
                {
                    CmdSubOption opt = cmd_arg.subOptions.FirstOrDefault(x => x.option == option);
                    if (opt != null && opt.option == option)
                    {
                        value = opt.value;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Fields start as empty strings because Parse and the queries compare them with
        /// String.Empty.
        /// </summary>
        class CmdSubOption
        {
            public string option = String.Empty;
            public string value = String.Empty;
        }

        class CmdArg
        {
            public string name = String.Empty;
            public List<CmdSubOption> subOptions = new List<CmdSubOption>();
        }
    }

}
