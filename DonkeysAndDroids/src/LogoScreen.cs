/*
 * Title screen whose only control is a start button assigned in the inspector. Pressing it logs a
 * line and asks Main to start the meta game.
 */
using DonkeysAndDroids;
using Godot;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Results;


public partial class LogoScreen : Control, IScreen
{
    [ExportGroup("Buttons")]
    [Export] private Button StartButton;
    
    public override void _Ready()
    {
        StartButton.Pressed += OnStartButtonPressed;
	}

	public override void _Process(double delta)
	{
	}

	public void OnStartButtonPressed()
	{
		GD.Print("Started!");

		Main.Instance.StartMetaGame();
	}

	public void Deactivate() {}

	public void EnableInputs()
	{
		StartButton.Disabled = false;
	}

	public void DisableInputs()
	{
		StartButton.Disabled = true;
	}

	public void Activate()
	{
	}

	public bool HandleResult(Result result, Tween tween)
	{
		// This screen applies no results, so every result is reported as unhandled.
		return false;
    }
}
