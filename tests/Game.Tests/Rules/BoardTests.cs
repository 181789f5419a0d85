/*
 * Checks board generation and seed codes. Boards are checked against ring counts per difficulty,
 * their points of interest and delivery totals, and are rebuilt from the same seed to show that
 * generation is deterministic. Another test puts a time limit on generating one seed. The
 * seed-code test round-trips integers through text, with and without a checksum, and tries
 * mistyped and malformed input.
 */
using FenveTro.Game;
using FenveTro.Game.Board;
using FenveTro.Game.Pois;
using FenveTro.Game.Utils;

namespace Game.Tests.Rules;

public class BoardTests
{
    [Theory]
    [InlineData(EDifficulty.Easy, 3)]
    [InlineData(EDifficulty.Medium, 3)]
    [InlineData(EDifficulty.Hard, 4)]
    public void GenerationFillsTheRingsWithReachablePoisAndBalancedDeliveries(EDifficulty difficulty, int rings)
    {
        // Five seeds per difficulty, so a rule that only happens to hold on one board does not
        // pass on its own.
        for (ulong seed = 1; seed <= 5; seed++)
        {
            var random = new SRandom(seed);
            var board = Board.Generate(ref random, difficulty);

            // The playable rings plus the outer ring around them.
            Assert.Equal(1 + 3 * (rings + 1) * (rings + 2), board.Cells.Length);
            // With rings = 3 the count above is 1 + 3·4·5 = 61 cells, and with Hard's 4 rings it
            // is 1 + 3·5·6 = 91; no cell may lie beyond radius rings + 1.
            Assert.All(board.Cells, c => Assert.True(Hex.Distance(c.Hex, new Hex()) <= rings + 1));
            Assert.IsType<Avatar>(board.Cells[board.FindCellIndex(new Hex())].Poi);

            var sheds = board.Cells.Select(c => c.Poi).OfType<Shed>().ToArray();
            var crates = board.Cells.Select(c => c.Poi).OfType<Crate>().ToArray();
            Assert.NotEmpty(sheds);
            // The shed requests add up to exactly the target, while the crates may hold more, so
            // the target can be met from the board alone.
            Assert.Equal(board.TargetDeliveryAmount, sheds.Sum(s => s.Requested));
            Assert.True(crates.Sum(c => c.Amount) >= board.TargetDeliveryAmount);
            Assert.All(board.Cells.Where(c => c.Poi is not null and not Avatar), c => Assert.NotEqual(ECellType.Blocked, c.Type));

            foreach (var tower in board.Cells.Where(c => c.Poi is Tower))
                Assert.Contains(tower.Modifiers, m => m.Id == EModifierId.Unreliable);
            if (difficulty == EDifficulty.Hard)
                Assert.DoesNotContain(board.Cells, c => c.Type == ECellType.Fertile);

            // A new generator from the same seed must give the same board; the cells' ToString
            // texts are compared one by one.
            var again = new SRandom(seed);
            Assert.Equal(board.Cells.Select(c => c.ToString()), Board.Generate(ref again, difficulty).Cells.Select(c => c.ToString()));
        }
    }

    [Fact]
    public void GenerationEndsWhenEveryStartCellLeftMustBeRefused()
    {
        // On this board a patch once had only start cells left that would cut a point of interest off.
        var generation = Task.Run(() =>
        {
            var random = new SRandom(509);
            return Board.Generate(ref random, EDifficulty.Hard);
        });
        // Waiting with a timeout turns a hang into a failure instead of a stalled test run.
        Assert.True(generation.Wait(TimeSpan.FromSeconds(30)), "Board generation hangs");
    }

    [Fact]
    public void SeedStringsRoundTripAndForgiveTypingSlips()
    {
        // Zero, a negative value and int.MaxValue check that codes cover the whole signed range.
        foreach (var seed in new[] { 1, 31, 123456789, int.MaxValue, -1, 0 })
        {
            var code = SeedString.ToString(seed);
            Assert.True(SeedString.TryParse(code, out var parsed, requireChecksum: true));
            Assert.Equal(seed, parsed);
            Assert.Equal(seed, SeedString.Parse(SeedString.ToString(seed, true, group: true)));
        }

        var plain = SeedString.ToString(1234, includeChecksum: false);
        // A lowercase code with l for 1 and o for 0 must still parse to the same number.
        Assert.Equal(1234, SeedString.Parse(plain.ToLowerInvariant().Replace('1', 'l').Replace('0', 'o')));
        Assert.False(SeedString.TryParse("U", out _));
        Assert.False(SeedString.TryParse("", out _));
        Assert.False(SeedString.TryParse("12345678", out _));
        // This passes unless the checksum-requiring TryParse accepts the plain code and Parse with
        // true also returns 1234.
        Assert.False(SeedString.TryParse(plain, out _, requireChecksum: true) && SeedString.Parse(plain, true) == 1234);
        Assert.Throws<FormatException>(() => SeedString.Parse("not a seed"));
    }
}
