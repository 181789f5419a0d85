/*
 * Restores energy by passing the restore amount as a negative energy cost. Run adjusts that cost
 * by the type of the rest cell before calling the base. The adjustment mutates EnergyCost itself,
 * so running the same instance again compounds it.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Data;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using System;
using System.Collections.Generic;

namespace FenveTro.Game.Intents;

public class Rest : Intent
{
    public Rest(Cell cell, int restoreEnergyAmount) : base(-restoreEnergyAmount)
    {
        _cell = cell;
    }

    public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
    {
        if (_cell.Type == ECellType.Fertile)
        {
            // Fertile cells make the cost more negative, so they restore more energy.
            EnergyCost -= Balancing.Instance.FertileRestEnergyReplenish;
        }
        else if (_cell.Type == ECellType.Dry)
        {
            // The Dry malus can reduce restoration to nothing but never turns it into a cost:
            // restoring 3 gives -3, and a malus of 5 yields min(0, 2) = 0.
            EnergyCost = Math.Min(0, EnergyCost + Balancing.Instance.DryRestEnergyMalus);
        }

        base.Run(requestId, coreLoop, newIntents, results);
    }

    public override string ToString()
    {
        return "Rest, " + base.ToString();
    }

    private Cell _cell;
}
