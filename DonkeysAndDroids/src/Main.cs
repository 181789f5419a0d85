/*
 * Root Godot node that drives the game UI from a GameRuntime. It starts a match from a seed, turns
 * the runtime's published events into screen changes and animations, and sends player commands
 * back to the runtime. Results from applied steps are queued until a state change, then played on
 * the current screen inside one tween. The next requested step is held while that tween runs, so
 * requests are not shown while results are still animating. Screen switches fade the old screen
 * out over a quarter second.
 */
using Godot;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DonkeysAndDroids;
using FenveTro.Game.GameState;
using FenveTro.Game.Execution;
using FenveTro.Game.Execution.Commands;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.Utils;
using FenveTro.Game;
using FenveTro.Game.Execution.Requests;

public partial class Main : CanvasLayer
{
	// Sub-screen references.
	private Background m_Background;
	private LogoScreen m_LogoScreen;
	private MetaGameScreen m_MetaGameScreen;
	private CoreLoopScreen m_CoreLoopScreen;
	private VictoryScreen m_VictoryScreen;

	/// <summary>
	/// Holds Request.s_Empty until the first request is processed.
	/// </summary>
	public Request CurrentRequest {get; private set;} = Request.s_Empty;
	/// <summary>
	/// Pending request from the runtime, held here while m_Tween is non-null.
	/// </summary>
	private Request? m_NextRequest = null;
	private IScreen? m_CurrentScreen;
	/// <summary>
	/// Filled by StepApplied events and drained on the next StateChanged.
	/// </summary>
	public Queue<Result> Results {get;} = new Queue<Result>();
	/// <summary>
	/// While non-null, incoming requests wait instead of calling ProcessNextRequest.
	/// </summary>
	private Tween? m_Tween = null;

	private GameRuntime m_Runtime;

	public static Main? Instance { get; set; }
	public CoreLoop CoreLoop {get; private set;}
	public int Seed {get; private set;}
	public string StringSeed => SeedString.ToString(Seed, true, false);
	public MusicManager Music {get;} = new MusicManager();

	public OptionsMenu OptionsMenu {get; private set;}
	public enum EScreenId
	{
		Logo,
		MetaGame,
		CoreLoop,
		Victory
	}

	public override void _Ready()
	{
		// Adds the default listener only when none is registered, so a second call does not add a
		// duplicate.
		if (!Trace.Listeners.OfType<DefaultTraceListener>().Any())
			Trace.Listeners.Add(new DefaultTraceListener());

		Instance = this;

		m_Runtime = new GameRuntime();
		// Must be subscribed before StartCoreLoop calls Start, or early events would be missed.
		m_Runtime.Published += (_, e) => OnGameEvent(e);

		// Get references.
		m_Background = GetNode<Background>("Background");
		m_LogoScreen = GetNode<LogoScreen>("LogoScreen");
		m_MetaGameScreen = GetNode<MetaGameScreen>("MetaGameScreen");
		m_CoreLoopScreen = GetNode<CoreLoopScreen>("CoreLoopScreen");
		m_VictoryScreen = GetNode<VictoryScreen>("VictoryScreen");
		OptionsMenu = GetNode<OptionsMenu>("OptionsMenu");

		// The logo screen is the first screen that TransitionScreen fades away from.
		m_CurrentScreen = m_LogoScreen;

		// Initialize the music
		Music.Init(this);
		Music.PlaySong(MusicManager.ESong.MetaGame);
	}

	public void StartMetaGame()
	{
		Music.PlaySong(MusicManager.ESong.MetaGame);
		Tween tween = GetTree().CreateTween();
		TransitionScreen(m_MetaGameScreen, tween);
	}

	public void TransitionScreen<T>(T newScreen, Tween tween) where T : Control, IScreen
	{
		// Inputs are re-enabled even when newScreen is already current, because ProcessNextRequest
		// disables them first.
		newScreen.EnableInputs();

		if (m_CurrentScreen == newScreen)
			return;

		// Index 1 draws the new screen before the children that follow it, so an old screen placed
		// after it fades out on top.
		MoveChild(newScreen, 1);
		var oldControl = m_CurrentScreen as Control;
		var oldScreen = m_CurrentScreen;
		m_CurrentScreen = newScreen;

		newScreen.Modulate = new Color(1, 1, 1, 1);
		newScreen.Visible = true;
		newScreen.Activate();
		
		// After the fade, the callback hides the old screen and restores full modulate so it shows
		// normally when reused.
		tween.TweenProperty(oldControl, "modulate", new Color(0, 0, 0, 0), 0.25f);
		tween.TweenCallback(Callable.From(() =>
		{
			oldScreen.Deactivate();
			oldControl.Visible = false;
			oldControl.Modulate = new Color(1, 1, 1, 1);
		}));
	}

	public void StartCoreLoop(int seed, EDifficulty difficulty, ERobotType selectedRobot)
	{
		Seed = seed;

		// The ulong cast wraps negative seeds: -1 becomes 18446744073709551615 for SRandom, while
		// MatchParameters keeps the int unchanged.
		CoreLoop = new CoreLoop(new SRandom((ulong)seed), new MatchParameters(selectedRobot, difficulty, seed));
		
		m_Runtime.Start(CoreLoop);
	}
	
	void OnGameEvent(GameEvent gameEvent)
	{
		switch(gameEvent.Payload)
		{
			// If a tween is pending, the step waits, and the StateChanged final callback processes
			// it.
			case NextStepIssued e when e.Step is not null:
				m_NextRequest = e.Step;
				if (m_Tween is not null)
					break;
				ProcessNextRequest();
				break;

			case StepApplied e:
				GD.Print("Results available");
				foreach (var r in e.Results)
					Results.Enqueue(r);
				break;
			
			case StateChanged e:
				GD.Print("State changed");
				m_Tween = GetTree().CreateTween();

				// All queued results share one tween. After a handled result, SetParallel(false)
				// makes the tween's later steps run in sequence.
				while (Results.TryDequeue(out Result? result))
				{
					GD.Print($"{result}");
					if (m_CurrentScreen!.HandleResult(result, m_Tween))
						m_Tween.SetParallel(false);
					else
						GD.Print("> Unhandled result!");
				}

				// Runs after all result animations, clearing the gate and showing the pending
				// request.
				m_Tween.TweenCallback(Callable.From(() =>
				{
					m_Tween = null;
					ProcessNextRequest();
				}));
				break;
			
			case StepRejected e:
				GD.Print($"Invalid action: {e.Reason}");
				break;
			
			case GameOver e:
				GD.Print("Game over");
				break;
		}
	}

	void ProcessNextRequest()
	{
		// Inputs stay off during the transition, and TransitionScreen re-enables them on the
		// target screen.
		m_CurrentScreen!.DisableInputs();
		
		CurrentRequest = m_NextRequest!;
		m_NextRequest = null;
	
		GD.Print($"Next step: {CurrentRequest}");

		// This tween stays in m_Tween afterward, so later NextStepIssued events wait for the next
		// StateChanged animations to finish.
		m_Tween = GetTree().CreateTween();
		var tween = m_Tween;

		switch (CurrentRequest)
		{
			case DrawGlitchRequest request:
				Music.PlaySong(MusicManager.ESong.Shop);
				TransitionScreen(m_CoreLoopScreen, tween);
				m_CoreLoopScreen.DrawGlitch(request.Card, tween);
				break;
			
			case ImproveRequest request:
				TransitionScreen(m_CoreLoopScreen, tween);
				m_CoreLoopScreen.Improve(tween);
				break;

			case GambleRequest request:
				TransitionScreen(m_CoreLoopScreen, tween);
				m_CoreLoopScreen.CosmicRays(CoreLoop.BoosterPack, tween);
				break;
			
			case BufferOverflowRequest request:
				TransitionScreen(m_CoreLoopScreen, tween);
				m_CoreLoopScreen.BufferOverflow(tween);
				break;

			case ExecuteProgramRequest request:
				Music.PlaySong(MusicManager.ESong.CoreLoop);
				TransitionScreen(m_CoreLoopScreen, tween);
				m_CoreLoopScreen.ExecuteProgram(tween);
				break;

			case ScoringRequest request:
			{
				Music.PlaySong(MusicManager.ESong.Scoring);
				TransitionScreen(m_VictoryScreen, tween);
				m_VictoryScreen.Configure(CoreLoop, tween);
				break;
			}
		}
	}

	public void Execute(Command command)
	{
		// Null commands are ignored.
		if (command == null)
			return;

		GD.Print($"Execute {command}");
		// Outcomes come back through the runtime's Published events rather than a return value.
		m_Runtime.Submit(command, CancellationToken.None);
	}
}
