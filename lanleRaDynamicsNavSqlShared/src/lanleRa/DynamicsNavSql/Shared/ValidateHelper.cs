/*
 * Checks a connection by opening it with the service and credential settings and counting the rows
 * in the named database's Company table. The public overload turns both an error message and any
 * exception into a failed ValidateResponse.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared
{
    public static class ValidateHelper
    {
        public static async Task<ValidateResponse> IsValid(ValidateRequest request)
        {
            try
            {
                // A missing "Database" key becomes an empty name.
                string database = request.Service.ContainsKey("Database") ? request.Service["Database"] : "";
                string error = IsValid(DatabaseHelper.GetDbConnection(request.Service, request.Credentials), database);

                // The private overload returns null on success, so any non-blank text means the
                // check failed.
                return new ValidateResponse(string.IsNullOrWhiteSpace(error), error);
            }
            catch (Exception ex)
            {
                return new ValidateResponse(false, ex.Message);
            }
        }

        private static string IsValid(System.Data.Common.DbConnection db, string database)
        {
            // Doubling each ']' keeps the name inside the brackets: a database named "a]b" gives
            // "[a]]b]..Company". The empty schema part uses the default schema.
            string sql = "select Name from [" + (database ?? "").Replace("]", "]]") + "]..Company";

            if (db.State == System.Data.ConnectionState.Closed)
            {
                db.Open();
            }

            using (var command = db.CreateCommand())
            {
                command.CommandText = sql;
                command.CommandTimeout = 45;

                DataSet dataSet = new DataSet();
                DataTable dataTable = new DataTable();
                using (var dataReader = command.ExecuteReader())
                {
                    dataTable.Load(dataReader);
                    dataSet.Tables.Add(dataTable);
                    // The rows are already loaded, so the connection is closed before the count
                    // check.
                    db.Close();
                    if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                    {
                        return "No companies found";
                    }

                    return null;
                }
            }
        }
    }
}
