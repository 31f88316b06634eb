/*
 * Checks a connection request. The required settings are checked in order, then a query against
 * the named database's Company table decides whether it is valid, and any error text becomes the
 * response message.
 */
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNAV.Shared;

public static class ValidateHelper
{
    public static async Task<ValidateResponse> IsValid(ValidateRequest request)
    {
        // A missing key reads as empty text, so it fails the blank check below just like an empty
        // value.
        var server = request.Service.ContainsKey("Server") ? request.Service["Server"] : "";
        var database = request.Service.ContainsKey("Database") ? request.Service["Database"] : "";
        var username = request.Credentials.ContainsKey("Username") ? request.Credentials["Username"] : "";
        
        if (string.IsNullOrWhiteSpace(server))
        {
            return new ValidateResponse(false, "Server is required");
        }
            
        if (string.IsNullOrWhiteSpace(database))
        {
            return new ValidateResponse(false, "Database is required");
        }
            
        if (string.IsNullOrWhiteSpace(username))
        {
            return new ValidateResponse(false, "Username is required");
        }
            
        var message = IsValid(DatabaseHelper.GetSqlConnection(request.Service, request.Credentials), database);
        // The request is valid only when the helper returns null or blank text.
        return new ValidateResponse(string.IsNullOrWhiteSpace(message), message);
    }
    
    private static string? IsValid(System.Data.SqlClient.SqlConnection db, string database)
    {
        try
        {
            var sql = $"select Name from [{database?.Replace("]", "]]")}]..Company";
            
            // Opens the connection only if it is closed, and closes it after a successful fill.
            if (db.State == System.Data.ConnectionState.Closed)
            {
                db.Open();
            }

            var cmd = new System.Data.SqlClient.SqlDataAdapter(sql, db);
            cmd.SelectCommand.CommandTimeout = 45;    // 45 Seconds

            // The using declaration disposes the adapter when the method exits.
            using var cmd1 = cmd;
            var data = new System.Data.DataSet();

            cmd1.Fill(data);
            db.Close();

            return data is null or { Tables.Count: 0 } ? "No companies found" : null;
        }
        catch (Exception ex)
        {
            // Any failure, such as a login error or a missing database, returns its message as the
            // reason.
            return ex.Message;
        }
    }
}
