/*
 * Entry point of the command-line tool. Main runs a few name-format self-checks, joins all
 * arguments into one string, parses it with CmdLine and runs the header lint samples. It then acts
 * on each recognised argument in turn: "precompile" with "project" and "output" options builds a
 * combined script through Precompiler.Compile, "showdir" prints the working directory, and
 * "template" with a "file" option expands a template through JassTemplate. Several of these can
 * run in one call. Precompile here is a simpler joiner that concatenates the listed files without
 * type injection.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace JassTool
{
    class Program : ToolBase
    {
        private const int VERSION_MAJOR = 1;
        private const int VERSION_MINOR = 1;

        /// <summary>
        /// Reads the project file as a list of names relative to its folder, appends ".j" to each
        /// and joins every file that exists under a header comment. Missing files are warned about
        /// and skipped, and a read error on one file is logged without stopping. False comes only
        /// from failing to read the project file or to write the output.
        /// </summary>
        static bool Precompile(string projectPath, string outputPath)
        {


            // Validate args
            if (projectPath == string.Empty)
            {
                ToolBase.Log(LogLevel.Error, "Precompile failed. Project path is empty.");
                return false;
            }

            string[] files = new string[0];
            
            try
            {
                files = File.ReadAllLines(projectPath);
            }
            catch (Exception e)
            {
                ToolBase.Log(LogLevel.Error, "Precompile failed to open project path " + projectPath);
                ToolBase.Log(LogLevel.Error, "Exception=\n" + e.ToString());
                return false;
            }
           
            // set the path
            string final_path = string.Empty;
            projectPath = projectPath.Replace('/', '\\');
            int index_of_last_slash = -1;

            index_of_last_slash = projectPath.LastIndexOf('\\');

            // "maps\proj.txt" gives the prefix "maps\"; a bare "proj.txt" gives the current
            // directory plus a backslash.
            if (index_of_last_slash == -1)
            {
                final_path = Directory.GetCurrentDirectory() + "\\";
            }
            else
            {
                final_path = projectPath.Substring(0, index_of_last_slash + 1);
            }

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < files.Length; i++)
            {
                // Set the file path
                files[i] = final_path + files[i] + ".j";

                // Open the file
                if (File.Exists(files[i]) == false)
                {
                    ToolBase.Log(LogLevel.Warn, "Precompile cannot open file " + files[i] + " because it does not exist!");
                    continue;
                }

                try
                {
                    builder.Append("// ______________________________________________\r\n");
                    builder.Append("// " + files[i] + ".j\r\n");
                    builder.Append("// ----------------------------------------------\r\n");
                    builder.Append(File.ReadAllText(files[i]));
                    ToolBase.Log(LogLevel.Info, "Precompiled " + files[i]);
                }
                catch (Exception e)
                {
                    ToolBase.Log(LogLevel.Error, "Precompile failed to open file. Exception thrown! " + e.Message);
                }

            }

            builder.Append("\r\n");

            try
            {
                outputPath = outputPath.Replace('/', '\\');
                index_of_last_slash = outputPath.LastIndexOf('\\');

                // An output name with no folder is placed in the current directory.
                if (index_of_last_slash == -1)
                {
                    outputPath = Directory.GetCurrentDirectory() + "\\" + outputPath;
                }

                File.WriteAllText(outputPath, builder.ToString());
                ToolBase.Log(LogLevel.Info, "Output to " + outputPath);

                if (CmdLine.HasArgOption("precompile", "clipboard"))
                {
                    ToolBase.Log(LogLevel.Info, "Copy to " + builder.Length + " characters to clipboard");
                    Clipboard.SetText(builder.ToString(), TextDataFormat.Text);
                }

            }
            catch (Exception e)
            {
                ToolBase.Log(LogLevel.Error, "Precompile failed to open file for writing. Exception thrown!" + e.Message);
                return false;
            }

            return true;
        }

        static void PrecompileTemplate(string filepath)
        {
            JassTemplate file = new JassTemplate();
            file.Init();
            file.Precompile(filepath);
        }

        /// <summary>
        /// Logs only on a mismatch, so passing checks print nothing.
        /// </summary>
        static void TestFormat(string a, string b)
        {
            string result = FormatUpperCase(a);

            if (result != b)
            {
                ToolBase.Log(LogLevel.Error, "Test failed: " + result + " != " + b);
            }
        }

        /// <summary>
        /// Windows Forms clipboard calls need a single-threaded apartment, and the precompile
        /// clipboard option depends on it.
        /// </summary>
        [STAThread()]
        static void Main(string[] args)
        {
            // Test some strings
            TestFormat("TYPE_ID_Object", "TYPE_ID_OBJECT");
            TestFormat("TYPE_ID_Cmd", "TYPE_ID_CMD");
            TestFormat("TYPE_ID_CmdHandler", "TYPE_ID_CMD_HANDLER");
            TestFormat("TYPE_ID_Thread", "TYPE_ID_THREAD");
            TestFormat("TYPE_ID_ThreadDriver", "TYPE_ID_THREAD_DRIVER");

            // Validate
            if (args.Length == 0)
            {
                ToolBase.Log(LogLevel.Error, "The program requires arguments to run.");
                return;
            }

            // Parse command line.
            string cmd_string = String.Empty;
            // Arguments are joined with no separator because CmdLine.Parse works from the '-', '/'
            // and '=' delimiters. For example "-precompile/project=p.txt/output=o.j" and
            // "-showdir" become "-precompile/project=p.txt/output=o.j-showdir", which parses to
            // "precompile" with two options, then "showdir".
            for (int i = 0; i < args.Length; i++)
            {
                cmd_string += args[i];
            }

            ToolBase.Log(LogLevel.Info, "Version=" + VERSION_MAJOR + "." + VERSION_MINOR);
            ToolBase.Log(LogLevel.Info, "CmdString=" + cmd_string);
            CmdLine.Parse(cmd_string);

            JassSyntaxLint.DoTest();
                        
            if (CmdLine.HasArg("precompile"))
            {
                string projPath = string.Empty;
                string outputPath = string.Empty;
                // Both options are required, and && skips the output lookup when "project" is
                // missing.
                if (CmdLine.GetArgOption("precompile", "project", out projPath) && CmdLine.GetArgOption("precompile", "output", out outputPath))
                {
                    Precompiler.Compile(projPath, outputPath);
                }
                else
                {
                    ToolBase.Log(LogLevel.Info, "Precompile requires project and output path.");
                }
            }

            if (CmdLine.HasArg("showdir"))
            {
                ToolBase.Log(LogLevel.Info, Directory.GetCurrentDirectory());
            }

            if (CmdLine.HasArg("template"))
            {
                string templateFile = string.Empty;
                // Expects "-template/file=<path>"; adding a "-object" argument also produces the
                // List and Object copies.
                if (CmdLine.GetArgOption("template", "file", out templateFile))
                {
                    PrecompileTemplate(templateFile);
                }
                else
                {
                    ToolBase.Log(LogLevel.Info, "Template requires file path /file=<filename>");
                }

            }
        }
    }
}
