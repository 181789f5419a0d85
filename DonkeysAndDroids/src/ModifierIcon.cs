/*
 * Shows one game modifier as an icon with a hover tooltip. Configure stores the modifier, renames
 * the node after its Id and calls Refresh. Refresh picks the image from the Id and rebuilds
 * Description. UpdateTooltip copies Description into TooltipText. _Ready also calls UpdateTooltip,
 * so a Description typed in the editor shows before any modifier is set.
 */
using System;
using Godot;
using Godot.Collections;

using FenveTro.Game;
using FenveTro.Game.Modifiers;

public partial class ModifierIcon : TextureRect
{
    private Modifier m_Modifier;

    /// <summary>
    /// Exported, so it can be edited in the inspector, but Refresh overwrites it whenever a
    /// modifier is set.
    /// </summary>
    [Export(PropertyHint.MultilineText)] public string Description { get; set; } = string.Empty;

    public override void _Ready()
    {
        this.UpdateTooltip();
    }

    public void Configure(Modifier modifier)
    {
        // For example, a Rain modifier gives the node the name "Modifier_Rain".
        Name = $"Modifier_{modifier.Id}";
        this.m_Modifier = modifier;

        this.Refresh();
    }

    public void Refresh()
    {
        // Before Configure has run, Refresh leaves the texture and tooltip as they are.
        if (m_Modifier == null)
            return;

        var filePath = m_Modifier.Id switch
        {
            EModifierId.Corrupt => "res://images/corrupt.png",
            EModifierId.Unreliable => "res://images/unreliable.png",
            EModifierId.RaceCondition => "res://images/race-condition.png",
            EModifierId.Throttled => "res://images/throttled.png",
            EModifierId.Effective => "res://images/effective.png",
            EModifierId.Optimized => "res://images/optimized.png",
            EModifierId.Efficient => "res://images/efficient.png",
            EModifierId.Persistent => "res://images/persistent.png",
            EModifierId.Analytic => string.Empty,
            EModifierId.Rain => "res://images/rain.png",
            EModifierId.Drought => "res://images/drought.png",
            EModifierId.Pest => "res://images/pest.png",
            EModifierId.Gravity => "res://images/gravity.png",
            EModifierId.HeatWave => "res://images/heat-wave.png",
            EModifierId.CourierOverspill => string.Empty,
            EModifierId.RangerFertileRest => string.Empty,
            EModifierId.GlobalImmunity => string.Empty,
            _ => throw new ArgumentOutOfRangeException()
        };

        // Analytic, CourierOverspill, RangerFertileRest and GlobalImmunity map to an empty path, so
        // this load has no file to find for them. An Id outside the switch throws instead of leaving
        // a stale picture.
        Texture = GD.Load<Texture2D>(filePath);

        // This produces two lines: the Id name, then the modifier's own tooltip text.
        Description = $"{m_Modifier.Id}\n{m_Modifier.ToolTip}";
        this.UpdateTooltip();
    }

    private void UpdateTooltip()
    {
        // When Description is empty, the Id name is used instead, or an empty string if no
        // modifier has been set.
        if (!string.IsNullOrEmpty(Description))
            TooltipText = Description;
        else
            TooltipText = m_Modifier?.Id.ToString() ?? string.Empty;
    }

    public Modifier Modifier => m_Modifier;
}
