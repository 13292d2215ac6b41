/*
 * Checks the tool's separate rules: how CmdLine splits a command string into arguments and their
 * options, how precompiling reports bad or missing input, and how JassSyntaxLint judges a function
 * header. Most tests run Program.Main through ToolRun and look for single log lines in its
 * captured output. A few call CmdLine, Precompiler.Compile or the lint check directly to see their
 * return values.
 */
using System.IO;
using Xunit;

namespace JassTool.Tests
{
    public class RuleTests : ToolRun
    {
        [Fact]
        public void CmdLineSplitsArgumentsAndOptions()
        {
            // Words starting with - are arguments, and /name=value words are options of the
            // argument before them; the double space before -showdir is tolerated.
            CmdLine.Parse("-precompile /project=a.txt /clipboard /output=b.j  -showdir");
            Assert.True(CmdLine.HasArg("precompile"));
            Assert.True(CmdLine.HasArg("showdir"));
            Assert.True(CmdLine.HasArgOption("precompile", "clipboard"));
            // An option belongs only to the argument it follows, so showdir has no clipboard
            // option.
            Assert.False(CmdLine.HasArgOption("showdir", "clipboard"));

            string value;
            Assert.True(CmdLine.GetArgOption("precompile", "project", out value));
            Assert.Equal("a.txt", value);
            Assert.True(CmdLine.GetArgOption("precompile", "output", out value));
            Assert.Equal("b.j", value);
            Assert.False(CmdLine.GetArgOption("template", "file", out value));
            // When the argument or option is absent, false is returned and the out value is set to
            // the empty string.
            Assert.Equal("", value);

            // a quoted value keeps '-' and '=', and a final quote still ends the argument
            CmdLine.Parse("-template /file=\"a-b=c.j\"");
            Assert.True(CmdLine.GetArgOption("template", "file", out value));
            // The quotes stay in the returned value.
            Assert.Equal("\"a-b=c.j\"", value);
        }

        [Fact]
        public void PrecompileReportsBadDeclarationsAndLeavesThemOut()
        {
            Write("project.txt", "Object\n");
            // After Good, each DECLARE_TYPE either lacks a count or has a non-numeric one.
            Write("Object.j", "DECLARE_TYPE(Good, 1, 2)\nDECLARE_TYPE(NoCount)\nDECLARE_TYPE(NoList, 1)\nDECLARE_TYPE(Bad, x, 1)\n" +
                "DECLARE_TYPE(BadList, 1, y)\nfunction Object_PreInit takes nothing returns nothing\n");
            string log = Run("-precompile", "/project=project.txt", "/output=out.j");

            // Each error quotes the declaration exactly as written.
            Assert.Contains("[Error]:Missing MaxInstances for DECLARE_TYPE: DECLARE_TYPE(NoCount)\n", log);
            Assert.Contains("[Error]:Missing ListMaxInstances for DECLARE_TYPE: DECLARE_TYPE(NoList, 1)\n", log);
            Assert.Contains("[Error]:MaxInstances expects unsigned integer. DECLARE_TYPE(Bad, x, 1)\n", log);
            Assert.Contains("[Error]:ListMaxInstances expects unsigned integer. DECLARE_TYPE(BadList, 1, y)\n", log);
            // Only Good is registered, so it gets ID 0 and TYPE_ID_MAX drops to 1.
            Assert.Contains("TYPE_ID_GOOD = 0\r\n    constant integer TYPE_ID_MAX = 1\r\n", Read("out.j"));
        }

        [Fact]
        public void PrecompileWithoutObjectInjectionStillWritesOutput()
        {
            Write("project.txt", "Cmd\n");
            Write("Cmd.j", "DECLARE_TYPE(Cmd, 1, 2)\n");
            // With no Object in the project, failing to inject is only a warning, and the listed
            // files are still written out under their banners.
            Assert.Contains("[Warning]:Failed to inject objects: Missing file Object.j\n", Run("-precompile", "/project=project.txt", "/output=out.j"));
            Assert.EndsWith("// Cmd\r\n// ----------------------------------------------\r\nDECLARE_TYPE(Cmd, 1, 2)\n", Read("out.j"));

            Write("project.txt", "Object\n");
            Write("Object.j", "DECLARE_TYPE(Cmd, 1, 2)\n");
            // An Object.j without Object_PreInit is an error; the output file is still written,
            // but it has no globals block.
            Assert.Contains("[Error]:Failed to inject objects: Missing function signature 'function Object_PreInit'\n", Run("-precompile", "/project=project.txt", "/output=out2.j"));
            Assert.DoesNotContain("globals", Read("out2.j"));
        }

        [Fact]
        public void PrecompileFailsOnMissingFilesAndArguments()
        {
            // A missing /output is logged as info, not as an error.
            Assert.Contains("[Info]:Precompile requires project and output path.\n", Run("-precompile", "/project=project.txt"));
            Assert.Contains("[Error]:Failed to open project path project.txt\n", Run("-precompile", "/project=project.txt", "/output=out.j"));

            Write("project.txt", "Gone\n");
            // A listed .j file that does not exist gives the same message as a missing project
            // file, and no output file is created.
            Assert.Contains("[Error]:Failed to open project path project.txt\n", Run("-precompile", "/project=project.txt", "/output=out.j"));
            Assert.False(File.Exists(Path.Combine(Dir, "out.j")));

            Write("project.txt", "Object\n");
            Write("Object.j", ObjectFile);
            bool written = true;
            // The output path lies in a folder that does not exist, so writing fails, an error is
            // logged and Compile returns false.
            Assert.Contains("[Error]:Precompile failed to write the output.", Capture(() => written = Precompiler.Compile("project.txt", "nodir\\o.j")));
            Assert.False(written);
        }

        [Fact]
        public void TemplateRequiresFile()
        {
            // Without /file, the template job only logs an info line.
            Assert.Contains("[Info]:Template requires file path /file=<filename>\n", Run("-template"));
        }

        /// <summary>
        /// The cases fault each part of the header in turn: keyword, name, takes, returns, argument
        /// names and types, and return type. The last two cases are valid, one of them with
        /// comma-separated arguments.
        /// </summary>
        [Theory]
        [InlineData("func f takes nothing returns integer", "Missing keyword function at line 7")]
        [InlineData("function", "Missing function name at line 7")]
        [InlineData("function f returns integer", "Missing keyword takes at line 7")]
        [InlineData("function f takes nothing", "Missing keyword returns at line 7")]
        [InlineData("function f takes unit returns integer", "Argument type unit(1) in function f is missing a name, at line 7")]
        [InlineData("function f takes unit u real u returns integer", "Argument type real(1) in function f is using a name that has already been declared, line 7")]
        [InlineData("function f takes widget w returns integer", "Argument w(0) in function f has an incorrect type name widget, line 7")]
        [InlineData("function f takes nothing returns", "Function f is missing return type, at line 7")]
        [InlineData("function f takes nothing returns widget", "Function f has an invalid return type widget, at line 7")]
        [InlineData("function f takes unit u, real r returns integer", null)]
        [InlineData("function f takes boolean b returns nothing", null)]
        public void LintChecksFunctionDefinition(string line, string error)
        {
            bool valid = true;
            string log = Capture(() => valid = JassSyntaxLint.CheckFunctionDefinition(line, 7));
            Assert.Equal(error == null, valid);
            // A valid header must log nothing, and an invalid one exactly one error line.
            Assert.Equal(error == null ? "" : "[Error]:" + error + "\n", log);
        }
    }
}
