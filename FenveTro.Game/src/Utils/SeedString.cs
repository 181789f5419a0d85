using System.Text;

namespace FenveTro.Game.Utils;

/// <summary>
/// Provides methods to generate and parse human-typable seed codes derived from 32-bit integer seeds,
/// using Crockford Base32 encoding with optional checksum support.
/// </summary>
public static class SeedString
{
    // Crockford Base32 alphabet
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    /// <summary>
    /// The map holds only uppercase keys, so every lookup must uppercase first, as TryMap does.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<char,int> CharToVal = BuildMap();

    /// <summary>
    /// Converts the 32-bit seed to a Crockford Base32 string.
    /// </summary>
    /// <param name="seed">
    /// The 32-bit seed to convert.
    /// </param>
    /// <param name="includeChecksum">
    /// If true, includes a 5-bit checksum character at the end of the string. Default is true.
    /// </param>
    /// <param name="group">
    /// If true, inserts hyphens every 4 characters for readability. Default is false.
    /// </param>
    public static string ToString(int seed, bool includeChecksum = true, bool group = false)
    {
        // Negative seeds are encoded by their two's-complement bit pattern. Parsing casts back to
        // int, so the round trip is exact; for example, -1 becomes 0xFFFFFFFF.
        uint u = unchecked((uint)seed);

        // Zero would otherwise produce no digits at all, so it is given an explicit single "0".
        if (u == 0)
        {
            // Canonical zero with optional checksum char using Crockford + same 5-bit rule
            return includeChecksum ? "0" + CheckChar(0u) : "0";
        }

        var digits = new System.Collections.Generic.List<char>(8);
        while (u != 0)
        {
            // The low five bits are emitted first and the list is reversed afterwards. A full
            // 32-bit value needs seven digits, the top one holding only two bits, so the output is
            // at most 7 digits plus 1 check character.
            int v = (int)(u & 31);
            digits.Add(Alphabet[v]);
            u >>= 5;
        }
        digits.Reverse();

        var sb = new StringBuilder(digits.Count + (includeChecksum ? 1 : 0) + (group ? digits.Count / 4 : 0));
        for (int i = 0; i < digits.Count; i++)
        {
            // A hyphen goes before every fourth digit and never trails. Parsing strips hyphens, so
            // grouped codes still parse.
            if (group && i > 0 && (i % 4) == 0) sb.Append('-');
            sb.Append(digits[i]);
        }
        // The checksum is computed on the original value, because u has been shifted down to zero
        // by this point.
        if (includeChecksum) sb.Append(CheckChar(unchecked((uint)seed)));

        return sb.ToString();
    }
    
    /// <summary>
    /// Attempts to parse a human-typable seed string into a 32-bit integer. Accepts Crockford Base32 strings,
    /// which are less error-prone to type.
    /// Accepts strings with optional separators (hyphens, whitespace, underscores) and grouping.
    /// </summary>
    /// <param name="code">
    /// The seed string to parse.
    /// </param>
    /// <param name="seed">
    /// Outputs the parsed 32-bit integer if successful; otherwise, outputs 0.
    /// </param>
    /// <param name="requireChecksum">
    /// If true, requires and verifies the checksum character at the end of the string. Default is false.
    /// </param>
    public static bool TryParse(string? code, out int seed, bool requireChecksum = false)
    {
        seed = default;
        if (string.IsNullOrWhiteSpace(code)) return false;

        // Normalize: strip hyphens/underscores/whitespace; uppercase it
        string norm = Normalize(code);
        if (norm.Length == 0) return false;

        // Try checksum last symbol only AFTER stripping separators
        if (norm.Length >= 2)
        {
            // The last character is tried as a checksum first. If it matches, the shorter payload
            // wins. A code without a checksum can therefore parse to a different seed when its
            // last digit happens to equal Check5 of the preceding digits; roughly 1 in 32 codes of
            // two or more characters are affected.
            if (TryParsePayload(norm.AsSpan(0, norm.Length - 1), out var p2) &&
                TryMap(norm[^1], out int stored) &&
                stored == Check5(p2))
            {
                seed = (int)p2;
                return true;
            }
            // When requireChecksum is false, a failed checksum falls through and the whole string
            // is reparsed as a plain payload.
            if (requireChecksum) return false;
        }

        // Plain payload fallback
        if (TryParsePayload(norm.AsSpan(), out uint p))
        {
            // The cast to int is unchecked, so 0x80000000 and above come back as negative seeds.
            seed = (int)p;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Parses a human-typable seed string into a 32-bit integer. Throws <see cref="FormatException"/> if parsing fails.
    /// </summary>
    /// <param name="code">
    /// The seed string to parse.
    /// </param>
    /// <param name="requireChecksum">
    /// If true, requires and verifies the checksum character at the end of the string. Default is false.
    /// </param>
    /// <returns>
    /// The parsed 32-bit integer seed.
    /// </returns>
    public static int Parse(string code, bool requireChecksum = false)
    {
        if (!TryParse(code, out var v, requireChecksum))
            throw new FormatException("Invalid seed string.");
        return v;
    }

    private static System.Collections.Generic.Dictionary<char,int> BuildMap()
    {
        var map = new System.Collections.Generic.Dictionary<char,int>(64);
        for (int i = 0; i < Alphabet.Length; i++) map[Alphabet[i]] = i; // 0-9 and uppercase letters
        // Crockford ergonomics: accept O/o as 0, I/i/L/l as 1
        map['O'] = map['0'];
        map['I'] = map['1'];
        map['L'] = map['1'];
        return map;
    }

    private static string Normalize(string s)
    {
        var sb = new StringBuilder(s.Length);
        foreach (char ch in s)
        {
            // drop separators and whitespace; Crockford ignores -, _, and spaces
            if (ch == '-' || ch == '_' || char.IsWhiteSpace(ch)) continue;
            // Map to uppercase; fold I/L/O handled by the dictionary above
            sb.Append(char.ToUpperInvariant(ch));
        }
        return sb.ToString();
    }

    private static bool TryParsePayload(ReadOnlySpan<char> span, out uint u)
    {
        u = 0;
        if (span.Length == 0) return false;              // empty payload is invalid
        // Seven base-32 digits hold 35 bits, more than a uint can. A shift in the loop below that
        // would drop set top bits fails instead, so an overlong seven-digit code is refused.
        if (span.Length > 7) return false;               // >35 bits total

        for (int i = 0; i < span.Length; i++)
        {
            if (!TryMap(span[i], out int v) || (u >> 27) != 0) return false;
            u = (u << 5) | (uint)v;
        }
        return true;
    }

    private static bool TryMap(char c, out int v)
    {
        return CharToVal.TryGetValue(char.ToUpperInvariant(c), out v);
    }

    // Fibonacci hash → 5-bit checksum
    private static int Check5(uint u) => (int)(u * 0x9E3779B1u) >>> 27; // 0..31

    /// <summary>
    /// The checksum multiplies by the golden-ratio constant and keeps the top five bits, giving an
    /// index from 0 to 31 into the alphabet.
    /// </summary>
    private static char CheckChar(uint u) => Alphabet[Check5(u)];       // Crockford char 0..31
}
