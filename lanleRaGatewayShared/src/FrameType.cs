namespace lanleRa.Gateway.Shared;

public enum FrameType
{
    /// <summary>
    /// Values are fixed wire codes; renumbering breaks peers that read the stream with the old
    /// values.
    /// </summary>
    Schema            = 0x00,
    Row               = 0x01,
    Info              = 0x02,
    EndOfResultSet    = 0x03,
    ResultSetTail     = 0x04,
    OutputParams      = 0x05,
    Error             = 0x06,
    NonQueryResult    = 0x07,  // ExecuteNonQuery: single int RecordsAffected
    ScalarResult      = 0x08,  // ExecuteScalar: first column of first row
}
