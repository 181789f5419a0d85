using FenveTro.Game.Cards;
namespace FenveTro.Game.Execution.Results;

/// <summary>
/// Each result carries the RequestId of the request it answers and hands it to the base Result.
/// </summary>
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

/// <summary>
/// An empty Shop or Tape prints only the prefix.
/// </summary>
public record ShopResult(
    Guid RequestId
   ,Card[] Shop
) : Result(RequestId)
{
    public override string ToString() => "Shop result: " + string.Join(", ", Shop.Select(c => c.ToString()));
}

public record TapeResult(
    Guid RequestId
    ,IReadOnlyList<Card> Tape
) : Result(RequestId)
{
    public override string ToString() => "Tape result: " + string.Join(", ", Tape.Select(c => c.ToString()));
}
