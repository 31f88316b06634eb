namespace lanleRa.Microservice.Shared.Response;

/// <summary>
/// A connector's answer; Status is "ok" or "error".
/// </summary>
public class BaseResponse
{
    public string Status { get; set; }
}

public class ValidateResponse : BaseResponse
{
    /// <summary>
    /// A valid connection reads "valid", which is what the program's connectors test for.
    /// </summary>
    public ValidateResponse(bool valid, string? message)
    {
        Status = valid ? "valid" : "error";
        Message = message;
    }

    public string? Message { get; set; }
}
