namespace FenveTro.Game.Utils;

/// <summary>
/// Implements a simple xorshift pseudorandom number generator for generating random values and shuffling collections.
/// Provides methods for generating random integers, floating-point values, and in-place shuffling of spans.
/// </summary>
public struct SRandom
{
    /// <summary>
    /// Initializes a new random number generator with the specified seed.
    /// </summary>
    /// <param name="seed">
    /// The seed to use for the random number generator.
    /// Since it uses xorshift algorithm, seed needs to be bigger than 0.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the provided seed is zero,
    /// as the xorshift algorithm requires a non-zero seed.
    /// </exception>
    public SRandom(ulong seed)
    {
        // A zero state is a fixed point of the xorshift steps, so the generator would return zero
        // forever.
        if(seed == 0) throw new InvalidOperationException("Seed needs to be bigger than zero.");
        Seed = seed;
    }
    
    /// <summary>
    /// Gets the current internal state of the generator.
    /// </summary>
    public ulong Seed { get; internal set; }
    
    /// <summary>
    /// Shuffles the elements of the span in place using the Fisher-Yates algorithm.
    /// </summary>
    /// <param name="span">
    /// The span of elements to shuffle.
    /// </param>
    public void Shuffle<T>(Span<T> span)
    {
        int length = span.Length;
        for (int i = 0; i < length; i++)
        {
            // num is always in i..length-1, so only the not-yet-fixed tail is picked from.
            // Next(int) uses a plain modulo, which gives a slight bias toward low values.
            int num = i + Next(length - i);
            (span[num], span[i]) = (span[i], span[num]);
        }
    }

    /// <summary>
    /// Generates the next pseudorandom number in the sequence.
    /// </summary>
    /// <returns>
    /// A 64-bit unsigned integer representing the next random value.
    /// </returns>
    public ulong Next() 
    {
        // The shift constants 12, 25 and 27 and the multiplier form the xorshift64* generator. The
        // state is updated before the output is scrambled, so the returned value is not the new
        // Seed.
        Seed ^= Seed >> 12;
        Seed ^= Seed << 25;
        Seed ^= Seed >> 27;
        return Seed * 2685821657736338717UL;
    }
    
    /// <summary>
    /// Generates a pseudorandom unsigned 64-bit integer less than the specified upper limit.
    /// </summary>
    /// <param name="upperLimit">
    /// The exclusive upper bound for the random value. If zero, the method returns zero.
    /// </param>
    /// <returns>
    /// A pseudorandom unsigned 64-bit integer in the range from zero to <paramref name="upperLimit"/> (exclusive).
    /// </returns>
    public ulong Next(ulong upperLimit)
    {
        if (upperLimit == 0UL) return 0;
        // The modulo is biased when upperLimit does not divide 2^64, though the bias is negligible
        // for small limits.
        return Next() % upperLimit;
    }
    
    /// <summary>
    /// Returns a random unsigned integer in the range from 0 (inclusive) to
    /// <paramref name="upperLimit"/>
    /// (exclusive).
    /// </summary>
    /// <param name="upperLimit">
    /// The exclusive upper bound for the random value. If zero, the method
    /// returns zero.
    /// </param>
    /// <returns>
    /// A random unsigned integer less than
    /// <paramref name="upperLimit"/>.
    /// </returns>
    public uint Next(uint upperLimit)
    {
        if (upperLimit == 0U) return 0;
        return (uint)(Next() % upperLimit);
    }
    
    /// <summary>
    /// Returns a pseudorandom unsigned integer in the specified range.
    /// </summary>
    /// <param name="lowerLimit">
    /// The inclusive lower bound of the random number returned.
    /// </param>
    /// <param name="upperLimit">
    /// The exclusive upper bound of the random number returned.
    /// If equal to <paramref name="lowerLimit"/>, returns <paramref name="lowerLimit"/>.
    /// </param>
    /// <returns>
    /// A pseudorandom unsigned integer greater than or equal to <paramref name="lowerLimit"/>
    /// and less than <paramref name="upperLimit"/>.
    /// If <paramref name="upperLimit"/> is zero, returns zero.
    /// </returns>
    public uint Next(uint lowerLimit, uint upperLimit)
    {
        // Any upperLimit of zero returns zero even if lowerLimit is nonzero. When lowerLimit is
        // greater than upperLimit, the unsigned subtraction wraps around.
        if (upperLimit == 0U) return 0;
        if (lowerLimit == upperLimit) return lowerLimit;
        return lowerLimit + (uint)(Next() % (upperLimit - lowerLimit));
    }
    
    /// <summary>
    /// Returns a non-negative random integer less than the specified maximum.
    /// </summary>
    /// <param name="upperLimit">
    /// The exclusive upper bound of the random number to be generated. Must be non-negative.
    /// </param>
    /// <returns>
    /// A 32-bit signed integer that is greater than or equal to 0 and less than
    /// <paramref name="upperLimit"/>.
    /// </returns>
    public int Next(int upperLimit)
    {
        if (upperLimit == 0) return 0;
        // Masking with int.MaxValue clears the sign bit, so a negative limit such as -5 is treated
        // as 2147483643 rather than throwing.
        return (int)(Next() % ((uint)upperLimit & int.MaxValue));
    }
    
    /// <summary>
    /// Returns a non-negative random integer within the specified range.
    /// </summary>
    /// <param name="lowerLimit">
    /// The inclusive lower bound of the random number returned.
    /// </param>
    /// <param name="upperLimit">
    /// The exclusive upper bound of the random number returned. Must be greater than or
    /// equal to <paramref name="lowerLimit"/>.
    /// If <paramref name="upperLimit"/> is zero, returns zero. If <paramref name="lowerLimit"/>
    /// equals <paramref name="upperLimit"/>, returns <paramref name="lowerLimit"/>.
    /// </param>
    /// <returns>
    /// A 32-bit signed integer that is greater than or equal to <paramref name="lowerLimit"/>
    /// and less than <paramref name="upperLimit"/>.
    /// </returns>
    public int Next(int lowerLimit, int upperLimit)
    {
        // Zero is checked before equality, so Next(0, 0) and Next(5, 0) both return zero.
        if (upperLimit == 0) return 0;
        if (lowerLimit == upperLimit) return lowerLimit;
        // The span is taken in unsigned arithmetic, which holds every span up to 2^32 - 1. This
        // handles a negative lowerLimit: for example, Next(-3, 2) uses a span of 5 and returns a
        // value from -3 to 1.
        return lowerLimit + (int)(Next() % ((uint)upperLimit - (uint)lowerLimit));
    }
    
    /// <summary>
    /// Returns a non-negative random floating-point number that is less than 1.0.
    /// </summary>
    /// <returns>
    /// A floating-point number
    /// greater than or equal to 0.0 and less than 1.0.
    /// </returns>
    public double NextDouble() 
    {
        // The multiplier is 1/2^31 and the input is at most 2^31 - 2, so the result stays below
        // 1.0.
        return Next(int.MaxValue) * 4.656612875245797e-10;
    }
    
    /// <summary>
    /// Returns a random floating-point number greater than or equal to 0,
    /// and less than 1.
    /// </summary>
    /// <returns>
    /// A single-precision floating-point number that is greater than or equal to
    /// <c>0</c>, and less than <c>1</c>.
    /// </returns>
    public float NextSingle() 
    {
        // Narrowing to float can round values very close to 1.0 up to exactly 1.0f.
        return (float)NextDouble();
    }
    
    /// <summary>
    /// Returns a string representation of the current seed value, showing the
    /// current seed.
    /// </summary>
    /// <returns>
    /// A string containing the seed value in hexadecimal format
    /// prefixed with "0x".
    /// </returns>
    public readonly override string ToString() => $"0x{Seed:X}";
}
