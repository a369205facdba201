/*
 * Drives the command-line parser through its four steps on the nested switch and command types,
 * which are marked with the participation name the parser is built with. Step1 splits the raw
 * tokens into leading switches and command blocks separated by "then". Step2 maps the tokens to
 * actions, Step3 runs the switches and Step4 awaits the commands and returns their outputs in
 * block order. Problems found at Step1 or Step2 clear IsOkay and carry their localized report
 * text. The switches record their value in static fields, so a test presets a value when it needs
 * to see it change.
 */
using System.Linq;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure;
using Unity;
using Xunit;

/// <summary>
/// The command-line parser on switches and commands of this assembly that take part under their
/// own participation name.
/// </summary>
[Collection("NDI data")]
public class ParserTests
{
    /// <summary>
    /// NewParser passes the same name that every nested type's FullParticipationWith names, which
    /// is how these types become the parser's switches and commands.
    /// </summary>
    const string Participants = "CoreTestsParser";

    /// <summary>
    /// NameAlias lets "-u" select this switch, as the first test shows by finding Value true
    /// afterwards.
    /// </summary>
    [FullParticipationWith(Participants), NameAlias("u")]
    public class UnsafeTestSwitch
    {
        /// <summary>
        /// Static, so the test can read what ProcessSwitch set without holding the instance the
        /// switch ran on.
        /// </summary>
        public static bool Value;
        public void ProcessSwitch(bool on) => Value = on;
    }

    /// <summary>
    /// Picked by "x": "/x:off" sets false, while "-x:maybe" is refused at Step1 as a bad switch
    /// value.
    /// </summary>
    [FullParticipationWith(Participants)]
    public class XSwitch
    {
        public static bool Value;
        public void ProcessSwitch(bool on) => Value = on;
    }

    /// <summary>
    /// The block "greet hello World" runs Hello("World"); a second word after the name gives a
    /// wrong-argument-count problem.
    /// </summary>
    [FullParticipationWith(Participants)]
    public class GreetCommands
    {
        public CommandOutput Hello(string name) => new CommandOutput("Hello " + name);
    }

    /// <summary>
    /// The params array takes every word left in the block, switch-like ones included: "echo -name
    /// a" outputs "-name a".
    /// </summary>
    [FullParticipationWith(Participants)]
    public class Echo
    {
        public Task<CommandOutput> DoCommand(params string[] words) => Task.FromResult(new CommandOutput(string.Join(" ", words)));
    }

    /// <summary>
    /// OverrideName makes "shout" the command name, so "shout hi" runs this DoCommand and outputs
    /// "HI".
    /// </summary>
    [FullParticipationWith(Participants), OverrideName("shout")]
    public class LoudEcho
    {
        public Task<CommandOutput> DoCommand(params string[] words) => Task.FromResult(new CommandOutput(string.Join(" ", words).ToUpperInvariant()));
    }

    /// <summary>
    /// A fresh container per parser, holding only the output handler the parser is given.
    /// </summary>
    static Parser NewParser()
    {
        var services = new UnityContainer();
        services.RegisterInstance<IProcessOutputHandler>(new CommandProcessOutputHandler());
        return new Parser(Participants, services);
    }

    [Fact]
    public async Task Parser_SplitsSwitchesAndCommandBlocks_RunsThemInOrder()
    {
        var parser = NewParser();

        var tokens = parser.Step1_ParseInputIntoSwitchesAndCommands(new[] { "-u", "/x:off", "greet", "hello", "World", "then", "echo", "-name", "a" });
        Assert.True(tokens.IsOkay);
        Assert.Equal(new[] { "-u", "/x:off" }, tokens.Switches);
        // A switch-like token after the first command is an argument of its block.
        Assert.Equal(new[] { "greet hello World", "echo -name a" }, tokens.CommandBlocks.Select(b => string.Join(" ", b)));

        // Preset to true so that the False check below proves "/x:off" ran at Step3.
        XSwitch.Value = true;
        var actions = parser.Step2_Map1stOrderResultsToActions(tokens);
        // Switches run before any command.
        parser.Step3_RunFinalizedSwitches(actions);
        var outputs = await parser.Step4_RunFinalizedCommandsAsync(actions);

        Assert.True(UnsafeTestSwitch.Value);
        Assert.False(XSwitch.Value);
        Assert.Equal(new[] { "Hello World", "-name a" }, outputs.Select(o => o.Command));
    }

    [Fact]
    public async Task Parser_CommandWithOverrideName_IsKnownUnderThatName()
    {
        var parser = NewParser();

        var actions = parser.Step2_Map1stOrderResultsToActions(parser.Step1_ParseInputIntoSwitchesAndCommands(new[] { "shout", "hi" }));
        Assert.True(actions.IsOkay);
        var outputs = await parser.Step4_RunFinalizedCommandsAsync(actions);

        Assert.Equal(new[] { "HI" }, outputs.Select(o => o.Command));
    }

    [Fact]
    public void Step1_ReportsBadSwitchValueAndBlankToken()
    {
        var parser = NewParser();

        // Both format arguments come from the token: the whole token and the value after the
        // colon.
        var badValue = parser.Step1_ParseInputIntoSwitchesAndCommands(new[] { "-x:maybe", "greet" });
        // The blank token is dropped with a warning, and the block keeps its other two words.
        var blank = parser.Step1_ParseInputIntoSwitchesAndCommands(new[] { "greet", " ", "hello" });

        Assert.False(badValue.IsOkay);
        Assert.Equal(string.Format(Localization.Cmd2_CLP_Switch_Decoration_Error, "-x:maybe", "maybe"), badValue.Problems.Single().ReportText);
        Assert.False(blank.IsOkay);
        Assert.Equal(ProblemSeverity.Warning, blank.Problems.Single().Severity);
        Assert.Equal(new[] { "greet", "hello" }, blank.CommandBlocks.Single());
    }

    [Fact]
    public void Step2_ReportsUnknownCommandAndWrongArgumentCount()
    {
        var parser = NewParser();

        var unknown = parser.Step2_Map1stOrderResultsToActions(parser.Step1_ParseInputIntoSwitchesAndCommands(new[] { "greet", "hello", "World", "then", "wave" }));
        // Hello takes one name, so "World Moon" is rejected, and AdditionalInfo gives the usage
        // line "Hello [name]".
        var count = parser.Step2_Map1stOrderResultsToActions(parser.Step1_ParseInputIntoSwitchesAndCommands(new[] { "greet", "hello", "World", "Moon" }));

        Assert.False(unknown.IsOkay);
        Assert.Equal(string.Format(Localization.Cmd2_CLP_Cmd_Unknown_Error, "wave", "wave"), unknown.Problems.Single().ReportText);
        Assert.False(count.IsOkay);
        Assert.Equal(string.Format(Localization.Cmd2_CLP_Cmd_BadParam_Error, "hello", "World Moon"), count.Problems.Single().ReportText);
        Assert.Equal(new[] { "Hello [name]" }, count.Problems.Single().AdditionalInfo);
    }
}
