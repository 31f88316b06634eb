/*
 * Merges one dictionary into another in place and returns the target.
 */
namespace lanleRa.ConnectorLib.Extensions;

public static class DictionaryExtensions
{
    public static TDictionary MergeLeft<TDictionary, TKey, TValue>(this TDictionary source, IDictionary<TKey, TValue> right)
        where TDictionary : IDictionary<TKey, TValue>
    {
        foreach (KeyValuePair<TKey, TValue> pair in right)
        {
            // Indexer assignment overwrites, so a key present in both takes the right-hand value.
            source[pair.Key] = pair.Value;
        }

        return source;
    }
}
