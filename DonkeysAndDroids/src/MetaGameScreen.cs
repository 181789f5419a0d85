/*
 * Runs the pre-game screen where the player picks a seed, a difficulty and a robot. _Ready builds
 * one button per ERobotType from RobotScene, fills the difficulty list from EDifficulty, connects
 * the signals and then rolls a first seed. Randomizing and typing both store the number in m_Seed
 * and then call UpdateStartButtonState, which decides whether the start button is enabled.
 * Starting passes the seed, difficulty and robot on to Main.Instance.StartCoreLoop.
 */
using System;
using Godot;
using DonkeysAndDroids;
using FenveTro.Game;
using FenveTro.Game.Utils;

public partial class MetaGameScreen : Control, IScreen
{
    /// <summary>
    /// Seeded from the current UTC file time, so each launch rolls a different first seed;
    /// unchecked lets the long be reinterpreted as UInt64.
    /// </summary>
    SRandom m_Random = new(unchecked((UInt64)DateTime.UtcNow.ToFileTimeUtc()));

    #region Node Variables
    OptionButton m_DifficultyOptionButton;

    Button m_RandomizeButton;
    Button m_OptionsButton;
    Button m_StartButton;

    [Export] public PackedScene RobotScene { get; set; }

    Button[] m_RobotButtons;

    HBoxContainer m_RobotContainer;

    LineEdit m_SeedLineEdit;

    public string StringSeed => SeedString.ToString(m_Seed);
    int m_Seed;
    #endregion

    ERobotType m_SelectedRobot;

    public override void _Ready()
    {


        //- Set nodes
        m_SeedLineEdit = GetNode<LineEdit>("MarginContainer/MarginContainer/MainVBox/SeedRow/SeedLineEdit");
        m_RandomizeButton = GetNode<Button>("MarginContainer/MarginContainer/MainVBox/SeedRow/RandomizeButton");
        m_DifficultyOptionButton = GetNode<OptionButton>("MarginContainer/MarginContainer/MainVBox/DifficultyRow/DifficultyOptionButton");
        m_StartButton = GetNode<Button>("%StartButton");
        m_OptionsButton = GetNode<Button>("%OptionsButton");

        //- Robots setup
        m_RobotContainer = GetNode<HBoxContainer>("MarginContainer/MarginContainer/MainVBox/RobotsSection/RobotsContainer");

        //- Create robot buttons dynamically
        foreach (ERobotType robot in Enum.GetValues<ERobotType>())
        {
            Robot button = RobotScene.Instantiate<Robot>();
            // The lambda captures the foreach variable, which gets a fresh copy on each pass, so
            // each button reports its own robot.
            button.Pressed += () => OnRobotButtonPressed(robot);
            button.Name = robot.ToString();
            button.RobotName = robot.ToString();
            // Any enum value without a case here throws, so a new ERobotType needs a texture
            // entry.
            button.Texture = robot switch
            {
                ERobotType.Vintage => ResourceLoader.Load<Texture2D>("uid://b51acya8abb3p"),
                ERobotType.Courier => ResourceLoader.Load<Texture2D>("uid://c6h1eqa6n2ca8"),
                ERobotType.Analyst => ResourceLoader.Load<Texture2D>("uid://c6h1eqa6n2ca8"),
                ERobotType.Ranger => ResourceLoader.Load<Texture2D>("uid://c6h1eqa6n2ca8"),
                _ => throw new ArgumentOutOfRangeException()
            };

            m_RobotContainer.AddChild(button);
        }

        // Sized from every child of the container, which includes the buttons just added and any
        // children the scene already holds there.
        m_RobotButtons = new Button[m_RobotContainer.GetChildren().Count];

        for (int i = 0; i < m_RobotButtons.Length; i++)
        {
            // The cast throws if a child is not a Button.
            m_RobotButtons[i] = (Button)m_RobotContainer.GetChildren()[i];


            // Only the first robot button stays usable; EnableInputs likewise re-enables only
            // index 0.
            if (i > 0)
                m_RobotButtons[i].Disabled = true;
        }


        //- Difficulty setup
        m_DifficultyOptionButton.Clear();
        foreach (EDifficulty difficulty in Enum.GetValues<EDifficulty>())
            m_DifficultyOptionButton.AddItem(difficulty.ToString(), (int)difficulty);
        m_DifficultyOptionButton.Selected = 0;



        //- Buttons connection
        m_RandomizeButton.Pressed += OnRandomizePressed;
        m_StartButton.Pressed += OnStartPressed;
        m_OptionsButton.Pressed += OnOptionsPressed;

        //- Seed realated connections
        m_SeedLineEdit.TextChanged += OnSeedTextChanged;

        //- Disable the start button and randomize initially
        m_StartButton.Disabled = true;
        // m_SelectedRobot starts as the enum's zero value, so once a positive seed is rolled, the
        // start button turns on here.
        OnRandomizePressed();
    }

    

    void OnOptionsPressed()
    {
        Main.Instance.OptionsMenu.ShowMenu();
    }

    public override void _UnhandledKeyInput(InputEvent @event)
    {
        if (@event.IsActionPressed("options"))
        {
            // The start button's enabled state doubles as the check that a seed and robot are
            // valid.
            if(!m_StartButton.Disabled) // Only allow opening options if the game is in a valid state
            {
                Main.Instance.OptionsMenu.ShowMenu();
                GetViewport().SetInputAsHandled();
            }
        }
    }

    void OnRandomizePressed()
    {
        m_Seed = m_Random.Next(int.MaxValue);

        // Game seed. Setting the text raises no TextChanged, so the start button is updated here.
        m_SeedLineEdit.Text = SeedString.ToString(m_Seed);
        UpdateStartButtonState();
    }

    void OnSeedTextChanged(string newText)
    {

        // Parse the seed, fallback to 0 (default) if invalid
        if (!SeedString.TryParse(newText, out m_Seed))
            m_Seed = 0;

        UpdateStartButtonState();
    }

    void OnRobotButtonPressed(ERobotType robot)
    {
        m_SelectedRobot = robot;
        UpdateRobotButtonsVisual();
        UpdateStartButtonState();
    }

    void UpdateRobotButtonsVisual()
    {
        int index = 0;
        foreach (Node child in m_RobotContainer.GetChildren())
        {
            // Child position is turned into a robot by counting, which matches only while the
            // container's children are exactly the generated buttons in enum order.
            ERobotType robot = (ERobotType)index++;
            if (child is Button button)
                button.ButtonPressed = robot == m_SelectedRobot;
        }
    }

    void UpdateStartButtonState()
    {
        // Seed must be non-zero and a robot must be selected
        bool hasValidSeed = m_Seed > 0;
        // For example, m_Seed = 42 with robot 0 enables start, while m_Seed = 0 disables it.
        bool hasValidRobot = (int)m_SelectedRobot >= 0;
        m_StartButton.Disabled = !(hasValidSeed && hasValidRobot);

    }

    void OnStartPressed()
    {
        if (m_StartButton.Disabled)
            return;

        // seedText is only used in the log line below; the run receives the parsed m_Seed.
        string seedText = m_SeedLineEdit.Text.Trim();
        EDifficulty selectedDifficulty = (EDifficulty)m_DifficultyOptionButton.Selected;

        GD.Print($"Starting game with Seed={seedText}, Difficulty={selectedDifficulty}, Robot={m_SelectedRobot}");

        Main.Instance.StartCoreLoop(m_Seed, selectedDifficulty, m_SelectedRobot);
    }

   #region Screen Logic
    public void Deactivate()
    {
        
    }

    public void EnableInputs()
    {
        m_DifficultyOptionButton.Disabled = false;
        m_RandomizeButton.Disabled = false;
        m_StartButton.Disabled = false;
        m_RobotButtons[0].Disabled = false;
        m_SeedLineEdit.Editable = true;
    }

    public void DisableInputs()
    {
        m_DifficultyOptionButton.Disabled = true;
        m_RandomizeButton.Disabled = true;
        m_StartButton.Disabled = true;
        foreach (Button b in m_RobotButtons)
            b.Disabled = true;
        m_SeedLineEdit.Editable = false;
    }

    public void Activate()
    {
        
    }
    #endregion

    public bool HandleResult(FenveTro.Game.Execution.Results.Result result, Tween tween)
    {
        // Every result is declined and the tween is left untouched.
        return false;
    }
}
