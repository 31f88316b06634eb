namespace lanleRa.ConnectorLib.Deserialize.JsonFlattener.Validation;

public enum ValidationErrorCode
{
    SourceArrayMissing,
    SourceArrayNotArray,
    SourceArrayMalformed,
    NoFieldsDefined,
    FieldNameMissing,
    DuplicateFieldName,
    FieldHasBothPathTypes,
    FieldPathMissing,
    FieldPathContainsBrackets,
    FieldPathMalformed,
}
