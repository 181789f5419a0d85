/*
 * Each subclass turns the current CoreLoop into an ordered list of intents, and Execute runs that
 * list through a ModifierStack built from the robot and every avatar cell, collecting the results.
 * Preview runs the same path on a copy of the CoreLoop marked IsPreview. IsValid and
 * EstimateEnergyCost both read those preview results. RequestTypes holds the request types that
 * each subclass passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Execution.Commands;

public abstract record Command(Guid RequestId, params Type[] RequestTypes)
{
    #region To be implemented
    
    /// <summary>
    /// Subclasses append intents in the order they should run; they may also touch coreLoop
    /// directly, which then happens during previews as well.
    /// </summary>
    protected abstract void CreateIntents(
        CoreLoop coreLoop,
        List<Intents.Intent> intents);
    
    #endregion

    public List<Result> Preview(CoreLoop coreLoop)
    {
        // Running Execute against a copied CoreLoop flagged IsPreview lets validation and cost
        // estimates reuse the real path, with force and verbose both off.
        CoreLoop previewCoreLoop = new CoreLoop(coreLoop) { IsPreview = true };
        return Execute(previewCoreLoop, false, false);
    }
    
    public List<Result> Execute(
        CoreLoop coreLoop,
        bool force,
        bool verbose)
    {
        List<Result> results = new List<Result>();
        List<Intents.Intent> intents = new List<Intents.Intent>();
        CreateIntents(coreLoop, intents);

        ModifierStack modifierStack = GetModifierStack(coreLoop);
        modifierStack.Execute(RequestId, coreLoop, intents, results, force, verbose);
        return results;
    }

    private static ModifierStack GetModifierStack(CoreLoop coreLoop)
    {
        ModifierStack modifierStack = new ModifierStack();
        // The robot is pushed first, then each cell whose Poi is an Avatar, in board order.
        modifierStack.Push(coreLoop.Robot);
        foreach (var cell in coreLoop.Board.Cells)
        {
            if (cell.Poi is Avatar)
            {
                modifierStack.Push(cell);
            }
        }
        return modifierStack;
    }

    /// <summary>
    /// Three outcomes: an empty preview gives Invariant, a lone InvalidInstructionResult gives
    /// Invalid, and anything else is valid, with reason set to the cast of -1.
    /// </summary>
    public bool IsValid(CoreLoop coreLoop, out EInvalidReason reason)
    {
        List<Result> previewResult = Preview(coreLoop);
        if (previewResult.Count == 0)
        {
            reason = EInvalidReason.Invariant;
            return false;
        }
        else if (previewResult is [InvalidInstructionResult])
        {
            reason = EInvalidReason.Invalid;
            return false;
        }
        else
        {
            reason = (EInvalidReason)(-1);
            return true;
        } 
    }

    public int EstimateEnergyCost(CoreLoop coreLoop)
    {
        List<Result> previewResult = Preview(coreLoop);
        if (previewResult.Count == 0)
            return 0;
        // Only the last CurrencyResult counts. Energy 10 before and 7 in the last result gives a
        // cost of 3; with no CurrencyResult the energy stays and the cost is 0.
        int newEnergy = coreLoop.Currency.Energy;
        foreach (var result in previewResult)
        {
            if (result is CurrencyResult currencyResult)
                newEnergy = currencyResult.NewCurrency.Energy;
        }

        // A negative value means energy was gained; 5 before and 8 after gives -3.
        return coreLoop.Currency.Energy - newEnergy;
    }

    /// <summary>
    /// This produces text such as "Command { RequestId = ..., RequestTypes = [ DrawGlitchRequest ]
    /// }", using type names without namespaces; the subclasses shown replace it with their own
    /// text.
    /// </summary>
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("Command");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    protected virtual bool PrintMembers(System.Text.StringBuilder builder)
    {
        // This throws InsufficientExecutionStackException when the stack is near exhaustion,
        // instead of overflowing.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("RequestId = ");
        builder.Append(RequestId.ToString());
        builder.Append(", RequestTypes = [ ");
        builder.Append(string.Join(", ", RequestTypes.Select(t => t.Name)));
        builder.Append(" ]");
        // Returning true makes ToString add a space before the closing brace.
        return true;
    }
}
