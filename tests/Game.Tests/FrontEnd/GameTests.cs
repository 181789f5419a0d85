/*
 * Drives the whole front end through a Player that takes typed commands such as "press
 * StartButton", "drag Hand/Card_Move Tape" or "cell 0 -1" through Do, one or several per call, and
 * reads the result back as text through Screen, Line, Cards and CardLines. Most tests start from
 * Player.InRun and walk one path of the game: title and meta screens, programs on the board, the
 * execution report, glitches, the Improve shop with its Cosmic Rays and Buffer Overflow offers,
 * options, tooltips, the camera and the seed button. A few steps reach past the commands into
 * Main.Instance to set up a state, such as turning inputs off or filling every shed. xUnit builds
 * a new GameTests for each test, so the constructor and Dispose bracket every test with a fresh
 * settings folder.
 */
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace Game.Tests.FrontEnd;

/// <summary>
/// The front end's jobs, each played from the start as a player types them. The engine's state is
/// one per process, so these run one after another, each with its own settings folder.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// A resource uid, matched against the music line the title screen shows before anything is
    /// pressed.
    /// </summary>
    private const string MetaGameSong = "uid://bnrm544axjxoi";

    /// <summary>
    /// A uniquely named temporary folder per test instance, so settings that one test saves never
    /// reach another.
    /// </summary>
    private readonly string m_UserDir = Directory.CreateTempSubdirectory("game-tests-").FullName;

    /// <summary>
    /// Set before any Player exists; the options test relies on this folder to find its saved
    /// slider values again in a second Player.
    /// </summary>
    public GameTests() => Environment.SetEnvironmentVariable("GODOT_USER_DIR", m_UserDir);

    public void Dispose()
    {
        // The variable is cleared first, and the folder is deleted recursively because it may hold
        // files the game wrote.
        Environment.SetEnvironmentVariable("GODOT_USER_DIR", null);
        Directory.Delete(m_UserDir, true);
    }

    [Fact]
    public void TheTitleScreenOpensTheMetaScreenToTheMetaGameSong()
    {
        var player = new Player();
        Assert.Contains("LogoScreen", player.Screen);
        Assert.DoesNotContain("MetaGameScreen", player.Screen);
        Assert.Contains($"plays Music: {MetaGameSong}", player.Screen);

        player.Do("press StartButton");

        Assert.Contains("MetaGameScreen", player.Screen);
        Assert.DoesNotContain("LogoScreen", player.Screen);
    }

    [Fact]
    public void TheMetaScreenTakesSeedDifficultyAndRobotThenStartsARun()
    {
        var player = new Player();
        player.Do("press StartButton");
        // Kept to show that RandomizeButton replaces the seed the meta screen started with.
        var randomSeed = player.Line("SeedLineEdit");
        player.Do("press RandomizeButton");
        Assert.NotEqual(randomSeed, player.Line("SeedLineEdit"));

        // Text that does not parse as a seed disables StartButton; the valid seed typed next
        // enables it and fixes the run checked below.
        player.Do("type SeedLineEdit not a seed");
        Assert.Equal("StartButton [button, disabled]", player.Line("StartButton"));
        player.Do("type SeedLineEdit 1CR7Q2");
        Assert.Equal("StartButton [button]", player.Line("StartButton"));
        // Only the Vintage robot can be chosen; the other three are listed but disabled.
        Assert.Equal("Vintage [button]", player.Line("Vintage"));
        Assert.All(new[] { "Courier", "Analyst", "Ranger" }, r => Assert.Equal($"{r} [button, disabled]", player.Line(r)));

        player.Do("select DifficultyOptionButton Medium", "press Vintage");
        Assert.Equal("DifficultyOptionButton [option] Medium of Easy/Medium/Hard", player.Line("DifficultyOptionButton"));
        Assert.Equal("Vintage [button, pressed]", player.Line("Vintage"));

        player.Do("press StartButton");
        Assert.DoesNotContain("MetaGameScreen", player.Screen);
        // A Medium run starts with 40 energy, eight cards in hand, an empty tape and the avatar on
        // the origin cell.
        Assert.Equal("Energy/Label: 40", player.Line("Energy/Label"));
        Assert.Equal(8, player.Cards("Hand").Length);
        Assert.Empty(player.Cards("Tape"));
        Assert.Contains("Avatar", player.Line("cell (0, 0)"));
        // The expected text is built by parsing and printing the seed, so it holds whatever form
        // SeedString writes.
        Assert.Equal($"SeedButton [button] {SeedString.ToString(SeedString.Parse("1CR7Q2"))}", player.Line("SeedButton"));
    }

    [Fact]
    public void AProgramIsBuiltFromTheHandAndRunOnTheBoard()
    {
        var player = Player.InRun();
        // Copies of a card are told apart by numbered names: Card_Interact, Card_Interact2,
        // Card_Interact3.
        Assert.Equal("Card_Interact", player.Cards("Hand")[0]);
        player.Do("press Sort");
        Assert.Equal("Card_Move", player.Cards("Hand")[0]);
        // Discarding takes one energy per card: 48 after these two, and each later single discard
        // takes one more.
        player.Do("click Hand/Card_TurnLeft", "click Hand/Card_Interact2", "press Discard");
        Assert.Equal("Energy/Label: 48", player.Line("Energy/Label"));
        Assert.DoesNotContain(player.Cards("Hand"), c => c is "Card_TurnLeft" or "Card_Interact2");
        Assert.DoesNotContain(player.CardLines("Hand"), c => c.Contains("selected"));

        player.Do("drag Hand/Card_Move Tape");
        Assert.Equal(["Card_Move"], player.Cards("Tape"));
        Assert.Equal("TapeLabel: 1 / 6", player.Line("TapeLabel"));
        Assert.Equal("HandLabel: 8 / 9", player.Line("HandLabel"));
        // A trailing "before" drops the card at the front of the target, or in front of a named
        // card as further down.
        player.Do("drag Tape/Card_Move Hand before");
        Assert.Equal("Card_Move", player.Cards("Hand")[0]);
        Assert.Equal("TapeLabel: 0 / 6", player.Line("TapeLabel"));

        // The robot faces bottom right; a crate lies to its left, an open cell to its top right.
        player.Do(
            "drag Hand/Card_TurnRight Tape", "drag Hand/Card_TurnRight2 Tape", "drag Hand/Card_Interact Tape",
            "drag Hand/Card_TurnRight3 Tape", "drag Hand/Card_Move Tape", "drag Hand/Card_TurnRight4 Tape/Card_Move before");
        // Card_TurnRight4 went in front of Card_Move, so Move ends the program.
        Assert.Equal(["Card_TurnRight", "Card_TurnRight2", "Card_Interact", "Card_TurnRight3", "Card_TurnRight4", "Card_Move"], player.Cards("Tape"));
        Assert.Equal("TapeLabel: 6 / 6", player.Line("TapeLabel"));
        // A full tape still takes its own cards in a new order.
        player.Do("drag Tape/Card_TurnRight4 Tape before");
        Assert.Equal("Card_TurnRight4", player.Cards("Tape")[0]);
        player.Do("drag Tape/Card_TurnRight4 Tape/Card_Move before");

        player.Do("click Hand/Card_Interact3", "press Discard");
        Assert.Equal("Energy/Label: 47", player.Line("Energy/Label"));
        Assert.DoesNotContain("Card_Interact3", player.Cards("Hand"));
        Assert.Equal("HandLabel: 9 / 9", player.Line("HandLabel"));

        // Each TurnRight turns 60 degrees clockwise: bottom right, bottom left, then left, where
        // Interact takes the crate at (-1, 0) with its eight goods (Carry 8/10); two more turns
        // face top right and Move steps to (0, -1). Energy goes from 47 to 41, six less, as many
        // as the cards run.
        player.Do("press Execute");
        Assert.Equal("cell (0, -1): AvatarTopRightTexture", player.Line("cell (0, -1)"));
        Assert.Equal("cell (-1, 0): CrateTexture CheckmarkTexture", player.Line("cell (-1, 0)"));
        Assert.Equal("Carry/Label: 8/10", player.Line("Carry/Label"));
        Assert.Equal("Energy/Label: 41", player.Line("Energy/Label"));
        Assert.Equal("Program/Label: Program 2/5", player.Line("Program/Label"));
        Assert.Empty(player.Cards("Tape"));

        // The cell the robot leaves is described as it is now, though the pointer stayed on it.
        player.Do("cell 0 -1", "drag Hand/Card_Move Tape", "press Execute", "cell 0 -1");
        // A Move from (0, -1), still facing top right, lands on (1, -2).
        Assert.Equal("cell (1, -2): AvatarTopRightTexture", player.Line("cell (1, -2)"));
        Assert.DoesNotContain("Vintage", player.Screen);

        // With the tape empty, each Execute still uses up a program; these two take the count from
        // 4/5 to 5/5, and on the last one the tooltip changes and the flame background shows.
        player.Do("press Execute");
        Assert.Equal("Execute [button] (tooltip: Execute)", player.Line("Execute"));
        player.Do("press Execute");
        Assert.Equal("Execute [button] (tooltip: Execute last program)", player.Line("Execute"));
        Assert.Contains("FlameBackground", player.Screen);

        // A selection made while the inputs are off arms Discard only once they are on again.
        var program = global::Main.Instance!.GetNode<DonkeysAndDroids.ProgramScreen>("CoreLoopScreen/Program");
        program.DisableInputs();
        player.Do($"click Hand/{player.Cards("Hand")[0]}");
        Assert.StartsWith("Discard [button, disabled]", player.Line("Discard"));
        program.EnableInputs();
        // EnableInputs ran outside Do, so "show" is issued before Discard is read again.
        player.Do("show");
        Assert.StartsWith("Discard [button]", player.Line("Discard"));
    }

    [Fact]
    public void TheExecutionReportLeadsToTheGlitchOrAfterAVictoryToTheMetaScreen()
    {
        var player = Player.InRun();
        player.FinishRound();
        // The report counts the round's five programs; ContinueButton then leads to the glitch
        // screen.
        Assert.Contains("Programs executed: 5", player.Screen);
        Assert.Contains("Deliveries pending: 30", player.Screen);
        Assert.Equal("ContinueButton [button] Continue", player.Line("ContinueButton"));
        player.Do("press ContinueButton");
        Assert.Contains("Draw Glitch (DrawGlitch)", player.Screen);

        player = Player.InRun();
        // Marking every shed as fully supplied, directly on the board, makes the next Execute a
        // victory and turns the report's button into New assignment.
        foreach (var shed in global::Main.Instance!.CoreLoop.Board.Cells.Select(c => c.Poi).OfType<Shed>())
            shed.Received = shed.Requested;
        player.Do("press Execute");
        Assert.Contains("Victory! All goods delivered", player.Screen);
        Assert.Equal("ContinueButton [button] New assignment", player.Line("ContinueButton"));
        player.Do("press ContinueButton");
        Assert.Contains("MetaGameScreen", player.Screen);
    }

    [Fact]
    public void AGlitchIsAcceptedOrDeferredAtARisingCost()
    {
        var player = Player.InRun();
        player.FinishRound();
        player.Do("press ContinueButton");
        // The first glitch is deferred for 1 energy and the second is priced at 3, so each
        // deferral gets dearer.
        Assert.Equal("Card: MeteorStorm", player.Line("Card:"));
        Assert.Equal("DeferButton [button] Defer (1 energy)", player.Line("DeferButton"));
        var energy = Energy(player);
        player.Do("press DeferButton");
        Assert.Equal(energy - 1, Energy(player));

        player.Do("press SkipButton");
        player.FinishRound();
        player.Do("press ContinueButton");
        Assert.Equal("DeferButton [button] Defer (3 energy)", player.Line("DeferButton"));
        Assert.Equal("Card: Slipstream", player.Line("Card:"));
        // Accepting Slipstream marks exactly one deck card with +RaceCondition, which this check
        // shows was absent before.
        Assert.DoesNotContain("+RaceCondition", player.Screen);
        player.Do("press AcceptButton");
        Assert.Contains("  Improve", player.Screen);
        Assert.Single(player.CardLines("Deck"), c => c.EndsWith("+RaceCondition"));
    }

    [Fact]
    public void ImproveBuysRerollsAndGoesOnToTheNextProgram()
    {
        var player = Player.InRun();
        player.ToImprove();
        var deck = player.Cards("Deck").Length;
        var energy = Energy(player);

        player.Do("click Shop/Card_Move");
        Assert.Equal("BuyButton [button] Buy (1 energy)", player.Line("BuyButton"));
        // Buying costs 1 energy, adds the card to the deck and takes it out of the shop.
        player.Do("press BuyButton");
        Assert.Equal(deck + 1, player.Cards("Deck").Length);
        Assert.DoesNotContain("Card_Move", player.Cards("Shop"));
        Assert.Equal(energy - 1, Energy(player));

        var offer = player.Cards("Shop");
        // The first reroll costs 1 (energy - 2 after the buy), changes the offer and prices the
        // next reroll at 2.
        player.Do("press RerollButton");
        Assert.Equal(energy - 2, Energy(player));
        Assert.NotEqual(offer, player.Cards("Shop"));
        Assert.Equal("RerollButton [button] Reroll (2 energy)", player.Line("RerollButton"));

        player.Do("press SkipButton");
        // Skipping the shop starts a new round at program 1 of 5.
        Assert.Contains("Program (ProgramScreen)", player.Screen);
        Assert.Equal("Program/Label: Program 1/5", player.Line("Program/Label"));
    }

    [Fact]
    public void CosmicRaysAddsOneCardOrReturnsEmptyHanded()
    {
        var player = Player.InRun();
        player.ToImprove();
        var deck = player.Cards("Deck").Length;

        // Add stays disabled until a patch from the booster of six is clicked; after adding,
        // CosmicRaysButton is disabled on this Improve screen.
        player.Do("press CosmicRaysButton");
        var booster = player.Cards("Patches");
        Assert.Equal(6, booster.Length);
        Assert.Equal("Add [button, disabled]", player.Line("Add"));
        player.Do($"click Patches/{booster[0]}", "press Add");
        Assert.Contains("  Improve", player.Screen);
        Assert.Equal(deck + 1, player.Cards("Deck").Length);
        Assert.StartsWith("CosmicRaysButton [button, disabled]", player.Line("CosmicRaysButton"));

        player.Do("press SkipButton");
        player.ToImprove();
        // Skip on the booster returns to Improve with the deck unchanged, still one card larger
        // from the first visit.
        player.Do("press CosmicRaysButton", "press Skip");
        Assert.Contains("  Improve", player.Screen);
        Assert.Equal(deck + 1, player.Cards("Deck").Length);
    }

    [Fact]
    public void BufferOverflowRemovesOneCardForGoodOrReturns()
    {
        var player = Player.InRun();
        player.ToImprove();
        var deck = player.Cards("Deck").Length;

        player.Do("press BufferOverflowButton");
        var hand = player.Cards("Hand");
        Assert.Equal(9, hand.Length);
        Assert.Equal("Remove [button, disabled]", player.Line("Remove"));
        // The path is quoted because its first node name contains a space.
        player.Do($"click \"Buffer Overflow/Hand/{hand[0]}\"", "press Remove");
        Assert.Contains("  Improve", player.Screen);
        Assert.Equal(deck - 1, player.Cards("Deck").Length);

        player.Do("press SkipButton");
        player.ToImprove();
        // Skip returns to Improve with the deck unchanged, still one card smaller from the first
        // visit.
        player.Do("press BufferOverflowButton", "press Skip");
        Assert.Contains("  Improve", player.Screen);
        Assert.Equal(deck - 1, player.Cards("Deck").Length);
    }

    [Fact]
    public void OptionsKeepTheirSettingsPageTheTutorialAndLeave()
    {
        var player = Player.InRun();
        // The slider values set here are checked again after a new Player starts.
        player.Do("press OptionsButton", "set MasterSlider -6", "set GameSpeedSlider 2", "press ContinueButton");
        Assert.DoesNotContain("OptionsMenu", player.Screen);

        // The options action reopens the menu without its button; the tutorial has nine pages.
        player.Do("action options", "press TutorialButton");
        Assert.Equal("CounterLabel: 1/9", player.Line("CounterLabel"));
        player.Do("press NextButton");
        Assert.Equal("CounterLabel: 2/9", player.Line("CounterLabel"));
        player.Do("press CloseButton");
        Assert.DoesNotContain("TutorialScreen", player.Screen);
        player.Do("press ExitToMainButton");
        Assert.Contains("MetaGameScreen", player.Screen);
        Assert.DoesNotContain("OptionsMenu", player.Screen);

        // A second Player in the same test shares this test's settings folder, so the saved slider
        // values come back.
        player = new Player();
        player.Do("press StartButton", "press OptionsButton");
        Assert.Equal("MasterSlider [slider] -6", player.Line("MasterSlider"));
        Assert.Equal("GameSpeedSlider [slider] 2", player.Line("GameSpeedSlider"));
        // Exiting the game leaves nothing to show, so Do returns an empty string and the session
        // records the quit.
        Assert.Equal("", player.Do("press ExitGameButton"));
        Assert.True(player.Session.HasQuit);
    }

    [Fact]
    public void TooltipsDescribeTheSelectedCardAndTheClickedCell()
    {
        var player = Player.InRun();
        player.Do("click Hand/Card_TurnRight");
        // The selected card's description appears; this is the 60 degree clockwise turn the
        // program test relies on.
        Assert.Contains("Change the orientation by 60 degrees clockwise", player.Screen);

        player.Do("cell -1 0");
        Assert.Equal("selected cell (-1, 0)", player.Line("selected cell"));
        Assert.Contains("Surface: Grass", player.Screen);
        // The crate at (-1, 0) holds the same eight goods the program test carries.
        Assert.Contains("Contains 8 goods", player.Screen);

        player.Do("press Discard", "cell 0 0");
        Assert.Equal("Vintage", player.Line("Vintage"));
        // The robot's tooltip shows energy after one discard: 50 - 1 = 49.
        Assert.Equal("Remaining energy: 49", player.Line("Remaining energy"));

        player.Do("cell -2 -3");
        // Matched with its exact indentation and line breaks.
        Assert.Contains("        Tower\n        Active\n", player.Screen);
        Assert.Contains("Unreliable [Permanent]", player.Screen);
    }

    [Fact]
    public void CameraActionsMoveTheViewAndRotationTurnsTheSprites()
    {
        var player = Player.InRun();
        // Kept to show that each camera action below changes the view.
        var camera = player.Line("BoardCameraController");
        Assert.Equal("cell (0, 0): AvatarBottomRightTexture", player.Line("cell (0, 0)"));
        Assert.Equal("cell (-1, -1): DonkeyTopLeftTexture", player.Line("cell (-1, -1)"));

        player.Do("action camera_rotate_left");
        // Rotating the camera left by one step shows each sprite one direction further
        // counter-clockwise: bottom right becomes right, top left becomes left.
        Assert.Equal("cell (0, 0): AvatarRightTexture", player.Line("cell (0, 0)"));
        Assert.Equal("cell (-1, -1): DonkeyLeftTexture", player.Line("cell (-1, -1)"));
        // The first argument is read before the assignment, so this compares the old view with the
        // new one and keeps the new one for the next check.
        Assert.NotEqual(camera, camera = player.Line("BoardCameraController"));

        player.Do("action camera_move_forward 0.5");
        Assert.NotEqual(camera, camera = player.Line("BoardCameraController"));
        player.Do("action camera_zoom_in 0.2");
        Assert.NotEqual(camera, player.Line("BoardCameraController"));
    }

    [Fact]
    public void TheSeedButtonCopiesTheSeed()
    {
        var player = Player.InRun();

        player.Do("press SeedButton");

        // The seed reaches the clipboard in SeedString's printed form and is read back as a
        // clipboard line.
        Assert.Equal($"clipboard: {SeedString.ToString(SeedString.Parse("1CR7Q2"))}", player.Line("clipboard"));
    }

    /// <summary>
    /// Takes the text after the first space: "Energy/Label: 48" gives 48; a label of another shape
    /// makes int.Parse throw.
    /// </summary>
    private static int Energy(Player player) => int.Parse(player.Line("Energy/Label").Split(' ')[1]);
}
