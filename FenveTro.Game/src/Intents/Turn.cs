/*
 * Rotates the avatar on a cell by a signed number of direction steps, wrapping around
 * EDirection.Max, and reports its new facing.
 */
using FenveTro.Game.Board;
using FenveTro.Game.Execution.Results;
using FenveTro.Game.GameState;
using FenveTro.Game.Pois;

namespace FenveTro.Game.Intents
{
    public class Turn : Intent
    {
        private readonly Cell cell;

        public Turn(Cell cell, int delta) : base(0)
        {
            this.cell = cell;
            Delta = delta;
        }

        public override void Run(Guid requestId, CoreLoop coreLoop, List<Intent> newIntents, List<Result> results)
        {
            var current = (Avatar)cell.Poi;

            // C# remainder keeps the dividend's sign, so negatives are shifted up; with six
            // directions, facing 1 and Delta -3 give -2, then 4.
            int newDirection = (((int)current.Direction) + Delta) % (int)EDirection.Max;
            if (newDirection < 0)
                newDirection += (int)EDirection.Max;
            
            current.Direction = (EDirection)newDirection;

            results.Add(new PoiResult(requestId,
                                      new (coreLoop.Board),
                                      current,
                                      cell.Hex));

            base.Run(requestId, coreLoop, newIntents, results);
        }

        /// <summary>
        /// Checked here because Run casts cell.Poi to Avatar without a test.
        /// </summary>
        public override bool IsValid(CoreLoop coreLoop) => base.IsValid(coreLoop) && cell.Poi is Avatar;

        public int Delta { get; set; }

        public override string ToString() => $"Turn by {Delta}, " + base.ToString();
    }
}
