/*
 * String helpers for truncating, parsing to bool, Guid and int, removing substrings, and case
 * conversion; the sentence-case and Pascal-case methods both split on the shared Separators list,
 * and camel case is built on Pascal case.
 */
namespace lanleRa.ConnectorLib.Extensions;

public static class StringExtensions
{
    public static string Truncate(this string? value, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
        {
            // Null or empty input comes back unchanged.
            return value;
        }

        // For example, "abcdef" with maxLength 3 gives "abc".
        return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    public static bool? ToBool(this string value)
    {
        // Any value not listed, such as "no" or "2", gives false, so the result is never null.
        return value.ToLowerInvariant().Trim() switch
        {
            "yes" or "y" or "t" or "true" or "1" => true,
            _ => false
        };
    }

    public static Guid? ToGuid(this string? value)
    {
        // Whitespace and text that doesn't parse both give null.
        return string.IsNullOrWhiteSpace(value) ? null : Guid.TryParse(value, out Guid result) ? result : null;
    }

    public static int? ToInt(this string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : int.TryParse(value, out int result) ? result : null;
    }

    public static string RemoveChars(this string value, params string[] chars)
    {
        // Each substring is removed in the order given, so "a-b_c" with "-" and "_" gives "abc".
        return chars.Aggregate(value, (current, item) => current.Replace(item, ""));
    }

    public static string FirstLetterLower(this string input)
        => string.IsNullOrEmpty(input) || char.IsLower(input[0]) ? input : $"{char.ToLowerInvariant(input[0])}{input[1..]}";

    public static string FirstLetterUpper(this string input)
        => string.IsNullOrEmpty(input) || char.IsUpper(input[0]) ? input : $"{char.ToUpperInvariant(input[0])}{input[1..]}";

    private static readonly char[] Separators = [' ', '_', '-', '.', '/', ':', '(', ')', ','];

    public static IEnumerable<string> SplitCamelCase(this string word)
    {
        if (string.IsNullOrEmpty(word))
        {
            yield break;
        }

        int start = 0;

        for (int i = 1; i < word.Length; i++)
        {
            // Splits before a capital that follows a lowercase letter, or that is followed by one:
            // "XMLParser" gives "XML" and "Parser".
            if (char.IsUpper(word[i]) && (char.IsLower(word[i - 1]) || (i + 1 < word.Length && char.IsLower(word[i + 1]))))
            {
                yield return word.Substring(start, i - start);
                start = i;
            }
        }

        // Yields whatever remains after the last split.
        if (start < word.Length)
        {
            yield return word[start..];
        }
    }

    public static string ToSpacedSentenceCase(this string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return string.Empty;
        }

        // Words are split on Separators, then on camel case, so the index below counts the
        // resulting pieces; "user_id" gives "User ID" and "XMLParser" gives "XML parser".
        IEnumerable<string> processedWords = input
            .Split(Separators, StringSplitOptions.RemoveEmptyEntries)
            .SelectMany(word => word.SplitCamelCase())
            .Select((item, index) =>
            {
                string lower = item.ToLowerInvariant();
                if (lower is "id" or "guid" or "url")
                {
                    return item.ToUpperInvariant();
                }

                // Pieces that are already all capitals are kept as they are, even the first one.
                if (item.All(char.IsUpper))
                {
                    return item;
                }

                if (index == 0)
                {
                    return $"{char.ToUpper(item[0])}{item[1..].ToLowerInvariant()}";
                }

                return lower;
            });

        return string.Join(" ", processedWords);
    }

    public static string ToPascalCase(this string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return string.Empty;
        }

        // Only each word's first letter changes and a typographic apostrophe is dropped, so
        // "order_id" gives "OrderId".
        return string.Concat(input.Split(Separators, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Replace("’", "").FirstLetterUpper()));
    }

    /// <summary>
    /// For example, "order_id" gives "orderId".
    /// </summary>
    public static string ToCamelCase(this string input)
        => input.ToPascalCase().FirstLetterLower();
}
