/*
 * Result records report state changes, and each one is keyed by the id of the request that caused
 * it. Most carry the new value, such as a hand, deck, currency or program. Marker results carry
 * only the id, and board results pair a board with a hex. ToString joins card lists with commas
 * for logging.
 */
using FenveTro.Game.Cards;
namespace FenveTro.Game.Execution.Results;

public record RunCardResult(
    Guid RequestId
   ,Card Card
) : Result(RequestId)
{
    public override string ToString() => $"Run card result: {Card}";
}

public record RunPhaseResult(
    Guid RequestId
   ,ERunPhase NewRunPhase
) : Result(RequestId)
{
    public override string ToString() => $"Run phase result: {NewRunPhase}";
}

public record ShopResult(
    Guid RequestId
   ,Card[] Shop
) : Result(RequestId)
{
    /// <summary>
    /// Joins each card's text with ", ", so an empty shop prints "Shop result: " and a null array
    /// throws.
    /// </summary>
    public override string ToString() => "Shop result: " + string.Join(", ", Shop.Select(c => c.ToString()));
}

/// <summary>
/// The tape is exposed as a read-only list, unlike the arrays in the other card results.
/// </summary>
public record TapeResult(
    Guid RequestId
    ,IReadOnlyList<Card> Tape
) : Result(RequestId)
{
    public override string ToString() => "Tape result: " + string.Join(", ", Tape.Select(c => c.ToString()));
}

/// <summary>
/// Record equality compares RequestId plus each derived field.
/// </summary>
public abstract record Result(
    Guid RequestId
);

public record CurrencyResult(
    Guid RequestId
   ,GameState.Currency NewCurrency
) : Result(RequestId)
{
    public override string ToString() => $"Currency result: {NewCurrency}";
}

public record ProgramResult(
    Guid RequestId
   ,int NewProgram
) : Result(RequestId)
{
    public override string ToString() => $"Program result: {NewProgram}";
}

/// <summary>
/// Records compare arrays by reference, so two hand results with equal cards in different arrays
/// are not equal.
/// </summary>
public record HandResult(
    Guid RequestId
   ,Card[] Hand
) : Result(RequestId)
{
    public override string ToString() => "Hand result: " + string.Join(", ", Hand.Select(c => c.ToString()));
}

public record DeckResult(
    Guid RequestId
   ,Card[] Deck
) : Result(RequestId)
{
    public override string ToString() => "Deck result: " + string.Join(", ", Deck.Select(c => c.ToString()));
}

public record DiscardResult(
    Guid RequestId
   ,Card[] Discard
) : Result(RequestId)
{
    public override string ToString() => "Discard result: " + string.Join(", ", Discard.Select(c => c.ToString()));
}

public record NextGlitchResult(
    Guid RequestId
   ,int NextGlitch
) : Result(RequestId)
{
    public override string ToString() => $"Next glitch result: {NextGlitch}";
}

/// <summary>
/// The record type alone is the signal, so no value is needed beyond the id.
/// </summary>
public record NoMoreGamblingResult(
    Guid RequestId
) : Result(RequestId)
{
    public override string ToString() => "No more gambling result";
}

public record NoMoreBufferOverflowResult(
    Guid RequestId
) : Result(RequestId)
{
    public override string ToString() => "No more buffer overflow result";
}

/// <summary>
/// Carries no robot data; receivers read the robot from the core loop.
/// </summary>
public record ModifyRobotResult(
    Guid RequestId
) : Result(RequestId)
{
    public override string ToString() => "Modify robot result";
}

public record ModifyCardResult(
    Guid RequestId
   ,Card Card
   ,EModifierId Modifier
   ,ECardLocation Location
) : Result(RequestId)
{
    public override string ToString() => $"Modify card result: {Card} {Modifier} in {Location}";
}

/// <summary>
/// Board results carry a copy of the board taken when the change happened, so the cell can be looked
/// up by its hex as it was then.
/// </summary>
public record ModifyCellResult(
    Guid RequestId
   ,Board.Board Board
   ,EModifierId Modifier
   ,Utils.Hex Hex
) : Result(RequestId)
{
    public override string ToString() => $"Modify cell result: {Hex} {Modifier}";
}

/// <summary>
/// Poi may be null, and ToString then prints the hex followed by an empty slot.
/// </summary>
public record PoiResult(
    Guid RequestId
   ,Board.Board Board
   ,Pois.Poi? Poi
   ,Utils.Hex Hex
) : Result(RequestId)
{
    public override string ToString() => $"Poi result: {Hex} {Poi}";
}

public record CellTypeResult(
    Guid RequestId
   ,Board.Board Board
   ,Utils.Hex Hex
) : Result(RequestId)
{
    public override string ToString() => $"Cell type result: {Hex}";
}

/// <summary>
/// Card and Cell are both optional, and Cell?.Hex lets a null cell print as empty instead of
/// throwing.
/// </summary>
public record InvalidInstructionResult(
    Guid RequestId
   ,EInvalidReason Reason
   ,Card? Card
   ,Board.Cell? Cell
) : Result(RequestId)
{
    public override string ToString() => $"Invalid instruction result: {Reason} {Card} {Cell?.Hex}";
}
