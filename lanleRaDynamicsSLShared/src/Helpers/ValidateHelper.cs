using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsSL.Shared.Helpers;

public static class ValidateHelper
{
    /// <summary>
    /// Valid when the Company table of the system database can be read; otherwise the error's text is
    /// the message.
    /// </summary>
    public static Task<ValidateResponse> IsValid(ValidateRequest request)
    {
        try
        {
            DatabaseHelper.Rows(null, request, "select top 1 CpnyID from Company");
            return Task.FromResult(new ValidateResponse(true, null));
        }
        catch (Exception ex)
        {
            return Task.FromResult(new ValidateResponse(false, ex.Message));
        }
    }
}
