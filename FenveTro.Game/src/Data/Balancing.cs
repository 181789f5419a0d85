/*
 * Holds fixed tuning values for the game as read-only properties on one shared instance, so
 * reading a value can never change it. Most members are constants for difficulty tiers, energy
 * costs and replenishments, chances and terrain amounts. GetDeferGlitchEnergyCost is computed from
 * a count, and so is the reroll cost, which is the count plus one.
 */
namespace FenveTro.Game.Data;

public class Balancing
{
    public static Balancing Instance { get; } = new();

    /// <summary>
    /// Each difficulty tier steps the same way from easy to hard: energy drops by 10, max carry by
    /// 2, and hand size and tape length by 1.
    /// </summary>
    public int RobotEasyEnergy => 50;
    public int RobotMediumEnergy => 40;
    public int RobotHardEnergy => 30;
    public int EasyMaxCarry => 10;
    public int MediumMaxCarry => 8;
    public int HardMaxCarry => 6;
    public int EasyHandSize => 9;
    public int MediumHandSize => 8;
    public int HardHandSize => 7;
    public int EasyTapeLength => 6;
    public int MediumTapeLength => 5;
    public int HardTapeLength => 4;


    public int CourierEnergyReplenishOnDelivery => 5;

    public int RangerFertileRestEnergyDelta => 1;


    public int AnalysisHandSizeDelta => 1;
    public int AnalysisEnergyDelta => -1;


    public int DiscardEnergyCost => 1;

    /// <summary>
    /// Rarity weights run from rarest to most common, 1, 3, 12, 36 and 108, which sum to 160.
    /// </summary>
    public int LegendaryWeight => 1;
    public int RareWeight => 3;
    public int UncommonWeight => 12;
    public int MagicWeight => 36;
    public int CommonWeight => 108;

    /// <summary>
    /// The energy cost for a card when it is deferred glitched:
    /// 0: 1
    /// 1: 3
    /// 2: 6
    /// 3: 10 etc
    /// </summary>
    public int GetDeferGlitchEnergyCost(int deferCount)
    {
        // Adding one first makes the formula return the triangular number of deferCount + 1. For
        // example, a deferCount of 2 becomes 3, and 3 * 4 / 2 gives 6. The cost grows
        // quadratically with each defer.
        deferCount++;
        return deferCount * (deferCount + 1) / 2;
    }


    /// <summary>
    /// Chance properties are fractions between 0 and 1, not percentages.
    /// </summary>
    public float ShopBuffChance => 0.25f;


    public float ShopDebuffChance => 0.25f;


    public int GambleBoosterSize => 6;
    public int GambleEnergyCost => 5;


    public int BufferOverflowEnergyCost => 10;



    public int ShopSize => 5;


    /// <summary>
    /// 1: 2
    /// 2: 3
    /// 3: 4 etc.
    /// </summary>
    public int GetRerollEnergyCost(int rerollCount) => rerollCount + 1;


    public float EffectiveChance => 0.25f;


    public float UnreliableChance => 0.25f;



    public float RaceConditionChance => 0.25f;


    public int GravityMaxCarryPenalty => 2;
    public int GravityExtraMoveCost => 1;
    public int DefaultShedRequest => 10;
    public float CrateShedRandomness => 0.5f;
    public float CrateOfferBonus => 1f;

    /// <summary>
    /// Each terrain has an Amount and a Spread pair, and every one of these values lies between 0
    /// and 1.
    /// </summary>
    public int CrateAmount => 10;
    public float DryAmount => 0.25f;
    public float DrySpread => 0.75f;
    public float FertileAmount => 0.5f;
    public float FertileSpread => 0.75f;
    public float MudAmount => 0.375f;
    public float MudSpread => 0.5f;

    public float BlockedAmount => 0.25f;
    public float BlockedSpread => 0.5f;
    public float CorruptedAmount => 0.375f;
    public float CorruptedSpread => 0.5f;
    public float RockyAmount => 0.2f;
    public float RockySpread => 0.9f;

    public float DonkeySprinkle => 0.05f;
    public float ShedSprinkle => 0.1f;
    public float CrateSprinkle => 0.2f;
    public float TowerSprinkle => 0.05f;

    public float RainTransformProbability => 0.5f;
    public float DroughtTransformProbability => 0.5f;

    /// <summary>
    /// Playing a card costs 1 energy. A no-op card gives back 5, and a rest gives back 20.
    /// </summary>
    public int CardPlayEnergyCost => 1;
    public int CardNoOpEnergyReplenish => 5;
    public int CardRestEnergyReplenish => 20;


    public int DonkeyMaxCarryBonus => 10;
    public int HeatWaveEnergyPenalty => 10;


    public float PestDeliveryMultiplier => 0.5f;


    // Robot
    public int MoveCost => 1;

    /// <summary>
    /// Robot action costs fall into tiers of 1, 3, 5 and 8 energy.
    /// </summary>
    public int TurnLeftCost => 1;

    public int TurnRightCost => 1;

    public int InteractCost => 1;

    public int PotentiateCost => 3;

    public int OptimizeCost => 3;

    public int StreamlineCost => 3;

    public int PersistCost => 3;

    public int RememberCost => 3;

    public int ReasonCost => 3;

    public int DetoxiumPrimeCost => 5;

    public int FlyingDiskCost => 5;

    public int AluminumHatCost => 5;

    public int EMFieldCost => 5;

    public int AtomicClockCost => 5;

    public int JumpCost => 8;

    public int RepeatCost => 8;

    public int RestCost => 8;

    public int StabilizeCost => 8;

    public int MudMoveEnergyCost => 1;

    public int FertileRestEnergyReplenish => 1;

    public int DryRestEnergyMalus => 1;

    public int DryInteractEnergyMalus => 1;

    public int EndOfProgramEnergyReplenish => 10;
}
