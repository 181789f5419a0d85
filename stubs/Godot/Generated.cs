// Stand-in for what Godot's C# source generator adds to the front end's scripts: the names of their
// signals and of the methods they connect by name. The real Godot build generates these itself.
using Godot;

public partial class CardControl
{
    public static class SignalName
    {
        public static readonly StringName CardDroppedOn = "CardDroppedOn";
        public static readonly StringName CardSelectionChanged = "CardSelectionChanged";
    }
}

public partial class CardRow
{
    public static class SignalName
    {
        public static readonly StringName OrderChanged = "OrderChanged";
        public static readonly StringName SelectionChanged = "SelectionChanged";
    }
}

public partial class Gamble
{
    public static class MethodName
    {
        public static readonly StringName OnSelectionChanged = "OnSelectionChanged";
    }
}

namespace DonkeysAndDroids
{
    public partial class ProgramScreen
    {
        public static class MethodName
        {
            public static readonly StringName OnHandSelectionChanged = "OnHandSelectionChanged";
            public static readonly StringName OnOrderChanged = "OnOrderChanged";
        }
    }
}
