using System.Runtime.InteropServices;
using FenveTro.Game.Cards;
using FenveTro.Game.Data;
using FenveTro.Game.Execution;
using FenveTro.Game.Intents;
using FenveTro.Game.Robots;
using FenveTro.Game.Utils;

namespace FenveTro.Game.GameState;

/// <summary>
/// The whole state of one assignment: board, robot, the card piles and the run's counters. Intents
/// change it; commands preview on a deep copy.
/// </summary>
public class CoreLoop
{
    public CoreLoop(SRandom random, MatchParameters parameters)
    {
        Random = random;
        Difficulty = parameters.Difficulty;
        Robot = parameters.RobotType switch
        {
            ERobotType.Vintage => new Vintage(parameters),
            ERobotType.Courier => new Courier(parameters),
            ERobotType.Analyst => new Analyst(parameters),
            ERobotType.Ranger => new Ranger(parameters),
            _ => throw new ArgumentOutOfRangeException(nameof(parameters))
        };
        Board = FenveTro.Game.Board.Board.Generate(ref Random, Difficulty);
        PatchDeck = Robot.Deck.Select(AvailableCards.Instance.Create).ToList();
        // Every glitch once, in a fixed order before the shuffle so a seed always gives the same deck.
        GlitchDeck = AvailableCards.Instance.Cards.Values
            .Where(c => c.CardType == ECardType.Glitch)
            .OrderBy(c => c.Id)
            .Select(c => AvailableCards.Instance.Create(c.Id))
            .ToArray();
        Random.Shuffle(GlitchDeck.AsSpan());
        Shop = CreatePatchDeck(ref Random, Difficulty, Balancing.Instance.ShopSize, false).ToList();
        CanGamble = true;
        CanBufferOverflow = true;
        RunPhase = ERunPhase.Init;
    }

    /// <summary>
    /// A deep copy for previews: cards keep their CardIds, and the random state is copied, so a
    /// preview draws what the real run would draw without changing it.
    /// </summary>
    public CoreLoop(CoreLoop other)
    {
        Random = other.Random;
        Difficulty = other.Difficulty;
        Robot = other.Robot.DeepClone();
        Board = new FenveTro.Game.Board.Board(other.Board);
        Tape = other.Tape.Select(c => c.DeepClone()).ToList();
        Hand = other.Hand.Select(c => c.DeepClone()).ToList();
        PatchDeck = other.PatchDeck.Select(c => c.DeepClone()).ToList();
        Discard = other.Discard.Select(c => c.DeepClone()).ToList();
        Shop = other.Shop.Select(c => c.DeepClone()).ToList();
        BoosterPack = other.BoosterPack.Select(c => c.DeepClone()).ToList();
        GlitchDeck = other.GlitchDeck.Select(c => c.DeepClone()).ToArray();
        NextGlitch = other.NextGlitch;
        RunPhase = other.RunPhase;
        ProgramCount = other.ProgramCount;
        ProgramsExecuted = other.ProgramsExecuted;
        InstructionsUsed = other.InstructionsUsed;
        PathLength = other.PathLength;
        EnergyWasted = other.EnergyWasted;
        Overspill = other.Overspill;
        DeferGlitchCount = other.DeferGlitchCount;
        RerollCount = other.RerollCount;
        CellsVisited = [..other.CellsVisited];
        HasDonkey = other.HasDonkey;
        CanGamble = other.CanGamble;
        CanBufferOverflow = other.CanBufferOverflow;
    }

    public bool IsPreview { get; init; }

    public FenveTro.Game.Board.Board Board { get; }
    public Robot Robot { get; }
    /// <summary>
    /// The robot's own currency, which the run spends and earns, so the robot always shows what is
    /// left.
    /// </summary>
    public ref Currency Currency => ref Robot.Currency;
    public SRandom Random;
    public EDifficulty Difficulty { get; }
    public ERunPhase RunPhase { get; set; }

    public List<Card> Tape { get; } = [];
    public List<Card> Hand { get; } = [];
    public List<Card> PatchDeck { get; } = [];
    public List<Card> Discard { get; } = [];
    public List<Card> Shop { get; } = [];
    public List<Card> BoosterPack { get; set; } = [];
    public Card[] GlitchDeck { get; }

    public int NextGlitch { get; set; }
    public int ProgramCount { get; set; }
    public int ProgramsExecuted { get; set; }
    public int InstructionsUsed { get; set; }
    public int PathLength { get; set; }
    public int EnergyWasted { get; set; }
    public int Overspill { get; set; }
    public int DeferGlitchCount { get; set; }
    public int RerollCount { get; set; }
    public HashSet<Hex> CellsVisited { get; } = [];
    public bool HasDonkey { get; set; }
    public bool CanGamble { get; set; }
    public bool CanBufferOverflow { get; set; }

    /// <summary>
    /// Hand, tape and discard go back into the patch deck, which is then shuffled.
    /// </summary>
    public void ShuffleDeck()
    {
        PatchDeck.AddRange(Hand);
        PatchDeck.AddRange(Tape);
        PatchDeck.AddRange(Discard);
        Hand.Clear();
        Tape.Clear();
        Discard.Clear();
        Random.Shuffle(CollectionsMarshal.AsSpan(PatchDeck));
    }

    /// <summary>
    /// Draws from the top of the deck until the hand's occupied space reaches the hand size;
    /// efficient cards take no space, so they do not count.
    /// </summary>
    public void DrawHand()
    {
        while (PatchDeck.Count > 0 && Hand.Sum(c => c.OccupiedSpace) < Currency.HandSize)
        {
            Hand.Add(PatchDeck[0]);
            PatchDeck.RemoveAt(0);
        }
    }

    /// <summary>
    /// Between rounds: a new offer, the improve allowances back, and every card in the deck, where
    /// the glitch finds its victims.
    /// </summary>
    public void ResetShop()
    {
        RefillShop();
        RerollCount = 0;
        CanGamble = true;
        CanBufferOverflow = true;
        ShuffleDeck();
    }

    public void RerollPatchDeck()
    {
        RerollCount++;
        RefillShop();
    }

    private void RefillShop()
    {
        Shop.Clear();
        Shop.AddRange(CreatePatchDeck(ref Random, Difficulty, Balancing.Instance.ShopSize, false));
    }

    /// <summary>
    /// Picks count patch cards: a rarity by its weight, then a card of that rarity evenly. Shop
    /// offers may carry one permanent buff and, above Easy, one permanent debuff; a Cosmic Rays
    /// booster (gamble) holds no common cards.
    /// </summary>
    public static IEnumerable<Card> CreatePatchDeck(ref SRandom random, EDifficulty difficulty, int count, bool gamble)
    {
        var patches = AvailableCards.Instance.Cards.Values
            .Where(c => c.CardType == ECardType.Patch && !(gamble && c.Rarity == ERarity.Common))
            .OrderBy(c => c.Id)
            .ToArray();
        var rarities = patches.Select(c => c.Rarity).Distinct().Order().ToArray();
        int totalWeight = rarities.Sum(GetRarityWeight);

        List<Card> deck = [];
        for (int i = 0; i < count; i++)
        {
            int roll = random.Next(totalWeight);
            var rarity = rarities.First(r => (roll -= GetRarityWeight(r)) < 0);
            var pool = patches.Where(c => c.Rarity == rarity).ToArray();
            var card = AvailableCards.Instance.Create(pool[random.Next(pool.Length)].Id);

            if (!gamble)
            {
                if (random.NextSingle() < Balancing.Instance.ShopBuffChance)
                    card.AddModifier(ModifyCard.Create(s_Buffs[random.Next(s_Buffs.Length)], EModifierDuration.Permanent), []);
                if (difficulty != EDifficulty.Easy && random.NextSingle() < Balancing.Instance.ShopDebuffChance)
                    card.AddModifier(ModifyCard.Create(s_Debuffs[random.Next(s_Debuffs.Length)], EModifierDuration.Permanent), []);
            }

            deck.Add(card);
        }

        return deck;
    }

    private static int GetRarityWeight(ERarity rarity) => rarity switch
    {
        ERarity.Common => Balancing.Instance.CommonWeight,
        ERarity.Magic => Balancing.Instance.MagicWeight,
        ERarity.Uncommon => Balancing.Instance.UncommonWeight,
        ERarity.Rare => Balancing.Instance.RareWeight,
        _ => Balancing.Instance.LegendaryWeight
    };

    private static readonly EModifierId[] s_Buffs = [EModifierId.Effective, EModifierId.Optimized, EModifierId.Efficient, EModifierId.Persistent];
    private static readonly EModifierId[] s_Debuffs = [EModifierId.Corrupt, EModifierId.Unreliable, EModifierId.RaceCondition, EModifierId.Throttled];
}
