  /*
   * Declares the enumerations shared by the game's namespaces: difficulty, run phases, reasons an
   * action is invalid, card locations, directions, robot types, modifiers, cards, rarities and
   * board cell types. None of them carries behavior. Each member takes its integer value from its
   * declaration order, starting at zero, unless a value is set explicitly.
   */
  namespace FenveTro.Game
  {
    public enum EDifficulty
    {
      Easy,
      Medium,
      Hard,
    }
  }
  namespace FenveTro.Game.Execution
  {
    public enum ERunPhase
    {
      Init,
      ExecuteProgram,
      Scoring,
      DrawGlitch,
      Improve,
      Gamble,
      BufferOverflow,
      /// <summary>
      /// _Count takes the value 7, one past BufferOverflow, so it counts the phases declared before
      /// it rather than naming a phase.
      /// </summary>
      _Count,
    }
  }
  namespace FenveTro.Game.Execution.Results
  {
    public enum EInvalidReason
    {
      NotFound,
      Invariant,
      Blocked,
      OutOfBounds,
      NoEnergy,
      NoTarget,
      NoAmount,
      AlreadyExecuted,
      Invalid,
      NoSpace,
    }
    public enum ECardLocation
    {
      Tape,
      Hand,
      Deck,
      Discard,
      Robot,
      Board,
    }
  }
  namespace FenveTro.Game
  {
    public enum EDirection
    {
      Right,
      TopRight,
      TopLeft,
      Left,
      BottomLeft,
      BottomRight,
      /// <summary>
      /// The number of directions, not a direction itself.
      /// </summary>
      Max,
    }
    public enum ERobotType
    {
      Vintage,
      Courier,
      Analyst,
      Ranger,
    }
    public enum EModifierKind
    {
      Card,
      Robot,
      Cell,
    }
    public enum EModifierId
    {
      /// <summary>
      /// _Invalid is pinned at -1, so Corrupt still starts at 0 and every real modifier id is
      /// non-negative.
      /// </summary>
      _Invalid = -1,
      Corrupt,
      Unreliable,
      RaceCondition,
      Throttled,
      Effective,
      Optimized,
      Efficient,
      Persistent,
      Analytic,
      Rain,
      Drought,
      Pest,
      Gravity,
      HeatWave,
      CourierOverspill,
      RangerFertileRest,
      GlobalImmunity,
    }
    public enum EModifierDuration
    {
      ShortTerm,
      Temporary,
      Permanent,
    }
  }
  namespace FenveTro.Game.Cards
  {
    public enum ECardType
    {
      Glitch,
      Patch,
    }
    public enum ECard
    {
      Bitflip,
      ShortCircuit,
      Slipstream,
      Latency,
      Rain,
      Drought,
      Pest,
      Gravity,
      HeatWave,
      SolarFlare,
      LightningStorm,
      MeteorStorm,
      WindStorm,
      /// <summary>
      /// Move is pinned at 4096 (bit 12), and the members after it count up to Stabilize at 4115.
      /// Each of these has bit 12 set, while Bitflip through WindStorm (0 to 12) do not.
      /// </summary>
      Move = 1 << 12,
      TurnLeft,
      TurnRight,
      Interact,
      NoOp,
      Potentiate,
      Optimize,
      Streamline,
      Persist,
      Remember,
      Reason,
      DetoxiumPrime,
      FlyingDisk,
      AluminumHat,
      EMField,
      AtomicClock,
      Jump,
      Repeat,
      Rest,
      Stabilize,
    }
    public enum ERarity
    {
      Common,
      Magic,
      Uncommon,
      Rare,
      Legendary,
    }
  }
  namespace FenveTro.Game.Board
  {
    public enum ECellType
    {
      Grass,
      Dry,
      Fertile,
      Mud,
      Blocked,
      Rocky,
    }
  }
