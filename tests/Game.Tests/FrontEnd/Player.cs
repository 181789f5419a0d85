using Godot.StandIn;

namespace Game.Tests.FrontEnd;

/// <summary>
/// Starts the game as the stand-in's start does and types console commands, keeping the screen the
/// last one printed.
/// </summary>
internal sealed class Player
{
    public Player()
    {
        Session = new Session(TextWriter.Null);
        Screen = Session.Screen();
    }

    public Session Session { get; }

    public string Screen { get; private set; }

    /// <summary>
    /// A player in the first program of a run from the given seed, on the default difficulty and robot.
    /// </summary>
    public static Player InRun(string seed = "1CR7Q2")
    {
        var player = new Player();
        player.Do("press StartButton", $"type SeedLineEdit {seed}", "press StartButton");
        return player;
    }

    public string Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            var output = Session.Run(command);
            Assert.False(output.StartsWith('!'), $"{command}: {output}");
            Screen = output;
        }
        return Screen;
    }

    /// <summary>
    /// The first line of the screen that starts with the text, trimmed.
    /// </summary>
    public string Line(string start) =>
        Screen.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(start)) ?? throw new InvalidOperationException($"No line {start} in\n{Screen}");

    /// <summary>
    /// The names of the cards the row shows, in their order.
    /// </summary>
    public string[] Cards(string row) => CardLines(row).Select(l => l.Split(':')[0]).ToArray();

    /// <summary>
    /// The lines of the cards the row shows: name, card, selection and modifiers.
    /// </summary>
    public string[] CardLines(string row)
    {
        var lines = Screen.Split('\n');
        int start = Array.FindIndex(lines, l => l.Trim() == $"{row} (CardRow)");
        Assert.True(start >= 0, $"No row {row} in\n{Screen}");
        int indent = lines[start].Length - lines[start].TrimStart().Length;
        return lines.Skip(start + 1).TakeWhile(l => l.Length - l.TrimStart().Length > indent).Select(l => l.Trim()).ToArray();
    }

    /// <summary>
    /// Runs empty programs until the round ends on the execution report.
    /// </summary>
    public void FinishRound()
    {
        while (!Screen.Contains("VictoryScreen"))
            Do("press Execute");
    }

    /// <summary>
    /// Ends the round and meets the glitch with the given button, which leads to the improve screen.
    /// </summary>
    public void ToImprove(string glitchButton = "DeferButton")
    {
        FinishRound();
        Do("press ContinueButton", $"press {glitchButton}");
        Assert.Contains("  Improve", Screen);
    }
}
