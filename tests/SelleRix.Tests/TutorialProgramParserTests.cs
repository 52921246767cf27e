/*
 * Checks how tutorial programs are parsed into TutorialCommand lists. A program is a JSON array of
 * commands with an optional object of macros. Programs are written with single quotes and turned
 * into JSON by J before parsing. Parse returns only the commands, while TryParse reports a reason
 * string on failure. The tests cover macro and FOREACH expansion, ${KEY} replacement from a
 * dictionary, argument coercion, rejected programs and the START program read from the
 * repository's server data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Scenes.SelleRix.Tutorial;
using Xunit;

namespace SelleRix.Tests
{
    public class TutorialProgramParserTests
    {
        // Programs are written with ' for " to keep them readable.
        private static string J(string program)
        {
            // Every apostrophe is swapped, so a program written this way cannot hold a literal
            // apostrophe in its text.
            return program.Replace('\'', '"');
        }

        private static List<TutorialCommand> Parse(string program, Dictionary<string, string> dictionary = null)
        {
            // The optional dictionary supplies the values for ${KEY} placeholders.
            return TutorialProgramParser.Parse(J(program), dictionary).Commands;
        }

        [Fact]
        public void MacrosExpandTypedRestAndSplicedParametersAndNestedCalls()
        {
            // Top-level strings such as 'title' and 'comment', and 'note' inside a macro, yield no
            // command, and the object defines SHOW and TWICE. TWICE passes its first two arguments
            // to SHOW and its third to WAIMSE. In SHOW, {{1...}} splices all arguments from the
            // first on as a list, so ENALST gets both [1,2] and [3,4], while {{1}} inside a string
            // becomes the JSON text [1,2].
            List<TutorialCommand> cmds = Parse(
                "['title', {'SHOW': [['ENALST', '{{1...}}'], 'note', ['WRITXT', 'at {{1}}']],"
                + " 'TWICE': [['EXEMCR', 'SHOW', '{{1}}', '{{2}}'], ['WAIMSE', '{{3}}']]},"
                + " 'comment', ['EXEMCR', 'TWICE', [1, 2], [3, 4], 250]]");

            Assert.Equal(new[] { "ENALST", "WRITXT", "WAIMSE" }, cmds.Select(c => c.Code));
            Assert.Equal(new[] { (1, 2), (3, 4) }, cmds[0].Addresses.Select(a => (a.X, a.Y)));
            Assert.Equal("at [1,2]", cmds[1].TextArg);
            // The 250 given as TWICE's third argument reaches WAIMSE as a number.
            Assert.Equal(250, cmds[2].IntArg);
        }

        [Fact]
        public void ForeachRepeatsItsBodyPerElementWithTheBinder()
        {
            // FOREACH binds each element to its name, c or v, which the body reads as {{c}} or
            // {{v}}. EACH forwards its arguments to FOREACH, so its body runs once for 'a' and
            // once for 7, and the number shows as v=7.
            List<TutorialCommand> cmds = Parse(
                "[{'EACH': [['FOREACH', '{{1...}}', 'v', [['WRITXT', 'v={{v}}']]]]},"
                + " ['FOREACH', [[1, 1], [2, 5]], 'c', ['skip', ['ENALST', '{{c}}']]],"
                + " ['EXEMCR', 'EACH', 'a', 7]]");

            // Expanded commands keep program order: the two ENALST of the direct loop come before
            // the two WRITXT of the macro.
            Assert.Equal(new[] { "ENALST", "ENALST", "WRITXT", "WRITXT" }, cmds.Select(c => c.Code));
            Assert.Equal((2, 5), (cmds[1].Addresses[0].X, cmds[1].Addresses[0].Y));
            Assert.Equal(new[] { "v=a", "v=7" }, cmds.Skip(2).Select(c => c.TextArg));
        }

        [Fact]
        public void DictionaryKeysAreReplacedInCommandsMacrosAndLoopsAndUnknownKeysStay()
        {
            var dictionary = new Dictionary<string, string> { { "HI", "Hello" } };
            // ${HI} is replaced in a plain command, in a macro body and in a loop body. ${NOPE}
            // has no entry and stays in the text unchanged.
            List<TutorialCommand> cmds = Parse(
                "[{'SAY': [['WRITXB', '${HI} {{1}}']]}, ['WRITXT', '${HI}, ${NOPE}'], ['EXEMCR', 'SAY', 'you'],"
                + " ['FOREACH', ['x'], 'w', [['WRITXT', '${HI} {{w}}']]]]",
                dictionary);

            Assert.Equal(new[] { "Hello, ${NOPE}", "Hello you", "Hello x" }, cmds.Select(c => c.TextArg));
        }

        [Fact]
        public void MacrosExpandInsideLoopAndBranchLists()
        {
            // INC wraps ADDVAR. Its calls in STRLOO's body, in CHKVAR's then-list and in IFELSE's
            // then-list are all expanded in place, and CHKVAR's empty else-list stays empty.
            List<TutorialCommand> cmds = Parse(
                "[{'INC': [['ADDVAR', 'n', '{{1}}']]}, ['SETVAR', 'n', '-3'],"
                + " ['STRLOO', [['EXEMCR', 'INC', 2], ['CHKVAR', 'n', '>=', 6, [['EXEMCR', 'INC', 1], ['EXILOO']], []]]],"
                + " ['IFELSE', [['EXEMCR', 'INC', 5]], [['BLKSEP']]]]");

            // SETVAR's '-3' is a numeric string and is read as the number -3.
            Assert.Equal(-3, cmds[0].VarValue);
            TutorialCommand add = cmds[1].LoopCommands[0];
            Assert.Equal(("ADDVAR", "n", 2L), (add.Code, add.VarName, add.VarValue));
            TutorialCommand check = cmds[1].LoopCommands[1];
            Assert.Equal((">=", 6L), (check.CompareOp, check.VarValue));
            Assert.Equal(new[] { "ADDVAR", "EXILOO" }, check.ThenCommands.Select(c => c.Code));
            Assert.Empty(check.ElseCommands);
            Assert.Equal(5, cmds[2].ThenCommands[0].VarValue);
            Assert.Equal("BLKSEP", cmds[2].ElseCommands[0].Code);
        }

        [Fact]
        public void ArgumentsAcceptNumbersNumericStringsAndNull()
        {
            // A null text argument counts as given but stays null, a number given as text becomes
            // its decimal string, and a missing text becomes empty. PUTLST cells take numbers or
            // numeric strings for x and y; a null value becomes an empty string and 2.5 becomes
            // '2.5'. RECVAL's '1500' is read as a number.
            List<TutorialCommand> cmds = Parse(
                "[['WRITXT', null], ['WRITXT', 12], ['WRITXB'], ['PUTLST', [1, '2', null], [0, 0, 2.5]],"
                + " ['RECVAL', [3, 4, 7], '1500'], ['ENDMUS', null], ['BEGMUS', 'background', true], ['SETCOL', ' 00ff00 ', [1, 1]]]");

            Assert.Equal((true, (string)null), (cmds[0].HasTextArg, cmds[0].TextArg));
            Assert.Equal("12", cmds[1].TextArg);
            Assert.Equal("", cmds[2].TextArg);
            Assert.Equal(new[] { (1, 2, ""), (0, 0, "2.5") }, cmds[3].CellValues.Select(v => (v.X, v.Y, v.Value)));
            Assert.Equal((3, 4, "7", 1500), (cmds[4].RecCell.X, cmds[4].RecCell.Y, cmds[4].RecCell.Value, cmds[4].IntArg));
            Assert.Null(cmds[5].StringArg);
            Assert.Equal(("background", true), (cmds[6].StringArg, cmds[6].BoolArg));
            // The color ' 00ff00 ', with surrounding spaces and no leading #, is accepted as
            // opaque green.
            Assert.Equal((true, new UnityEngine.Color(0f, 1f, 0f, 1f)), (cmds[7].HasColorArg, cmds[7].ColorArg));
        }

        [Theory]
        [InlineData("{'a': 1}", "must be a flat array")]
        [InlineData("[[['DISALL']]]", "nested chapter")]
        [InlineData("['t', {}, 5]", "must be a command array")]
        [InlineData("[['NOPE']]", "Unknown tutorial command code 'NOPE'")]
        [InlineData("[['EXEMCR', 'X']]", "Unknown tutorial macro 'X'")]
        [InlineData("[{'A': [['EXEMCR', 'B']], 'B': [['EXEMCR', 'A']]}, ['EXEMCR', 'A']]", "cycle detected: A -> B -> A")]
        [InlineData("[{'WAIMSE': [['DISALL']]}]", "collides with a command opcode")]
        [InlineData("[{'M': ['x', 5]}]", "Macro 'M' entry 1 must be a command array")]
        [InlineData("[{'M': [['WAIMSE', '{{2}}']]}, ['EXEMCR', 'M', 1]]", "{{2}} is out of range")]
        [InlineData("[['FOREACH', [1], '1x', []]]", "must not start with a digit")]
        [InlineData("[['FOREACH', '{{1}}', 'x', []]]", "{{1}} is out of range")]
        [InlineData("[['WAIMSE']]", "requires a milliseconds argument")]
        [InlineData("[['WAIMSE', 'soon']]", "WAIMSE timeout must be a number")]
        [InlineData("[['RECVAL', [1, 2], 1000]]", "RECVAL cell must be [x, y, value]")]
        [InlineData("[['PUTLST', [1, 2, true]]]", "Cell value must be a string, number, or empty")]
        [InlineData("[['DISLST', [1]]]", "DISLST entries must be [x, y]")]
        [InlineData("[['CHKVAR', 'n', '!=', 1, [], []]]", "operator must be one of")]
        [InlineData("[['STRLOO', 3]]", "STRLOO body must be an array of commands")]
        [InlineData("[['BEGMUS', 'LOUD', true]]", "BEGMUS kind must be FANFARE or BACKGROUND")]
        [InlineData("[['BEGMUS', 'FANFARE', 1]]", "cyclic flag must be a boolean")]
        [InlineData("[['ENDMUS', 'LOUD']]", "ENDMUS kind must be FANFARE or BACKGROUND")]
        [InlineData("[['SETVAR', '', 1]]", "variable name must be a non-empty string")]
        [InlineData("[['SETCOL', 'nocolor', [1, 1]]]", "SETCOL color 'nocolor' is not a valid HTML color")]
        public void InvalidProgramsAreRejectedWithTheirReason(string program, string reason)
        {
            // On failure parsed is null and the error contains each row's reason. The rows cover
            // the JSON shape, unknown codes and macros, macro cycles, macro names that collide
            // with opcodes, parameter ranges, loop binder names and each command's argument
            // checks.
            Assert.False(TutorialProgramParser.TryParse(J(program), out TutorialProgram parsed, out string error));
            Assert.Null(parsed);
            Assert.Contains(reason, error);
        }

        [Fact]
        public void SyntaxErrorReportsItsPositionAndTheCharacterThere()
        {
            // The line ends are mixed. The comma missing after 'WAIMSE' makes 5 the offending
            // character, and its index counts characters from the start of the whole text.
            string json = J("['title',\r\n ['DISALL'],\n ['WAIMSE' 5]]");

            Assert.False(TutorialProgramParser.TryParse(json, out TutorialProgram parsed, out string error));
            Assert.Contains(" at index " + json.IndexOf("5]") + " (char '5'", error);
        }

        [Fact]
        public void StartProgramOfTheServerSeedParsesWithTwoChaptersAndAValueToEnter()
        {
            // Walks up from the test's output folder to the folder holding SelleRix.sln, then
            // reads the START program from there.
            string dir = System.AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "SelleRix.sln")))
                dir = Path.GetDirectoryName(dir);
            string body = File.ReadAllText(Path.Combine(dir, "stubs", "GServer", "data", "tutorials", "START.json"));

            // Although 'de' is passed, the program reports START and en, taken from the response
            // body, and no text still holds a ${ placeholder.
            Assert.True(TutorialClient.TryParseApiResponse(body, "?", "de", out TutorialProgram program, out string error), error);
            Assert.Equal(("START", "en"), (program.Name, program.Lang));
            Assert.Single(program.Commands, c => c.Code == "BLKSEP");
            Assert.Contains(program.Commands, c => c.Code == "RECVAL");
            Assert.DoesNotContain(program.Commands, c => c.TextArg != null && c.TextArg.Contains("${"));
        }
    }
}
