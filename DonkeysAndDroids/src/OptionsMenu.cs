/*
 * Builds an options panel that shows and edits the global settings held by
 * SettingsManager.Instance. _Ready finds the child controls by their scene-unique names, connects
 * their signals and hides the panel. ShowMenu must be called to display it, and it first copies
 * the current settings into the sliders. Each slider change is sent straight back to
 * SettingsManager. The buttons close the panel, go back to the meta game through Main.Instance,
 * quit, or open the tutorial screen.
 */
using Godot;

public partial class OptionsMenu : Control
{
    // --- References to UI elements ---
    private TutorialScreen m_TutorialScreen;
    private Button m_ContinueButton;
    private Button m_ExitGameButton;
    private Button m_ExitToMainButton;
    private Button m_TutorialButton;
    private HSlider m_MasterSlider;
    private HSlider m_MusicSlider;
    private HSlider m_SfxSlider;
    private HSlider m_GameSpeedSlider;
    
    /// <summary>
    /// Each % path needs that node marked as unique-named in the scene, or GetNode fails here.
    /// </summary>
    public override void _Ready()
    {
        // Get references to the UI elements
        m_MasterSlider = GetNode<HSlider>("%MasterSlider");
        m_MusicSlider = GetNode<HSlider>("%MusicSlider");
        m_SfxSlider = GetNode<HSlider>("%SfxSlider");
        m_GameSpeedSlider = GetNode<HSlider>("%GameSpeedSlider");
        m_TutorialScreen = GetNode<TutorialScreen>("%TutorialScreen");
        m_ContinueButton = GetNode<Button>("%ContinueButton");
        m_ExitToMainButton = GetNode<Button>("%ExitToMainButton");
        m_ExitGameButton = GetNode<Button>("%ExitGameButton");
        m_TutorialButton = GetNode<Button>("%TutorialButton");

        // Connect slider and button signals to methods
        m_MasterSlider.ValueChanged += OnMasterSliderChanged;
        m_MusicSlider.ValueChanged += OnMusicSliderChanged;
        m_SfxSlider.ValueChanged += OnSfxSliderChanged;
        m_GameSpeedSlider.ValueChanged += OnGameSpeedSliderChanged;
        m_ContinueButton.Pressed += OnContinuePressed;
        m_ExitToMainButton.Pressed += OnExitToMainPressed;
        m_ExitGameButton.Pressed += OnExitGamePressed;
        m_TutorialButton.Pressed += OnTutorialPressed;

        // Initially hide the menu
        HideMenu();
    }

    /// <summary>
    /// Shows the options menu and loads the current settings.
    /// </summary>
    public void ShowMenu()
    {
        Visible = true;

        // Load current settings into the sliders when showing the menu
        if (SettingsManager.Instance != null)
        {
            // Setting Value raises ValueChanged when the number differs, so the handlers below run
            // and write the same values back to SettingsManager, and the SFX handler also plays
            // its sound.
            m_MasterSlider.Value = SettingsManager.Instance.MasterVolumeDb;
            m_MusicSlider.Value = SettingsManager.Instance.MusicVolumeDb;
            m_SfxSlider.Value = SettingsManager.Instance.SfxVolumeDb;
            m_GameSpeedSlider.Value = SettingsManager.Instance.GameSpeed;
        }
        // Focus goes to the first slider so the menu can be used with a keyboard or gamepad.
        m_MasterSlider.GrabFocus();
    }

    /// <summary>
    /// Hides the options menu.
    /// </summary>
    public void HideMenu()
    {
        Visible = false;
    }

    private void OnMasterSliderChanged(double value)
    {
        SettingsManager.Instance?.SetMasterVolume((float)value);
    }

    private void OnMusicSliderChanged(double value)
    {
        SettingsManager.Instance?.SetMusicVolume((float)value);
    }

    private void OnSfxSliderChanged(double value)
    {
        SettingsManager.Instance?.SetSfxVolume((float)value);
        // This runs on every SFX change, even when SettingsManager is absent.
        Main.Instance.Music.Play(new FenveTro.Game.Pois.Donkey());
    }

    private void OnGameSpeedSliderChanged(double value)
    {
        SettingsManager.Instance?.SetGameSpeed((float)value);
    }

    private void OnContinuePressed()
    {
        HideMenu();
    }

    private void OnExitToMainPressed()
    {
        Main.Instance.StartMetaGame();
        HideMenu();
    }

    private void OnExitGamePressed()
    {
        GetTree().Quit(0); // Quit the game
    }

    private void OnTutorialPressed()
    {
        // Restart resets the tutorial before it is shown, and this menu stays visible underneath.
        m_TutorialScreen.Restart();
        m_TutorialScreen.Visible = true;
    }
}
