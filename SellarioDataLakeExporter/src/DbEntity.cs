/*
 * Holds one entity record as plain get/set properties with no logic of its own; every member
 * except EntityId, ConnectorId and Type is nullable, so readers must handle absent values.
 */
using System;

/// <summary>
/// Declared in the global namespace, unlike FieldModel, so it needs no using directive to be
/// referenced.
/// </summary>
public class DbEntity
{
    public Guid EntityId { get; set; }
    public Guid ConnectorId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public Guid? EntityGroupId { get; set; }
    public string? ApiName { get; set; }
    public string? AdditionalData { get; set; }
    public int? Throttle { get; set; }
    public DateTime? CreatedDate { get; set; }
    public string? Script { get; set; }
    public string? Company { get; set; }
    /// <summary>
    /// Nullable bools like this have three states, so null means unset and must not be read as
    /// false.
    /// </summary>
    public bool? QueryBuilder { get; set; }
    public int? QueryBuilderId { get; set; }
    public int? PublishStatus { get; set; }
    public bool? Folder { get; set; }
    /// <summary>
    /// As a non-nullable int, Type reads 0 when never assigned, not null.
    /// </summary>
    public int Type { get; set; }
    public Guid? ImageFieldId { get; set; }
    public Guid? ColorFieldId { get; set; }
    public Guid? AddressFieldId { get; set; }
    public Guid? CurrencyFieldId { get; set; }
    public Guid? DecimalFieldId { get; set; }
    public bool? HasStartEndDates { get; set; }
    public int? DefaultStartDays { get; set; }
    public string? ItemName { get; set; }
    public string? ItemSingular { get; set; }
    public bool? Hidden { get; set; }
    public bool? IsCalculation { get; set; }
    public int? FieldType { get; set; }
    public int? Status { get; set; }
    public Guid? DefaultRelationshipId { get; set; }
    public bool? DetailOnly { get; set; }
    public int? FileFormat { get; set; }
}
