/*
 * Checks whether one line is a well-formed JASS function header of the form "function name takes
 * type name ... returns type", logging errors through ToolBase.Log and returning false on failure.
 * The line is split into space-separated tokens. Keywords and known type names are looked up in
 * two static lists that are filled lazily on first use. Argument tokens are paired as type then
 * name, and each pair is checked for a known type and a unique name. Only the seven type names
 * listed here count as types, and DoTest runs the check on three sample headers.
 */
using System;
using System.Collections.Generic;

namespace JassTool
{
    class JassSyntaxLint : ToolBase
    {
        public static readonly string KW_FUNCTION = "function";
        public static readonly string KW_TAKES = "takes";
        public static readonly string KW_RETURNS = "returns";
        public static readonly string KW_NOTHING = "nothing";
        public static readonly string KWT_INTEGER = "integer";
        public static readonly string KWT_REAL = "real";
        public static readonly string KWT_BOOLEAN = "boolean";
        public static readonly string KWT_STRING = "string";
        public static readonly string KWT_HASHTABLE = "hashtable";
        public static readonly string KWT_UNIT = "unit";
        public static readonly string KWT_TRIGGER = "trigger";

        /// <summary>
        /// sKeywords holds the four keywords and, after InitKeywords, every type name too;
        /// sTypeNames holds only the types.
        /// </summary>
        public static List<string> sKeywords = new List<string>();
        public static List<string> sTypeNames = new List<string>();

        /// <summary>
        /// Lets InitKeywords fill the lists once; without this guard each lookup would append
        /// duplicates.
        /// </summary>
        private static bool sKeywordsInitialized = false;

        private struct ArgPair
        {
            public string type;
            public string name;

            /// <summary>
            /// Sets both fields to "" because the checks compare them with string.Empty, while a
            /// default struct would hold null. Definite assignment also requires both fields to be
            /// set before the local is returned.
            /// </summary>
            public static ArgPair Create()
            {
                ArgPair argpair;
                argpair.type = "";
                argpair.name = "";
                return argpair;
            }
        }

        private class FunctionInfo
        {
            int startLine;
            int endLine;
            string name;
            List<ArgPair> arguments;
            string returnType;
        }

        private struct LocalVariable
        {
            public string name;
            public string typeName;
            public bool isHandleType;
        }

        /// <summary>
        /// Called at the start of each lookup method, so the lists need no separate setup call.
        /// </summary>
        static void InitKeywords()
        {
            if (sKeywordsInitialized)
                return;

            sKeywords.Add(KW_FUNCTION);
            sKeywords.Add(KW_TAKES);
            sKeywords.Add(KW_RETURNS);
            sKeywords.Add(KW_NOTHING);

            sTypeNames.Add(KWT_INTEGER);
            sTypeNames.Add(KWT_REAL);
            sTypeNames.Add(KWT_BOOLEAN);
            sTypeNames.Add(KWT_STRING);
            sTypeNames.Add(KWT_HASHTABLE);
            sTypeNames.Add(KWT_UNIT);
            sTypeNames.Add(KWT_TRIGGER);

            sKeywords.AddRange(sTypeNames);

            sKeywordsInitialized = true;
        }
         
        /// <summary>
        /// Returns the matching keyword or type name, or String.Empty when str is neither; callers
        /// treat a non-empty result as a reserved word.
        /// </summary>
        public static string GetKeyword(string str)
        {
            InitKeywords();

            for (int i = 0; i < sKeywords.Count; i++)
            {
                if (sKeywords[i] == str)
                    return sKeywords[i];
            }

            return String.Empty;
        }

        public static bool IsTypeName(string str)
        {
            InitKeywords();

            for (int i = 0; i < sTypeNames.Count; i++)
            {
                if (sTypeNames[i] == str)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Only the space character counts as white space here, so a tab token is kept.
        /// </summary>
        public static bool IsWhiteSpaceOrEmpty(string str)
        {
            if (str == String.Empty)
                return true;

            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] != ' ')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Splits only on single spaces and drops the empty pieces left by runs of spaces, so
        /// commas stay attached: "hashtable self, string vk" gives "hashtable", "self,", "string",
        /// "vk".
        /// </summary>
        public static List<string> Tokenize(string str)
        {
            List<string> strings = new List<string>(str.Split(' '));
            for (int i = strings.Count - 1; i >= 0; i--)
            {
                if (IsWhiteSpaceOrEmpty(strings[i]))
                {
                    strings.RemoveAt(i);
                }
            }
            return strings;
        }

        /// <summary>
        /// Returns false when the index is past the end, so callers need no separate length check.
        /// </summary>
        public static bool CheckToken(List<string> tokens, int index, string arg) 
        {
            if (tokens.Count <= index)
                return false;

            if (tokens[index] != arg)
                return false;

            return true;
        }

        public static bool CheckFunctionDefinition(string line, int lineNumber)
        {
            List<string> tokens = Tokenize(line);

            if (!CheckToken(tokens, 0, KW_FUNCTION))
            {
                ToolBase.Log(LogLevel.Error, "Missing keyword " + KW_FUNCTION + " at line " + lineNumber);
                return false;
            }

            if (tokens.Count < 2)
            {
                ToolBase.Log(LogLevel.Error, "Missing function name at line " + lineNumber);
                return false;
            }

            // Rejects a name that is any keyword or type. For " function takes hashtable ..."
            // tokens[1] is "takes", so this error is logged.
            string function_name = GetKeyword(tokens[1]);
            if (function_name != string.Empty)
            {
                ToolBase.Log(LogLevel.Error, "Invalid function name \"" + function_name + "\" is already used for a type. Line " + lineNumber);
                return false;
            }

            if (!CheckToken(tokens, 2, KW_TAKES))
            {
                ToolBase.Log(LogLevel.Error, "Missing keyword " + KW_TAKES + " at line " + lineNumber);
                return false;
            }

            List <ArgPair> args = new List<ArgPair>();
            ArgPair argpair = ArgPair.Create();
            
            // Arguments start at token 3, right after "takes". If "returns" is found, args_end
            // ends at its index; otherwise it moves one past each token that is not "nothing".
            int index = 3;      // token index
            int args_end = index;   // arg end index

            // Tokens alternate type then name, and each completed pair is stored before a fresh
            // one starts. "nothing" tokens are skipped, so "takes nothing returns nothing" has no
            // arguments and breaks with args_end at 4.
            for (int i = index; i < tokens.Count; i++)
            {
                if (tokens[i] == KW_RETURNS)
                {
                    args_end = i;
                    break;
                }

                if (tokens[i] == KW_NOTHING)
                {
                    continue;
                }

                if (argpair.type == string.Empty)
                {
                    argpair.type = tokens[i];
                }
                else if (argpair.name == string.Empty)
                {
                    argpair.name = tokens[i];

                    args.Add(argpair);
                    argpair = ArgPair.Create();
                }

                args_end++;
            }

            // args_end stays at 3 when "returns" comes right after "takes", or when nothing but
            // "nothing" tokens follow "takes". Both cases are reported as a missing "returns".
            if (index == args_end)
            {
                ToolBase.Log(LogLevel.Error, "Missing keyword " + KW_RETURNS + " at line " + lineNumber);
                return false;
            }
            else if (argpair.type != string.Empty)
            {
                if (IsTypeName(argpair.type))
                {
                    ToolBase.Log(LogLevel.Error, "Argument type " + argpair.type + "(" + (args.Count + 1) + ") in function " + tokens[1] + " is missing a name, at line " + lineNumber);
                }
                else
                {
                    ToolBase.Log(LogLevel.Error, "Argument " + argpair.type + "(" + (args.Count + 1) + ") in function " + tokens[1] + " is missing type, at line " + lineNumber);
                }
                return false;
            }
            else
            {
                // Every pair is checked and each error logged before returning. Positions in these
                // messages are i, counting from 0.
                bool has_error = false;
                List<string> names = new List<string>();
                for (int i = 0; i < args.Count; i++)
                {
                    argpair = args[i];
                    if (names.Contains(argpair.name))
                    {
                        has_error = true;
                        ToolBase.Log(LogLevel.Error, "Argument type " + argpair.type + "(" + i + ") in function " + tokens[1] + " is using a name that has already been declared, line " + lineNumber);
                    }
                    else
                    {
                        names.Add(argpair.name);
                    }
                    
                    if (IsTypeName(argpair.type) == false)
                    {
                        has_error = true;
                        ToolBase.Log(LogLevel.Error, "Argument " + argpair.name + "(" + i + ") in function " + tokens[1] + " has an incorrect type name " + argpair.type + ", line " + lineNumber);
                    }
                }

                if (has_error)
                    return false;

                // When "returns" was found, the return type is the token right after it, and a
                // header that ends there fails.
                if (tokens.Count <= (args_end + 1))
                {
                    ToolBase.Log(LogLevel.Error, "Function " + tokens[1] + " is missing return type, at line " + lineNumber);
                    return false;
                }

                string ret_type = tokens[args_end + 1];
                // "nothing" is accepted as a return type even though it is not in sTypeNames.
                if (IsTypeName(ret_type) == false && ret_type != KW_NOTHING)
                {
                    ToolBase.Log(LogLevel.Error, "Function " + tokens[1] + " has an invalid return type " + ret_type + ", at line " + lineNumber);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// In the first header, the pairs are (hashtable, "self,") and (string, vk), "returns" sits
        /// at index 7 and "integer" is a type, so it passes. The second fails on its name and the
        /// third on the leftover "vk". All three use line number 0.
        /// </summary>
        public static void DoTest()
        {
            if (CheckFunctionDefinition(" function ps_Object_VK2I takes hashtable self, string vk returns integer", 0))
            {
                ToolBase.Log(LogLevel.Info, "Compiled function ps_Object_VK2I.");
            }

            if (CheckFunctionDefinition(" function takes hashtable self, string vk returns integer", 0))
            {
                ToolBase.Log(LogLevel.Info, "Compiled function ps_Object_VK2I.");
            }

            if (CheckFunctionDefinition(" function ps_Object_VK2I takes self, string vk returns integer", 0))
            {
                ToolBase.Log(LogLevel.Info, "Compiled function ps_Object_VK2I.");
            }
        }
    }
}
