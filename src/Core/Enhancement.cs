/*
 * An immutable gem-and-grade value; default(Enhancement), or any grade of 0 or below, counts as
 * empty, and ToString writes the grade as a Roman numeral.
 */
namespace NorthernGemcraft.Core;

internal enum EnhanceAction { Set, Polish, Remove }

/// The gem on a piece of gear and its grade; grade 0 is none.
internal readonly struct Enhancement
{
    static readonly (int Value, string Numeral)[] Numerals = { (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I") };

    public Enhancement(Gem gem, int grade)
    {
        Gem = gem;
        Grade = grade;
    }

    public Gem Gem { get; }
    public int Grade { get; }
    public bool IsEmpty => Grade <= 0;

    public static string Roman(int number)
    {
        var text = "";
        // Greedy from the largest numeral: 14 gives X then IV, "XIV"; 0 gives an empty string.
        foreach (var (value, numeral) in Numerals)
            for (; number >= value; number -= value) text += numeral;
        return text;
    }

    public override string ToString() => IsEmpty ? "no gem" : Gem + " " + Roman(Grade);
}
