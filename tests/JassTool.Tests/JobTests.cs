/*
 * End-to-end tests that run the tool's entry point as a command line would, then check its console
 * log and the files it writes. ToolRun gives each test its own temporary folder as the current
 * directory and captures Console.Out around each run. JobTests covers start-up output,
 * precompiling with type injection, copying to the clipboard, template expansion and printing the
 * directory. The current directory and Console.Out are shared by the whole process, so parallel
 * test runs are switched off.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JassTool.Tests
{
    // Runs Program.Main as the tool does, in a fresh temp folder made the current directory.
    public abstract class ToolRun : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each folder unique, and xUnit builds a new class instance
        /// for each test, so every test starts with an empty folder.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "jasstool-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor switches folders, so that Dispose can put it back.
        /// </summary>
        readonly string mOldDir = Directory.GetCurrentDirectory();

        protected ToolRun()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
        }

        public void Dispose()
        {
            // The old folder is made current first, because the temp folder may not be deletable
            // while it is the current directory; the recursive delete then removes everything the
            // test wrote.
            Directory.SetCurrentDirectory(mOldDir);
            Directory.Delete(Dir, true);
        }

        protected void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(Dir, name), text);
        }

        protected string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Dir, name));
        }

        protected static string Run(params string[] args)
        {
            // Main is private and static, so it is reached through reflection; args is wrapped in
            // an object array so it arrives as the single string[] parameter instead of being
            // spread out as the parameter list.
            return Capture(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }));
        }

        protected static string Capture(Action action)
        {
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so that a throwing action does not leave later output going
                // into this writer.
                Console.SetOut(oldOut);
            }
            // Line endings are folded to \n so the expected strings in the tests can use plain \n.
            return output.ToString().Replace("\r\n", "\n");
        }

        /// <summary>
        /// The smallest Object.j that injection accepts: one DECLARE_TYPE and the Object_PreInit
        /// function that the generated code is placed before.
        /// </summary>
        protected const string ObjectFile = "DECLARE_TYPE(Zed, 1, 2)\nfunction Object_PreInit takes nothing returns nothing\nendfunction\n";
    }

    public class JobTests : ToolRun
    {
        [Fact]
        public void StartPrintsVersionAndSelfChecks()
        {
            // Any arguments bring the version line, the command string (the arguments joined with
            // no separator) and the built-in check of ps_Object_VK2I with its logged lines.
            Assert.Equal("[Info]:Version=1.1\n[Info]:CmdString=-nothing/a=b\n" +
                "[Info]:Compiled function ps_Object_VK2I.\n" +
                "[Error]:Invalid function name \"takes\" is already used for a type. Line 0\n" +
                "[Error]:Argument vk(2) in function ps_Object_VK2I is missing type, at line 0\n", Run("-nothing", "/a=b"));
            // With no arguments, only this error line is printed and none of the start-up lines
            // appear.
            Assert.Equal("[Error]:The program requires arguments to run.\n", Run());
        }

        [Fact]
        public void PrecompileInjectsTypesIntoObject()
        {
            Write("project.txt", "Object\nCmd\n");
            Write("Object.j", ObjectFile);
            Write("Cmd.j", "    DECLARE_TYPE(CmdHandler, 5, 6)\n");
            Run("-precompile", "/project=project.txt", "/output=out.j");

            // Injected lines end in \r\n while copied source lines keep \n, so the file is
            // normalized before the comparison.
            string output = Read("out.j").Replace("\r\n", "\n");
            // Each listed name is read from name.j under a banner. Type IDs count from 0 in
            // declaration order across all files, CmdHandler becomes CMD_HANDLER, and TYPE_ID_MAX
            // is the count. The globals block and Object_RegisterTypes go right before
            // Object_PreInit.
            Assert.Equal("// ______________________________________________\n// Object\n// ----------------------------------------------\n" +
                "DECLARE_TYPE(Zed, 1, 2)\n\nglobals\n" +
                "    constant integer TYPE_ID_ZED = 0\n    constant integer TYPE_ID_CMD_HANDLER = 1\n    constant integer TYPE_ID_MAX = 2\nendglobals\n\n" +
                "function Object_RegisterTypes takes nothing returns nothing\n" +
                "    call ps_Object_RegisterType(TYPE_ID_ZED, \"Zed\", 1, 2)\n" +
                "    call ps_Object_RegisterType(TYPE_ID_CMD_HANDLER, \"CmdHandler\", 5, 6)\nendfunction\n\n" +
                "function Object_PreInit takes nothing returns nothing\nendfunction\n" +
                "// ______________________________________________\n// Cmd\n// ----------------------------------------------\n" +
                "    DECLARE_TYPE(CmdHandler, 5, 6)\n", output);
        }

        [Fact]
        public void PrecompileCopiesOutputToClipboard()
        {
            Write("project.txt", "Object\n");
            Write("Object.j", ObjectFile);
            string clipboard = null;
            Thread thread = new Thread(() =>
            {
                Run("-precompile", "/project=project.txt", "/output=out.j", "/clipboard");
                clipboard = Clipboard.GetText();
            });
            // The Windows Forms clipboard needs a single-threaded apartment thread, so the run and
            // the clipboard read both happen on this one.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            Assert.Contains("TYPE_ID_ZED", clipboard);
            // The clipboard must hold the whole output file, not only the injected part.
            Assert.Equal(Read("out.j"), clipboard);
        }

        [Fact]
        public void TemplateRepeatsPerBinding()
        {
            Write("t.j", "<T>:<value_type>:<save_func>:<load_func>:<TYPE_ID>:<default>:<remove_func>\n");
            // The output file is the input name plus .jpc, with the one-line template repeated
            // once for each built-in type binding.
            Run("-template", "/file=t.j");
            string[] lines = Read("t.j.jpc").Split('\n');
            // 14 filled lines plus the empty piece after the final newline.
            Assert.Equal(15, lines.Length);
            Assert.Equal("Int:integer:SaveInteger:LoadInteger:TYPE_ID_INT:0:RemoveSavedInteger", lines[0]);
            Assert.Equal("TextTag:texttag:SaveTextTagHandle:LoadTextTagHandle:TYPE_ID_TEXTTAG:null:RemoveSavedHandle", lines[13]);

            // -object before another argument must still count
            Run("-object", "-template", "/file=t.j");
            lines = Read("t.j.jpc").Split('\n');
            // With -object there are two more lines; the Object line fills only T, the value type
            // and the default, leaving the other placeholders as written.
            Assert.Equal(17, lines.Length);
            Assert.Equal("Object:hashtable:<save_func>:<load_func>:<TYPE_ID>:null:<remove_func>", lines[15]);
        }

        [Fact]
        public void ShowdirPrintsCurrentDirectory()
        {
            // Dir is the current directory here, so the printed path is the test's temp folder;
            // Contains is used because the start-up lines are printed too.
            Assert.Contains("[Info]:" + Directory.GetCurrentDirectory() + "\n", Run("-showdir"));
        }
    }
}
