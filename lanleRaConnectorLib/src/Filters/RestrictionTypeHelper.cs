/*
 * Gives each restriction type a looser type, then follows those steps until none is left. For
 * example, IsEqual gives StartsWith, then Contains, and then the chain stops.
 */
using System.Collections.Generic;
using lanleRa.Microservice.Shared.Enums;

namespace lanleRa.ConnectorLib.Filters;

public static class RestrictionTypeHelper
{
	/// <summary>
	/// Types not listed here, such as Contains and the OrEqual comparisons, return null. That null
	/// is what ends a chain.
	/// </summary>
	public static RestrictionType? GetRelaxation(RestrictionType type)
	=> type switch {
        RestrictionType.IsGreaterThan  => RestrictionType.IsGreaterThanOrEqual,
        RestrictionType.IsLessThan     => RestrictionType.IsLessThanOrEqual,
        RestrictionType.IsEqual        => RestrictionType.StartsWith,
        RestrictionType.StartsWith     => RestrictionType.Contains,
        RestrictionType.EndsWith       => RestrictionType.Contains,
        RestrictionType.CaseInsensitive           => RestrictionType.CaseInsensitiveStartsWith,
        RestrictionType.CaseInsensitiveStartsWith => RestrictionType.CaseInsensitiveContains,
        RestrictionType.CaseInsensitiveEndsWith   => RestrictionType.CaseInsensitiveContains,
        _ => null,
    };
	
	public static IEnumerable<RestrictionType> GetRelaxationChain(RestrictionType type)
    {
	    // The starting type itself is not yielded, so IsGreaterThan yields only
	    // IsGreaterThanOrEqual.
	    for (var current = GetRelaxation(type); current.HasValue; current = GetRelaxation(current.Value)) 
		    yield return current.Value;
    }
}
