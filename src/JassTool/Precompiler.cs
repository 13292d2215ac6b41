/*
 * Builds one combined JASS script from a project file. Compile resolves the project path and
 * drives a Project through a fixed order. Open reads the list of source files and their text, and
 * ParseTypeDeclarations collects DECLARE_TYPE(name, max, listMax) entries from every line.
 * GenerateText then copies each file's raw text to its output text, and InjectTypes inserts
 * type-id constants and a registration function into the file named Object. Finally GetText joins
 * all files under header comments. The result is written to the output path and, when
 * "-precompile/clipboard" was given, also copied to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace JassTool
{
    public class Precompiler : ToolBase
    {
        /// <summary>
        /// One DECLARE_TYPE entry; mTypeIdName is the constant name emitted for it.
        /// </summary>
        private class JassType
        {
            public string mTypeIdName = string.Empty;
            public string mName = string.Empty;
            public int mMaxInstances = 0;
            public int mListMaxInstances = 0;
        }

        /// <summary>
        /// mName is the last path segment, without folder or extension, and is what InjectTypes
        /// compares with "Object". mFullName keeps the folder path for the output header.
        /// </summary>
        private class JassFile
        {
            public string mName = String.Empty;
            public string mFullName = string.Empty;
            public string mRawText = string.Empty;
            public string mGeneratedText = string.Empty;
        }

        private class Project
        {
            public string mPath = string.Empty;
            public string mOutputPath = string.Empty;
            public List<JassFile> mFiles = new List<JassFile>();
            public List<JassType> mTypes = new List<JassType>();

            /// <summary>
            /// Each project line names a source file relative to the project file's folder, written
            /// with '/' or '\' and without ".j". For project "C:\proj\game.txt" and line
            /// "Core/Object", it reads "C:\proj\Core\Object.j" with full name "Core/Object" and
            /// name "Object". Any exception, such as a missing file, is logged and gives false, and
            /// files read before it remain in mFiles.
            /// </summary>
            public bool Open()
            {
                string[] text = null;
                try
                {
                    int indexOfLastSlash = mPath.LastIndexOf('\\');
                    // Folder prefix including its trailing backslash, or empty so that entries
                    // resolve against the current directory.
                    string path = indexOfLastSlash >= 0 ? mPath.Substring(0, indexOfLastSlash + 1) : string.Empty;
                    text = File.ReadAllLines(mPath);

                    foreach (var t in text)
                    {
                        string fullname = t.Replace('\\', '/');
                        string name = string.Empty;
                        int index_of_slash = fullname.LastIndexOf('/');
                        if (index_of_slash >= 0)
                        {
                            name = fullname.Substring(index_of_slash + 1);
                        }
                        else
                        {
                            name = fullname;
                        }

                        JassFile jfile = new JassFile();
                        jfile.mFullName = fullname;
                        jfile.mName = name;
                        jfile.mRawText = File.ReadAllText(path + t.Replace('/', '\\') + ".j");
                        mFiles.Add(jfile);
                    }
                }
                catch (Exception e)
                {
                    ToolBase.Log(LogLevel.Error, e.ToString());
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Expects the text from "DECLARE_TYPE(" to the first ')'. For "DECLARE_TYPE(Thread,
            /// 8191, 100)" the inner text splits on commas into "Thread", "8191" and "100" once all
            /// spaces are removed; fragments past the third are ignored. A missing part or a number
            /// that does not parse as int is logged and the type is skipped, so it gets no id and
            /// later types shift down by one.
            /// </summary>
            public void ParseJassType(string text)
            {
                int start_of_fragments = text.IndexOf('(');
                int end_of_fragments = text.IndexOf(')');

                if (start_of_fragments < 0)
                {
                    ToolBase.Log(LogLevel.Error, "Missing ')' for " + text);
                    return;
                }

                if (end_of_fragments < 0)
                {
                    ToolBase.Log(LogLevel.Error, "Missing ')' for " + text);
                    return;
                }
                string text_block = text.Substring(start_of_fragments + 1, end_of_fragments - start_of_fragments - 1);

                if (string.IsNullOrEmpty(text_block))
                {
                    ToolBase.Log(LogLevel.Error, "Missing content for " + text);
                    return;
                }

                string name = string.Empty;
                string maxinstances = string.Empty;
                string listmaxinstances = string.Empty;

                // Get the argument components
                string[] fragments = text_block.Split(',');

                // Remove white space
                for (int i = 0; i < fragments.Length; i++)
                {
                    fragments[i] = fragments[i].Replace(" ", "");
                }

                if (fragments.Length >= 1)
                {
                    name = fragments[0];
                }

                if (fragments.Length >= 2)
                {
                    maxinstances = fragments[1];
                }

                if (fragments.Length >= 3)
                {
                    listmaxinstances = fragments[2];
                }

                // Check for errors
                if (name == string.Empty)
                {
                    ToolBase.Log(LogLevel.Error, "Missing name for DECLARE_TYPE: " + text);
                    return;
                }

                if (maxinstances == string.Empty)
                {
                    ToolBase.Log(LogLevel.Error, "Missing MaxInstances for DECLARE_TYPE: " + text);
                    return;
                }

                if (listmaxinstances == string.Empty)
                {
                    ToolBase.Log(LogLevel.Error, "Missing ListMaxInstances for DECLARE_TYPE: " + text);
                    return;
                }

                // Make the JassType
                JassType jtype = new JassType();
                jtype.mName = name;
                // Main's self-test expects FormatUpperCase to turn "TYPE_ID_Thread" into
                // "TYPE_ID_THREAD" and "TYPE_ID_CmdHandler" into "TYPE_ID_CMD_HANDLER".
                jtype.mTypeIdName = FormatUpperCase("TYPE_ID_" + name);

                // TryParse writes straight into the field; the type is added only if both numbers
                // parse.
                if (int.TryParse(maxinstances, out jtype.mMaxInstances) == false)
                {
                    ToolBase.Log(LogLevel.Error, "MaxInstances expects unsigned integer. " + text);
                    return;
                }

                if (int.TryParse(listmaxinstances, out jtype.mListMaxInstances) == false)
                {
                    ToolBase.Log(LogLevel.Error, "ListMaxInstances expects unsigned integer. " + text);
                    return;
                }

                // List order fixes the numeric ids in InjectTypes: files in project order, then
                // lines, then position within a line.
                mTypes.Add(jtype);

            }

            /// <summary>
            /// Reads mRawText and fills mTypes, which InjectTypes needs, so it must run before
            /// InjectTypes. Lines come from splitting on '\n' only, so a trailing '\r' may remain.
            /// line_count restarts at 1 for each file.
            /// </summary>
            public void ParseTypeDeclarations()
            {
                string linePattern = "DECLARE_TYPE(";
                int index = 0;

                string found_str;

                // line detection
                int line_count = 0;

                for (int i = 0; i < mFiles.Count; i++)
                {
                    line_count = 0;

                    string file_str = mFiles[i].mRawText;
                    string[] lines = file_str.Split('\n');
                    foreach (var line in lines)
                    {
                        index = 0;
                        line_count++;

                        // look for block content
                        for (int k = 0; k < line.Length; k++)
                        {
                            // index counts how many pattern characters have matched in a row, and
                            // any mismatch resets it to 0.
                            if (line[k] == linePattern[index])
                            {
                                index++;
                            }
                            else
                            {
                                index = 0;
                            }

                            // if we match the whole string
                            if (index == linePattern.Length)
                            {
                                // Do some extra validation - make sure the pattern contains ')' and is on the same line.
                                for (int j = k; j < line.Length; j++)
                                {
                                    char ch = line[j];

                                    if (ch == ')')
                                    {
                                        found_str = line.Substring(k - index + 1, (j - (k - index + 1)) + 1);
                                        k = j;
                                        ParseJassType(found_str);
                                        break;
                                    }
                                    else if (ch == '\n')
                                    {
                                        ToolBase.Log(LogLevel.Error, "Missing ) For DEFINE_TYPE in file=" + mFiles[i].mName + " : line " + line_count);
                                        k = j;
                                        break;
                                    }
                                }
                                index = 0;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Must run before InjectTypes, which edits mGeneratedText; running it afterwards would
            /// discard the injected text.
            /// </summary>
            public void GenerateText()
            {
                // copy raw text to generated text
                for (int i = 0; i < mFiles.Count; i++)
                {
                    mFiles[i].mGeneratedText = mFiles[i].mRawText;
                }
            }

            /// <summary>
            /// Uses the first file whose name is exactly "Object" and places the generated block
            /// directly before the first "function Object_PreInit", so that function and everything
            /// after it follow the block. A missing file or signature is logged and leaves all text
            /// unchanged.
            /// </summary>
            public void InjectTypes()
            {
                // Find the object file
                JassFile file = null;
                for (int i = 0; i < mFiles.Count; i++)
                {
                    if (mFiles[i].mName == "Object")
                    {
                        file = mFiles[i];
                        break;
                    }
                }

                if (file == null)
                {
                    ToolBase.Log(LogLevel.Warn, "Failed to inject objects: Missing file Object.j");
                    return;
                }

                // hook into the last function
                string harvested_part_a = string.Empty;
                string harvested_part_b = string.Empty;

                int index = file.mGeneratedText.IndexOf("function Object_PreInit");
                if (index < 0)
                {
                    ToolBase.Log(LogLevel.Error, "Failed to inject objects: Missing function signature 'function Object_PreInit'");
                    return;
                }

                harvested_part_a = file.mGeneratedText.Substring(0, index);
                harvested_part_b = file.mGeneratedText.Substring(index);

                StringBuilder builder = new StringBuilder();
                builder.Append("\r\nglobals\r\n");
                // Ids follow mTypes order: with Object and then Thread declared, TYPE_ID_OBJECT =
                // 0, TYPE_ID_THREAD = 1 and TYPE_ID_MAX = 2.
                for(int i = 0; i < mTypes.Count; i++)
                {
                    builder.Append("    constant integer ").Append(mTypes[i].mTypeIdName).Append(" = ").Append(i).Append("\r\n");
                }

                builder.Append("    constant integer TYPE_ID_MAX = ").Append(mTypes.Count).Append("\r\n");
                builder.Append("endglobals\r\n\r\n");

                builder.Append("function Object_RegisterTypes takes nothing returns nothing\r\n");
                // Emits one registration call per type, e.g. call
                // ps_Object_RegisterType(TYPE_ID_THREAD, "Thread", 8191, 100).
                for (int i = 0; i < mTypes.Count; i++)
                {
                    builder.Append("    call ps_Object_RegisterType(").Append(mTypes[i].mTypeIdName).Append(", \"").Append(mTypes[i].mName).Append("\", ").Append(mTypes[i].mMaxInstances).Append(", ").Append(mTypes[i].mListMaxInstances).Append(")\r\n");
                }
                builder.Append("endfunction\r\n\r\n");

                file.mGeneratedText = harvested_part_a + builder.ToString() + harvested_part_b;
            }

            /// <summary>
            /// Reads mGeneratedText, which stays empty unless GenerateText ran. Files appear in
            /// project order, each preceded by a three-line header showing its full name.
            /// </summary>
            public string GetText()
            {
                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < mFiles.Count; i++)
                {
                    builder.Append("// ______________________________________________\r\n");
                    builder.Append("// " + mFiles[i].mFullName + "\r\n");
                    builder.Append("// ----------------------------------------------\r\n");
                    builder.Append(mFiles[i].mGeneratedText);
                }

                return builder.ToString();
            }

        }

        /// <summary>
        /// Returns false only for an empty path, a failed Open, or a failed write or clipboard
        /// copy. DECLARE_TYPE errors and a failed injection are only logged and still return true.
        /// </summary>
        public static bool Compile(string projectPath, string outputPath)
        {
            // Validate args
            if (projectPath == string.Empty)
            {
                ToolBase.Log(LogLevel.Error, "Precompile failed. Project path is empty.");
                return false;
            }

            // set the path
            string final_path = string.Empty;
            // A bare file name with no backslash after the '/' replacement is taken from the
            // current directory; a path with a separator is used as given.
            projectPath = projectPath.Replace('/', '\\');
            int index_of_last_slash = -1;

            index_of_last_slash = projectPath.LastIndexOf('\\');

            if (index_of_last_slash == -1)
            {
                final_path = Directory.GetCurrentDirectory() + "\\" + projectPath;
            }
            else
            {
                final_path = projectPath;
            }

            Project proj = new Project();
            proj.mPath = final_path;

            if (proj.Open() == false)
            {
                ToolBase.Log(LogLevel.Error, "Failed to open project path " + projectPath);
                return false;
            }

            proj.ParseTypeDeclarations();
            proj.GenerateText();
            proj.InjectTypes();

            try
            {
                string text = proj.GetText();
                // A relative outputPath resolves against the current directory.
                File.WriteAllText(outputPath, text);

                // Clipboard.SetText needs an STA thread, which Main provides with [STAThread]. The
                // file is already written at this point, so a clipboard failure returns false with
                // the output in place.
                if (CmdLine.HasArgOption("precompile", "clipboard"))
                {
                    Clipboard.SetText(text, TextDataFormat.Text);
                }
            }
            catch (Exception e)
            {
                ToolBase.Log(LogLevel.Error, "Precompile failed to write the output. Exception thrown! " + e.Message);
                return false;
            }

            return true;
        }
    }
}
