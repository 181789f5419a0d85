/*
 * Base record for all requests, keyed by a Guid, with a check that a command accepts this
 * request's type.
 */
using FenveTro.Game.Execution.Commands;

namespace FenveTro.Game.Execution.Requests;

public abstract record Request(
    Guid RequestId
)
{
    /// <summary>
    /// A single shared placeholder whose id is Guid.Empty.
    /// </summary>
    public static readonly EmptyRequest s_Empty = new();

    /// <summary>
    /// Matches on the exact runtime type, so a subclass of a listed type is rejected, and an empty
    /// RequestTypes gives false.
    /// </summary>
    public bool IsCommandCompatible(Command command)
    {
        var requestType = GetType();
        foreach (var commandRequestType in command.RequestTypes)
        {
            if (commandRequestType == requestType)
                return true;
        }

        return false;
    }
}

public sealed record EmptyRequest()
    : Request(Guid.Empty);
