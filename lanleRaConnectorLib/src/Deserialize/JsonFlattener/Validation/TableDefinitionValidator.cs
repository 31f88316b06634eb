/*
 * Checks a TableDefinition before it is compiled and collects the problems as ValidationError
 * entries in a ValidationResult. The source-array checks and the empty-field check stop at the
 * first failure and return. Field-name checks and per-field path checks then run over every field
 * and accumulate errors. Because source-array and field-path parsing use PathParser, a valid
 * result should mean JsonFlattenerCompiler will not hit PathParseException on those paths.
 */
using lanleRa.ConnectorLib.Deserialize.JsonFlattener.Parsing;

namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Validation;

/// <summary>
/// Validator for TableDefinition - ensures correctness of:
/// - SourceArray syntax
/// - Field names and paths
/// </summary>
public static class TableDefinitionValidator
{
    /// <summary>
    /// Validates a TableDefinition and returns validation errors.
    /// </summary>
    public static ValidationResult Validate(TableDefinition definition)
    {
        var result = new ValidationResult();

        // Validate SourceArray
        if (definition.SourceArray == null && !definition.InferSourceArray)
        {
            // This is an error only when inference is off. With InferSourceArray true and
            // SourceArray null, every source-array check is skipped.
            result.Errors.Add(new ValidationError
            {
                Code = ValidationErrorCode.SourceArrayMissing,
                Message = "sourceArray is required"
            });
            return result;
        }

        if (definition.SourceArray != null)
        {
            // The suffix check runs before parsing so that "items" or "a[].b" is reported here.
            // Both parse without error, but the compiler's BuildSourcePath would throw on their
            // trailing property.
            if (definition.SourceArray != "" && !definition.SourceArray.EndsWith("[]"))
            {
                result.Errors.Add(new ValidationError
                {
                    Code = ValidationErrorCode.SourceArrayNotArray,
                    Message = "sourceArray must be \"\" (root array) or end with [] (array iteration)",
                    Path = definition.SourceArray
                });
                return result;
            }

            try
            {
                // Parsing catches bracket misuse that passes the suffix check. For example,
                // "a[x][]" fails because '[' must be followed directly by ']'. The returned
                // segments are discarded.
                PathParser.ParseSourceArray(definition.SourceArray);
            }
            catch (PathParseException ex)
            {
                result.Errors.Add(new ValidationError
                {
                    Code = ValidationErrorCode.SourceArrayMalformed,
                    Message = $"sourceArray is malformed: {ex.Message}",
                    Path = definition.SourceArray
                });
                return result;
            }
        }

        // Validate Fields
        if (definition.Fields == null || definition.Fields.Count == 0)
        {
            result.Errors.Add(new ValidationError
            {
                Code = ValidationErrorCode.NoFieldsDefined,
                Message = "At least one field must be defined"
            });
            return result;
        }

        // Check for duplicate field names
        var fieldNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Names are compared with OrdinalIgnoreCase, so "Id" and "id" collide. Each repeat after
        // the first adds its own error.
        foreach (var field in definition.Fields)
        {
            if (string.IsNullOrWhiteSpace(field.Name))
            {
                result.Errors.Add(new ValidationError
                {
                    Code = ValidationErrorCode.FieldNameMissing,
                    Message = $"Field name is required",
                    Path = field.Path
                });
                // Blank names never enter the set, so several blank names each give
                // FieldNameMissing but no DuplicateFieldName. Path is reported because there is no
                // name to identify the field.
                continue;
            }

            if (!fieldNames.Add(field.Name))
            {
                result.Errors.Add(new ValidationError
                {
                    Code = ValidationErrorCode.DuplicateFieldName,
                    Message = $"Duplicate field name: {field.Name}",
                    FieldName = field.Name
                });
            }
        }

        // This loop covers every field, including ones already flagged for their names, so a
        // single field can carry several errors.
        foreach (var field in definition.Fields)
        {
            ValidateField(field, result);
        }

        return result;
    }

    /// <summary>
    /// Validates individual field configuration.
    /// </summary>
    private static void ValidateField(FieldDefinition field, ValidationResult result)
    {
        var hasSimplePath = !string.IsNullOrWhiteSpace(field.Path);
        var hasJsonPath = !string.IsNullOrWhiteSpace(field.JsonPath);

        // Must have exactly one of Path or JsonPath
        if (hasSimplePath && hasJsonPath)
        {
            result.Errors.Add(new ValidationError
            {
                Code = ValidationErrorCode.FieldHasBothPathTypes,
                Message = "Field must have either Path or JsonPath, not both",
                FieldName = field.Name
            });
            return;
        }

        if (!hasSimplePath && !hasJsonPath)
        {
            result.Errors.Add(new ValidationError
            {
                Code = ValidationErrorCode.FieldPathMissing,
                Message = "Field must have either Path or JsonPath",
                FieldName = field.Name
            });
            return;
        }

        // JsonPath fields need no further checks here
        if (hasJsonPath)
        {
            // JsonPath text is not syntax-checked here. JsonFlattenerCompiler.CompileField parses
            // it with JsonPath.Parse during compilation.
            return;
        }

        if (field.Path != null && (field.Path.Contains('[') || field.Path.Contains(']')))
        {
            result.Errors.Add(new ValidationError
            {
                Code = ValidationErrorCode.FieldPathContainsBrackets,
                Message = "Field paths must use dot notation only (no [] brackets). Array positions are inferred from sourceArray.",
                FieldName = field.Name,
                Path = field.Path
            });
            return;
        }

        // Validate simple dot-separated path
        try
        {
            // Blank paths were rejected above, so the failure left to report is a path made only
            // of dots, such as "..", which splits to no segments. "a..b" passes as ["a","b"].
            PathParser.ParseFieldPath(field.Path!);
        }
        catch (PathParseException ex)
        {
            result.Errors.Add(new ValidationError
            {
                Code = ValidationErrorCode.FieldPathMalformed,
                Message = $"Field path is malformed: {ex.Message}",
                FieldName = field.Name,
                Path = field.Path
            });
        }
    }
}
