using System;
using System.Numerics;

namespace lanleRa.ConnectorLib.Deserialize;

public static class CurrencyPrecision
{
    /// <summary>
    /// No value is ever rounded to more than four places.
    /// </summary>
    public const int MaxScale = 4;
    private const double RelativeError = 1e-15;

    /// <summary>
    /// Number of decimal places of <paramref name="value"/> that are reliable,
    /// i.e. not rounding error, capped at <see cref="MaxScale"/>. Counting the digits
    /// that lie above the relative error of the value removes the noise.
    /// </summary>
    public static int ReliableDecimals(decimal value)
    {
        decimal abs = Math.Abs(value);
        if (abs == decimal.Zero)
        {
            // Zero has no magnitude to measure, so it keeps the full scale.
            return MaxScale;
        }
        // The number of places above the noise: 1000 × 1e-15 = 1e-12, giving 12 places, capped at
        // 4; at 1e16 and above the result is negative and clamps to 0.
        int places = (int)Math.Floor(-Math.Log10((double)abs * RelativeError));
        if (places < 0)
        {
            return 0;
        }
        return places > MaxScale ? MaxScale : places;
    }

    /// <summary>
    /// <paramref name="value"/> rounded to its <see cref="ReliableDecimals"/>
    /// decimal places.
    /// </summary>
    public static decimal Normalize(decimal value)
    {
        // Midpoints round away from zero, so 2.5 at 0 places gives 3, not the banker's 2.
        return Math.Round(value, ReliableDecimals(value), MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Divides by ten step by step in decimal, so 3 gives exactly 0.001; zero or a negative
    /// exponent gives 1.
    /// </summary>
    public static decimal Pow10Negative(int exponent)
    {
        decimal p = 1;
        for (int i = 0; i < exponent; i++)
        {
            p /= 10;
        }
        return p;
    }
}
