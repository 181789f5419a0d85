/*
 * Shows six player stats as labels (energy, carry, delivery, tape length, hand size and program
 * position). _Ready must run before Configure, since Configure writes to the labels. The first
 * Configure call stores the values as a baseline and writes the text directly. Each later call
 * compares the new values with the stored ones and queues a pop, tint and sound on the caller's
 * tween for every stat that changed. It then stores the new values as the next baseline.
 */
using Godot;
using System;
using FenveTro.Game.GameState;

public partial class CurrencyBar : Control
{
	private Control m_CarryContainer;
	private Label m_CarryLabel;
	private Currency m_CurrentCurrency;
	private int m_CurrentProgramCount;
	private Control m_DeliveryContainer;
	private Label m_DeliveryLabel;
	private Control m_EnergyContainer;
	private Label m_EnergyLabel;
	/// <summary>
	/// Stays false until the first Configure call, which only records values and never animates.
	/// </summary>
	private bool m_HasCurrency;
	private Control m_ProgramContainer;
	private Label m_ProgramLabel;
	private Control m_TapeContainer;
	private Label m_TapeLabel;
	private Control m_HandContainer;
	private Label m_HandLabel;

	public override void _Ready()
	{
		m_EnergyContainer = GetNode<Control>("%Energy");
		m_CarryContainer = GetNode<Control>("%Carry");
		m_DeliveryContainer = GetNode<Control>("%Delivery");
		m_TapeContainer = GetNode<Control>("%Tape");
		m_ProgramContainer = GetNode<Control>("%Program");
		m_HandContainer = GetNode<Control>("%Hand");

		m_EnergyLabel = GetNode<Label>("%Energy/Label");
		m_CarryLabel = GetNode<Label>("%Carry/Label");
		m_DeliveryLabel = GetNode<Label>("%Delivery/Label");
		m_TapeLabel = GetNode<Label>("%Tape/Label");
		m_ProgramLabel = GetNode<Label>("%Program/Label");
		m_HandLabel = GetNode<Label>("%Hand/Label");

		ResetVisuals();
	}

	/// <summary>
	/// Restores unit scale and white tint on every stat, clearing any state a tween left behind.
	/// </summary>
	private void ResetVisuals()
	{
		m_EnergyContainer.Scale = Vector2.One;
		m_CarryContainer.Scale = Vector2.One;
		m_DeliveryContainer.Scale = Vector2.One;
		m_TapeContainer.Scale = Vector2.One;
		m_ProgramContainer.Scale = Vector2.One;
		m_HandContainer.Scale = Vector2.One;

		m_EnergyLabel.Modulate = s_BaseColor;
		m_CarryLabel.Modulate = s_BaseColor;
		m_DeliveryLabel.Modulate = s_BaseColor;
		m_TapeLabel.Modulate = s_BaseColor;
		m_ProgramLabel.Modulate = s_BaseColor;
		m_HandLabel.Modulate = s_BaseColor;
	}

	/// <summary>
	/// Without a tween, changed stats update their text at once with no pop, tint or sound.
	/// </summary>
	public void Configure(CoreLoop coreLoop, int programCount, Currency currency, Tween tween = null)
	{
		if (!m_HasCurrency)
		{
			m_CurrentCurrency = currency;
			m_CurrentProgramCount = programCount;
			m_HasCurrency = true;

			SetAllTexts(coreLoop, programCount, currency);
			ResetVisuals();
			return;
		}

		// The gain or loss sound is picked from the energy comparison before the call.
		AnimateStat(m_EnergyContainer, m_EnergyLabel,
			oldValue: m_CurrentCurrency.Energy,
			newValue: currency.Energy,
			tween: tween,
			sound: currency.Energy > m_CurrentCurrency.Energy ? MusicManager.ESound.Energy : MusicManager.ESound.EnergyLose,
			formatter: value => value.ToString());

		// Packs carry and max carry into one number so a change to either one animates. For
		// example, 3/5 becomes 50003 and 3/6 becomes 60003. The two stay distinct only while Carry
		// is below 10000, and the formatter ignores the packed value.
		int oldCarry = m_CurrentCurrency.Carry + m_CurrentCurrency.MaxCarry * 10000;
		int newCarry = currency.Carry + currency.MaxCarry * 10000;
		AnimateStat(m_CarryContainer, m_CarryLabel,
			oldValue: oldCarry,
			newValue: newCarry,
			tween: tween,
			sound: MusicManager.ESound.Carry,
			formatter: _ => $"{currency.Carry}/{currency.MaxCarry}");

		AnimateStat(m_DeliveryContainer, m_DeliveryLabel,
			oldValue: m_CurrentCurrency.Delivery,
			newValue: currency.Delivery,
			tween: tween,
			sound: MusicManager.ESound.Delivery,
			formatter: value => $"{value}/{coreLoop.Board.TargetDeliveryAmount}");

		AnimateStat(m_TapeContainer, m_TapeLabel,
			oldValue: m_CurrentCurrency.TapeLength,
			newValue: currency.TapeLength,
			tween: tween,
			sound: MusicManager.ESound.TapeLength,
			formatter: value => value.ToString());

		AnimateStat(m_HandContainer, m_HandLabel,
			oldValue: m_CurrentCurrency.HandSize,
			newValue: currency.HandSize,
			tween: tween,
			sound: MusicManager.ESound.Hand,
			formatter: value => value.ToString());

		AnimateStat(m_ProgramContainer, m_ProgramLabel,
			oldValue: m_CurrentProgramCount,
			newValue: programCount,
			tween: tween,
			sound: MusicManager.ESound.Program,
			formatter: value =>
			{
				// The count runs down. With ProgramCount 3, a value of 3 shows "Program 1/3", a
				// value of 1 shows "Program 3/3", and 0 shows 0.
				int currentProgram = value == 0 ? 0 : 1 + coreLoop.Robot.ProgramCount - value;
				return $"Program {currentProgram}/{coreLoop.Robot.ProgramCount}";
			});

		// The baseline is replaced only after every animation is queued, because each comparison
		// above needs the old values.
		m_CurrentCurrency = currency;
		m_CurrentProgramCount = programCount;
	}

	private void SetAllTexts(CoreLoop coreLoop, int programCount, Currency currency)
	{
		m_EnergyLabel.Text = currency.Energy.ToString();
		m_CarryLabel.Text = $"{currency.Carry}/{currency.MaxCarry}";
		m_DeliveryLabel.Text = $"{currency.Delivery}/{coreLoop.Board.TargetDeliveryAmount}";
		m_TapeLabel.Text = currency.TapeLength.ToString();
		m_HandLabel.Text = currency.HandSize.ToString();

		int currentProgram = programCount == 0 ? 0 : 1 + coreLoop.Robot.ProgramCount - programCount;
		m_ProgramLabel.Text = $"Program {currentProgram}/{coreLoop.Robot.ProgramCount}";
	}

	private void AnimateStat(Control container, Label label, int oldValue, int newValue,
		Tween tween, MusicManager.ESound sound, Func<int, string> formatter)
	{
		// If a stat is unchanged, its text is refreshed without animation. If the formatter is
		// null, the existing text is kept.
		if (oldValue == newValue || formatter == null)
		{
			label.Text = formatter?.Invoke(newValue) ?? label.Text;
			return;
		}

		if (tween != null)
		{
			bool isGain = newValue > oldValue;
			// The tint applies immediately, but the text, pop and sound wait until the tween
			// reaches this step.
			label.Modulate = isGain ? s_GoodColor : s_BadColor;
			// Parallel mode makes the callback and both property tweens start together. Turning it
			// off afterwards lets steps the caller appends later run after them.
			tween.SetParallel(true);
			tween.TweenCallback(Callable.From(() =>
			{
				// Jumps to double size, then the scale tween eases back to 1 over 0.25 s with
				// overshoot.
				container.Scale = new Vector2(2, 2);
				label.Text = formatter(newValue);
				Main.Instance.Music.Play(sound);
			}));
			tween.TweenProperty(container, "scale", Vector2.One, 0.25).SetTrans(Tween.TransitionType.Back).SetEase(Tween.EaseType.Out);
			tween.TweenProperty(label, "modulate", s_BaseColor, 0.25f).SetTrans(Tween.TransitionType.Cubic).SetEase(Tween.EaseType.Out);
			tween.SetParallel(false);
		}
		else
		{
			label.Text = formatter(newValue);
		}
	}

	/// <summary>
	/// The loss tint, white base and gain tint, each fading back to the base over 0.25 s.
	/// </summary>
	private static readonly Color s_BadColor = new Color(.94f, .6f, .6f, 1);
	private static readonly Color s_BaseColor = new Color(1, 1, 1, 1);
	private static readonly Color s_GoodColor = new Color(.65f, .84f, .65f, 1);
}
