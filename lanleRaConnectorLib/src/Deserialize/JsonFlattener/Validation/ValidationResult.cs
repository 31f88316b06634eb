namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Validation;

/// <summary>
/// Represents the result of validation, containing any errors found.
/// </summary>
public class ValidationResult
{
    /// <summary>
    /// Whether validation passed (no errors).
    /// </summary>
    public bool IsValid => Errors.Count == 0;

    /// <summary>
    /// List of validation errors found.
    /// </summary>
    public List<ValidationError> Errors { get; } = new();
}

/// <summary>
/// Represents a single validation error with context.
/// </summary>
public class ValidationError
{
    /// <summary>
    /// Machine-readable error code.
    /// </summary>
    public required ValidationErrorCode Code { get; init; }

    /// <summary>
    /// Human-readable error message.
    /// </summary>
    public required string Message { get; init; }

    /// <summary>
    /// Field name where error occurred (if applicable).
    /// </summary>
    public string? FieldName { get; init; }

    /// <summary>
    /// Path that was invalid (if applicable).
    /// </summary>
    public string? Path { get; init; }
}
