/*
 * Builds a random hex board for a difficulty and holds it as an immutable array of mutable cells,
 * plus the total amount the sheds request. Generate lays out a hexagonal grid with the avatar at
 * its centre. It then, in order, blocks cells near the centre, places donkeys, sheds, crates and
 * towers, paints terrain, marks towers and their neighbours unreliable, spreads corruption, and
 * sizes shed requests and crate contents. Splat grows patches from seed cells and Sprinkle
 * scatters single cells; blocking, Poi and corruption placements are each checked first by
 * PlacementKeepsConnectivity. The shared availableCells list loses cells as they are blocked,
 * occupied or made unreliable, so later stages skip them, and a final check throws when the avatar
 * cannot reach some Poi cell or a cell next to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using FenveTro.Game.Data;
using FenveTro.Game.Intents;
using FenveTro.Game.Modifiers;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;


namespace FenveTro.Game.Board
{
    /// <summary>
    /// The array is immutable but each Cell has settable Type and Poi, so a board's contents can
    /// still change through its cells.
    /// </summary>
    public record Board(ImmutableArray<Cell> Cells, int TargetDeliveryAmount)
    {
        /// <summary>
        /// Deep-clones every cell so that changing a cell on the copy leaves the source board
        /// untouched.
        /// </summary>
        public Board(Board clone)
        {
            Cells = ImmutableCollectionsMarshal.AsImmutableArray(clone.Cells.Select(c => new Cell(c)).ToArray());
            TargetDeliveryAmount = clone.TargetDeliveryAmount;
        }

        /// <summary>
        /// Linear scan that returns the first index whose hex matches, or -1 when no cell has it;
        /// it searches by hex because Generate leaves the cells in shuffled order.
        /// </summary>
        public int FindCellIndex(Hex hex)
        {
            for (int i = 0; i < Cells.Length; i++)
            {
                if (Cells[i].Hex == hex)
                    return i;
            }
            return -1;
        }

        public static Board Generate(ref SRandom random, EDifficulty difficulty)
        {
            List<Cell> cells = [];
            // Weight grows by a quarter per difficulty step: difficulty 0 gives 0.5 and 3 rings,
            // while difficulty 2 gives 1.0 and 4 rings.
            float weight = 0.5f + (int)difficulty / 4f;
            int numberRings = (int)(2 + 2 * weight);
            // The square loop over both axes is filtered by distance, keeping only hexes within
            // numberRings of the centre.
            for (int i = -numberRings; i <= numberRings; i++)
            {
                for (int j = -numberRings; j <= numberRings; j++)
                {
                    Hex index = new(i, j);
                    if (Hex.Distance(index, new Hex()) > numberRings)
                        continue;

                    var cell = new Cell(index);
                    cell.Type = ECellType.Grass;

                    cells.Add(cell);
                }
            }

            // Setup: avatar:
            var avatarCell = cells.Single(c => { var h = c.Hex; return h.X == 0 && h.Y == 0; });
            // Single throws unless exactly one cell sits at X 0, Y 0; the avatar there faces a
            // random direction below EDirection.Max.
            Avatar avatar = new() { Direction = (EDirection)random.Next((int)EDirection.Max) };
            avatarCell.Poi = avatar;

            // Every later placement draws from this copy, which starts without the avatar cell so
            // nothing is ever placed on it.
            List<Cell> availableCells = cells.ToList();
            availableCells.Remove(avatarCell);


            #region Inner obstacles
            // Create blocked cells. Instead of an immediate border, some scattered random hexagons
            // near the centre get blocked.
            for (int i = -numberRings - 1; i <= numberRings + 1; i++)
            {
                for (int j = -numberRings - 1; j <= numberRings + 1; j++)
                {
                    // Keeps only hexes exactly one step outside the grid; they join cells but not
                    // availableCells, so they get terrain yet never become blocked, hold a Poi or
                    // turn corrupt.
                    Hex index = new(i, j);
                    if (Hex.Distance(index, new Hex()) != numberRings + 1)
                        continue;

                    var cell = new Cell(index);
                    cell.Type = ECellType.Grass;
                    cells.Add(cell);
                }
            }

            // Example: 36 available cells, BlockedAmount 0.2 and weight 0.5 give (int)3.6 = 3
            // blocked cells.
            int blockedAmount = (int)(availableCells.Count * Balancing.Instance.BlockedAmount * weight);
            Splat(
                availableCells,
                availableCells.Where(c => Hex.Distance(c.Hex, new Hex()) is 1 or 2).ToList(),
                ref random,
                blockedAmount,
                Balancing.Instance.BlockedSpread,
                c =>
                {
                    // The check runs before the type changes, while the candidate still counts as
                    // walkable; a refused cell stays grass.
                    if (!PlacementKeepsConnectivity(cells, c))
                        return false;

                    c.Type = ECellType.Blocked;
                    return true;
                }
            );
            #endregion

            // Fill donkeys:
            Sprinkle(availableCells, ref random, Balancing.Instance.DonkeySprinkle, v => v != ECellType.Blocked, cell => cell.Poi = new Donkey());

            // Fill sheds:
            Sprinkle(availableCells, ref random, Balancing.Instance.ShedSprinkle, v => v != ECellType.Blocked, cell => cell.Poi = new Shed());

            // Fill crates:
            Sprinkle(availableCells, ref random, Balancing.Instance.CrateSprinkle, v => v != ECellType.Blocked, cell => cell.Poi = new Crate() { Amount = Balancing.Instance.CrateAmount });

            // Fill towers:
            Sprinkle(availableCells, ref random, Balancing.Instance.TowerSprinkle, v => v != ECellType.Blocked, cell => cell.Poi = new Tower());
            // Empty cells next to any Poi, the avatar included, become the seeds from which
            // corruption grows.
            var startCells = availableCells
                .Where(c =>
                {
                    if (c.Poi != null)
                        return false;

                    for (var d = EDirection.Right; d <= EDirection.BottomRight; d++)
                    {
                        var neighbour = c.Hex.GetNeighbour(d);
                        var idx = cells.FindIndex(n => n.Hex == neighbour);
                        if (idx >= 0 && cells[idx].Poi != null)
                            return true;
                    }
                    return false;
                })
                .ToList();

            // From here availableCells holds only empty cells, so corruption never lands on a Poi
            // and its amount counts only empty cells.
            availableCells.RemoveAll(c => c.Poi != null);

            #region Terrain
            // Terrain may go on Poi cells, the avatar cell and the outer ring; only blocked cells
            // are excluded.
            List<Cell> freeCells = cells.Where(c => c.Type != ECellType.Blocked).ToList();
            int dryAmount = (int)(freeCells.Count * Balancing.Instance.DryAmount * weight);
            // Fertile scales with 1 - weight, unlike the others, so at weight 1.0 its amount is
            // zero and that Splat places nothing.
            int fertileAmount = (int)(freeCells.Count * Balancing.Instance.FertileAmount * (1 - weight));
            int mudAmount = (int)(freeCells.Count * Balancing.Instance.MudAmount * weight);
            int rockyAmount = (int)(freeCells.Count * Balancing.Instance.RockyAmount * weight);

            // Each terrain Splat removes the cells it paints from freeCells, so a later terrain
            // type never overwrites an earlier one.
            Splat(
                freeCells,
                freeCells,
                ref random,
                dryAmount,
                Balancing.Instance.DrySpread,
                c =>
                {
                    c.Type = ECellType.Dry;
                    return true;
                }
            );

            Splat(
                freeCells,
                freeCells,
                ref random,
                fertileAmount,
                Balancing.Instance.FertileSpread,
                c =>
                {
                    c.Type = ECellType.Fertile;
                    return true;
                }
            );

            Splat(
                freeCells,
                freeCells,
                ref random,
                mudAmount,
                Balancing.Instance.MudSpread,
                c =>
                {
                    c.Type = ECellType.Mud;
                    return true;
                }
            );

            Splat(
                freeCells,
                freeCells,
                ref random,
                rockyAmount,
                Balancing.Instance.RockySpread,
                c =>
                {
                    c.Type = ECellType.Rocky;
                    return true;
                }
            );

            foreach (var cell in cells)
            {
                // Make towers and their neighbours unreliable:
                if (cell.Poi is Tower)
                {
                    // The tower cell leaves availableCells so corruption cannot target it.
                    if (cell.Modifiers.All(m => m.Id != EModifierId.Unreliable))
                    {
                        availableCells.Remove(cell);
                        cell.AddModifier(new UnreliableCellModifier(EModifierDuration.Permanent), []);
                    }

                    var hex = cell.Hex;
                    for (var d = EDirection.Right; d <= EDirection.BottomRight; d++)
                    {
                        var neighbour = hex.GetNeighbour(d);
                        var c = cells.FirstOrDefault(c => c.Hex == neighbour);
                        if (c == null)
                            continue;
                        if (c.Modifiers.All(m => m.Id != EModifierId.Unreliable))
                        {
                            availableCells.Remove(c);
                            // Unreliable neighbours also leave startCells, so corruption neither
                            // lands on them nor starts growing from them.
                            startCells.Remove(c);
                            c.AddModifier(new UnreliableCellModifier(EModifierDuration.Permanent), []);
                        }
                    }
                }
                else if (cell.Poi is Donkey donkey)
                    donkey.Direction = (EDirection)random.Next((int)EDirection.Max);
            }
            #endregion

            #region Corruption
            // Counts what remains after blocking, Poi removal and the unreliable cells around
            // towers.
            int corruptedAmount = (int)(availableCells.Count() * Balancing.Instance.CorruptedAmount * weight);
            Splat(
                availableCells,
                startCells,
                ref random,
                corruptedAmount,
                Balancing.Instance.CorruptedSpread,
                c =>
                {
                    // CountComponentSize treats corrupt cells as impassable, so this check keeps
                    // corruption from cutting off part of the walkable area.
                    if (!PlacementKeepsConnectivity(cells, c))
                        return false;
                    c.AddModifier(new CorruptCellModifier(EModifierDuration.Permanent), []);
                    return true;
                }
            );
            #endregion

            #region Deliveries
            // Shuffling decides which shed and crate take the remainders below; the returned board
            // keeps this order.
            random.Shuffle(CollectionsMarshal.AsSpan(cells));
            Shed[] sheds = cells.Where(c => c.Poi is Shed).Select(c => (Shed)c.Poi!).ToArray();
            Crate[] crates = cells.Where(c => c.Poi is Crate).Select(c => (Crate)c.Poi!).ToArray();

            // Example: 3 sheds with DefaultShedRequest 4 give a target of 12.
            int deliveryTargetAmount = sheds.Length * Balancing.Instance.DefaultShedRequest;

            int realisedDeliveryAmount = 0;
            for (int i = 0; i < sheds.Length - 1; i++)
            {
                // The modifier is centred on zero and scaled by CrateShedRandomness; with request
                // 4 and modifier 0.1, the shed asks for ceil(4.4) = 5.
                float modifier = (random.NextSingle() - 0.5f) * Balancing.Instance.CrateShedRandomness;
                int shedAmount = (int)Math.Ceiling(Balancing.Instance.DefaultShedRequest * (1 + modifier));
                sheds[i].Requested = shedAmount;
                realisedDeliveryAmount += shedAmount;
            }
            // If the other sheds already reach the target, for example 7 + 6 = 13 against 12, the
            // target becomes 14 so the last shed still asks for 1.
            if (realisedDeliveryAmount >= deliveryTargetAmount)
                deliveryTargetAmount = realisedDeliveryAmount + 1;
            // The last shed takes the remainder, so the requests always sum to
            // deliveryTargetAmount, which becomes TargetDeliveryAmount.
            sheds[^1].Requested = deliveryTargetAmount - realisedDeliveryAmount;

            // Easier boards offer more crate supply than the sheds request: with bonus 0.4, weight
            // 0.5 and target 12, (1.2 × 12) truncates to 14; at weight 1.0 supply equals the
            // target.
            int cratesTargetAmount = (int)((1f + Balancing.Instance.CrateOfferBonus * (1 - weight)) * deliveryTargetAmount);
            // Integer division: 14 over 3 crates gives an average of 4.
            int averageCrateAmount = cratesTargetAmount / crates.Length;
            int realisedCratesAmount = 0;
            for (int i = 0; i < crates.Length - 1; i++)
            {
                float modifier = (random.NextSingle() - 0.5f) * Balancing.Instance.CrateShedRandomness;
                // Each crate holds at least 1, and this replaces the CrateAmount set when the
                // crate was sprinkled.
                int crateAmount = (int)Math.Max(1, Math.Floor(averageCrateAmount * (1 + modifier)));
                crates[i].Amount = crateAmount;
                realisedCratesAmount += crateAmount;
            }
            // As for the sheds, the target is raised when the other crates already reach it, so
            // the last crate still holds 1.
            if (realisedCratesAmount >= cratesTargetAmount)
                cratesTargetAmount = realisedCratesAmount + 1;
            crates[^1].Amount = cratesTargetAmount - realisedCratesAmount;
            #endregion

            // Generation throws rather than return a board where some Poi has no reachable cell on
            // or next to it.
            if (!AllPoisReachable(cells))
                throw new InvalidOperationException();

            // ImmutableCollectionsMarshal wraps the fresh array without copying it, and nothing
            // else keeps that array.
            return new Board(ImmutableCollectionsMarshal.AsImmutableArray(cells.ToArray()), deliveryTargetAmount);
        }

        /// <summary>
        /// Grows patches breadth-first from random seeds in startCells, offering each cell to
        /// callback. Accepted cells leave both lists and count toward needed; refused cells are not
        /// grown from. A neighbour is queued only when a draw is at least spread, so a higher
        /// spread gives smaller patches. Neighbours come only from cells, so consumed cells are
        /// never offered again. Splat stops at needed, when startCells is empty or when every start
        /// cell was refused since the last accepted one, and does nothing when needed is zero or
        /// less.
        /// </summary>
        private static void Splat(List<Cell> cells, List<Cell> startCells, ref SRandom random, int needed, float spread, Func<Cell, bool> callback)
        {
            // Counts accepted cells across all patches, not per patch.
            int amountCells = 0;
            // Until a cell is accepted nothing changes, so a refused cell would be refused again.
            var refused = new HashSet<Cell>();
            while (amountCells < needed)
            {
                // Ends the search when no seed is left or every remaining seed was refused since
                // the last acceptance.
                if (startCells.Count == 0 || startCells.All(refused.Contains))
                    return;

                var queue = new Queue<Cell>();
                queue.Enqueue(startCells[random.Next(startCells.Count)]);

                // Visited is per patch, so a cell queued from several neighbours is offered only
                // once within a patch.
                var visited = new HashSet<Cell>();

                while (queue.TryDequeue(out Cell? cell))
                {
                    if (!visited.Add(cell))
                        continue;

                    if (!callback(cell))
                    {
                        // A refused cell stays in both lists and is neither removed nor grown
                        // from.
                        refused.Add(cell);
                        continue;
                    }

                    cells.Remove(cell);
                    startCells.Remove(cell);
                    // Each acceptance changes the board, so cells refused before may now pass and
                    // are allowed to be retried.
                    refused.Clear();
                    
                    amountCells++;

                    // Stops at once on reaching needed, and the rest of the queue is dropped.
                    if (amountCells >= needed)
                        break;

                    var hex = cell.Hex;
                    for (var d = EDirection.Right; d <= EDirection.BottomRight; d++)
                    {
                        if (random.NextSingle() < spread)
                            continue;
                        
                        var neighbour = hex.GetNeighbour(d);
                        // Looks the neighbour up in cells, so removed or absent cells, including
                        // ones already accepted, are never queued.
                        var i = cells.FindIndex(c => c.Hex == neighbour);
                        if (i >= 0)
                            queue.Enqueue(cells[i]);
                    }
                }
            }
        }

        private static void Sprinkle(List<Cell> cells, ref SRandom random, float intensity, Predicate<ECellType> filter, Action<Cell> callback)
        {
            // Example: 60 cells with intensity 0.1 allow up to 6 placements; fewer happen when
            // candidates run out or connectivity refuses.
            int placements = (int)(cells.Count * intensity);
            // Pairs each empty, filter-passing cell with its index before shuffling, so the visit
            // order is random.
            var candidates = cells.Select((c, i) => (c, i)).Where(c => c.c.Poi == null && filter(c.c.Type)).ToArray();
            random.Shuffle(candidates.AsSpan());

            int placed = 0;
            for (int k = 0; k < candidates.Length && placed < placements; k++)
            {
                int index = candidates[k].i;
                Cell cell = cells[index];
                if (cell.Poi != null || !filter(cell.Type))
                    continue;
                // A refused candidate is skipped and does not use up a placement.
                if (!PlacementKeepsConnectivity(cells, cell))
                    continue;

                callback(cell);
                placed++;
            }
        }

        private static HashSet<Cell> GetReachableFromAvatar(List<Cell> cells)
        {
            // BFS from the single avatar cell over walkable, non-corrupt cells; Poi cells are
            // never entered, so they end up outside the set.
            var avatarCell = cells.Single(c => c.Poi is Avatar);

            var reachable = new HashSet<Cell>();
            var queue = new Queue<Cell>();
            reachable.Add(avatarCell);
            queue.Enqueue(avatarCell);

            while (queue.TryDequeue(out var cell))
            {
                var hex = cell.Hex;
                for (var d = EDirection.Right; d <= EDirection.BottomRight; d++)
                {
                    var neighbourHex = hex.GetNeighbour(d);
                    var neighbour = cells.FirstOrDefault(c => c.Hex == neighbourHex);
                    if (neighbour == null || !IsWalkable(neighbour) || neighbour.Modifiers.Any(c => c.Id == EModifierId.Corrupt))
                        continue;
                    if (reachable.Add(neighbour))
                        queue.Enqueue(neighbour);
                }
            }

            return reachable;
        }

        private static bool AllPoisReachable(List<Cell> cells)
        {
            var reachable = GetReachableFromAvatar(cells);

            return cells
                .Where(c => c.Poi is Donkey || c.Poi is Shed || c.Poi is Crate || c.Poi is Tower)
                .All(poiCell =>
                {
                    // The avatar cannot stand on a Poi, so a Poi also counts as reachable when any
                    // neighbour of it is in the reachable set.
                    if (reachable.Contains(poiCell))
                        return true;
                    var hex = poiCell.Hex;
                    for (var d = EDirection.Right; d <= EDirection.BottomRight; d++)
                    {
                        var neighbourHex = hex.GetNeighbour(d);
                        var neighbour = cells.FirstOrDefault(c => c.Hex == neighbourHex);
                        if (neighbour != null && reachable.Contains(neighbour))
                            return true;
                    }
                    return false;
                });
        }

        private static bool IsWalkable(Cell cell)
        {
            // Not blocked and holding no Poi other than the avatar; corruption is checked
            // separately by the callers.
            return
                cell.Type != ECellType.Blocked &&
                cell.Poi is Avatar or null;
        }

        /// <summary>
        /// Counts the start hex plus every non-blocked, non-corrupt cell reached from it, skipping
        /// blocked as if absent; Poi cells are counted but not passed through.
        /// </summary>
        private static int CountComponentSize(List<Cell> cells, Hex start, Cell blocked = null)
        {
            var visited = new HashSet<Hex>();
            var queue = new Queue<Hex>();
            visited.Add(start);
            queue.Enqueue(start);

            while (queue.TryDequeue(out var currentHex))
            {
                for (var d = EDirection.Right; d <= EDirection.BottomRight; d++)
                {
                    var neighbourHex = currentHex.GetNeighbour(d);
                    var neighbour = cells.FirstOrDefault(c => c.Hex == neighbourHex);
                    if (neighbour == null)
                        continue;

                    if (neighbour == blocked)
                        continue;

                    if (neighbour.Type == ECellType.Blocked || neighbour.Modifiers.Any(c => c.Id == EModifierId.Corrupt))
                        continue;

                    if (visited.Add(neighbourHex))
                    {
                        // Only cells through which the avatar can move are traversable for the component. Otherwise avatar wouldn't be connected...
                        if (neighbour.Poi is Avatar or null)
                            queue.Enqueue(neighbourHex);
                    }
                }
            }

            return visited.Count;
        }

        private static bool PlacementKeepsConnectivity(List<Cell> cells, Cell candidate)
        {
            // A cell that is not walkable does not carry movement, so covering it cannot split the
            // walkable area.
            if (!IsWalkable(candidate))
                return true;

            // The count starts from the default hex and is taken with and without the candidate.
            int before = CountComponentSize(cells, default);
            int after = CountComponentSize(cells, default, candidate);

            // Only the candidate itself may drop out: 40 before and 39 after passes, but 34 after
            // means five more cells were cut off, and an unchanged count means the candidate lay
            // outside the component.
            return after == before - 1;
        }
    }
}
