using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsGp.Shared.Helpers;

public static class ValidateHelper
{
    /// <summary>
    /// Valid when the configured system database opens and its company list SY01500 has a company;
    /// a failure gives its message.
    /// </summary>
    public static Task<ValidateResponse> IsValid(ValidateRequest request)
    {
        try
        {
            var count = DatabaseHelper.Read(null, request.Service, request.Credentials, "select count(*) from SY01500", reader => Convert.ToInt32(reader.GetValue(0)))[0];
            return Task.FromResult(count > 0 ? new ValidateResponse(true, null) : new ValidateResponse(false, "No companies found"));
        }
        catch (Exception ex)
        {
            return Task.FromResult(new ValidateResponse(false, ex.Message));
        }
    }
}
