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
    public ValidateResponse(bool valid, string? message)
    {
        Status = valid ? "ok" : "error";
        Message = message;
    }

    public string? Message { get; set; }
}
