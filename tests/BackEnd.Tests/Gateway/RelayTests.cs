/*
 * Exercises the gateway ADO.NET provider end to end against a relay server: connections, commands,
 * readers, transactions, bulk copy, data adapter and command builder. Open and Command are the
 * shared helpers, and each test opens its own connections. The seeded Customers table holds three
 * rows, which several expected counts rely on. The last test runs the Dynamics NAV connector with
 * relay credentials and compares its rows with those from a direct SQL Server connection.
 */
using System.Data;
using System.Data.Common;
using System.Net;
using BackEnd.Tests.SqlServer;
using lanleRa.DynamicsNavSql.Shared;
using lanleRa.Gateway.Client;
using lanleRa.Gateway.Shared.Models;
using lanleRa.Microservice.Shared;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;
using Stubs.Relay;

namespace BackEnd.Tests.Gateway;

/// <summary>The gateway client against the relay stand-in (stubs/Relay), one stand-in per test.</summary>
public sealed class RelayTests : IDisposable
{
    /// <summary>
    /// xUnit constructs this class once per test and disposes it afterwards, so every test gets its
    /// own relay.
    /// </summary>
    readonly RelayStandIn relay = RelayStandIn.Start();

    public void Dispose() => relay.Dispose();

    GatewaySqlConnection Open(string database = "SALESDB")
    {
        // The enrollment token alone identifies the relay and its credentials; the first test
        // checks that the resulting ConnectionString does not echo it.
        var connection = new GatewaySqlConnection(relay.EnrollmentToken, database);
        connection.Open();
        return connection;
    }

    static GatewaySqlCommand Command(GatewaySqlConnection connection, string sql, params (string Name, object Value)[] parameters)
    {
        // CreateCommand is typed as DbCommand; the cast gives access to the gateway command's
        // Parameters.AddWithValue.
        var cmd = (GatewaySqlCommand)connection.CreateCommand();
        cmd.CommandText = sql;
        // Each pair becomes an input parameter whose type is taken from the boxed value.
        foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value);
        return cmd;
    }

    /// <summary>
    /// Sets no Transaction, so it cannot be used on a connection with an open transaction.
    /// </summary>
    static object? Scalar(GatewaySqlConnection connection, string sql) => Command(connection, sql).ExecuteScalar();

    [Fact]
    public void OpensFromAnEnrollmentTokenOrAConnectionString()
    {
        using (var connection = Open())
        {
            Assert.Equal(ConnectionState.Open, connection.State);
            // DataSource reports the relay URL carried in the token, not a database server name.
            Assert.Equal(relay.Url, connection.DataSource);
            Assert.Equal("mssql", connection.AgentProviderKind);
            Assert.StartsWith("16.0", connection.ServerVersion);
            Assert.DoesNotContain(relay.EnrollmentToken, connection.ConnectionString);
        }

        // Connection-string form: the quoted token and the database are parsed, and Command
        // Timeout=7 becomes the default CommandTimeout of every command created on the connection.
        using (var connection = new GatewaySqlConnection($"Enrollment Token='{relay.EnrollmentToken}';Database=SALESDB;Command Timeout=7"))
        {
            connection.Open();
            Assert.Equal(7, connection.CreateCommand().CommandTimeout);
            Assert.Equal(3, Convert.ToInt32(Scalar(connection, "SELECT COUNT(*) FROM Customers")));
        }

        // An unsupported keyword such as Server is refused at construction, and the message names
        // it in lower case.
        var keyword = Assert.Throws<ArgumentException>(() => new GatewaySqlConnection($"Enrollment Token='{relay.EnrollmentToken}';Server=db1"));
        Assert.StartsWith("Keyword not supported: 'server'", keyword.Message);

        // A token built with the wrong secret gets 401 from the relay, and the connection stays
        // Closed instead of half-open.
        using var badSecret = new GatewaySqlConnection(relay.Token("wrong", relay.CommandSigningKey), "SALESDB");
        var unauthorized = Assert.Throws<GatewayDbException>(badSecret.Open);
        Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.HttpStatusCode);
        Assert.Equal(ConnectionState.Closed, badSecret.State);

        using var noDatabase = new GatewaySqlConnection(relay.EnrollmentToken, "NODB");
        // 4060 is SQL Server's error number for a database that cannot be opened.
        Assert.Equal(4060, Assert.Throws<GatewayDbException>(noDatabase.Open).Number);
    }

    [Fact]
    public void ReadsSeveralResultSetsWithParametersAndLoadsADataTable()
    {
        using var connection = Open();
        using var cmd = Command(connection,
            "SELECT CustomerId, Name, Email FROM Customers WHERE Country <> @country ORDER BY CustomerId; " +
            "SELECT OrderId, OrderDate, Total, RowGuid FROM Orders WHERE CustomerId = @id ORDER BY OrderId",
            ("@country", "DE"), ("@id", 1));
        using var reader = cmd.ExecuteReader();

        var customers = new DataTable();
        // DataTable.Load consumes the first result set and advances to the next, which is why the
        // reader is still open and positioned on the Orders set afterwards.
        customers.Load(reader);
        Assert.Equal(new object[] { 1, 2 }, customers.Rows.Cast<DataRow>().Select(r => r["CustomerId"]));
        // MaxLength comes from the column schema sent with the rows, not from the data.
        Assert.Equal(100, customers.Columns["Name"]!.MaxLength);
        // The filter excludes customer 3, so row 1 is customer 2, whose Email is NULL.
        Assert.Equal(DBNull.Value, customers.Rows[1]["Email"]);

        Assert.False(reader.IsClosed);
        Assert.Equal("decimal", reader.GetColumnSchema()[2].DataTypeName);
        Assert.True(reader.Read());
        Assert.Equal(1001, reader.GetInt32(0));
        Assert.Equal(new DateTime(2024, 2, 1), reader.GetDateTime(1));
        Assert.Equal(1250.50m, reader.GetDecimal(2));
        // Only the first order has a RowGuid; the second one's is NULL.
        Assert.Equal(Guid.Parse("6F9619FF-8B86-D011-B42D-00C04FC964FF"), reader.GetGuid(3));
        Assert.True(reader.Read());
        Assert.True(reader.IsDBNull(3));
        Assert.False(reader.Read());
        // Reading past the last row and past the last result set both return false rather than
        // throwing.
        Assert.False(reader.NextResult());
    }

    [Fact]
    public void ScalarAndNonQueryReturnValuesOutputParametersAndAReturnValue()
    {
        using var connection = Open();
        // ExecuteScalar returns the count as a boxed int, so it equals 1 without conversion.
        Assert.Equal(1, Command(connection, "SELECT COUNT(*) FROM Customers WHERE Country = @c", ("@c", "US")).ExecuteScalar());
        // No row yields null, while a row holding NULL yields DBNull.Value.
        Assert.Null(Scalar(connection, "SELECT Name FROM Customers WHERE 1 = 0"));
        Assert.Equal(DBNull.Value, Scalar(connection, "SELECT Email FROM Customers WHERE CustomerId = 2"));
        // The 1 shows exactly one seeded customer is inactive.
        Assert.Equal(1, Command(connection, "UPDATE Customers SET IsActive = 1 WHERE IsActive = 0").ExecuteNonQuery());
        // A decimal whose text is sixteen characters, the length of a decimal's binary form on the wire.
        Command(connection, "CREATE TABLE Amounts (Amount decimal(18,2)); INSERT INTO Amounts VALUES (1234567890123.45)").ExecuteNonQuery();
        // The row is found and returned equal only if both the parameter sent and the value read
        // back keep every digit.
        Assert.Equal(1234567890123.45m, Command(connection, "SELECT Amount FROM Amounts WHERE Amount = @p", ("@p", 1234567890123.45m)).ExecuteScalar());

        var unset = Command(connection, "SELECT COUNT(*) FROM Customers WHERE Country = @c");
        // Declared with type and size but never given a Value, so executing it throws.
        unset.Parameters.Add("@c", SqlDbType.NChar, 2);
        Assert.Throws<InvalidOperationException>(() => unset.ExecuteScalar());

        var count = Command(connection, "SET @n = (SELECT COUNT(*) FROM Orders WHERE CustomerId = @id)", ("@id", 1));
        var n = count.Parameters.Add("@n", SqlDbType.Int);
        n.Direction = ParameterDirection.Output;
        // A SET statement reports no row count, giving -1; the output value, two orders for
        // customer 1, is written into n.Value.
        Assert.Equal(-1, count.ExecuteNonQuery());
        Assert.Equal(2, n.Value);

        Command(connection, "CREATE PROCEDURE dbo.CustomerOrders @id int, @total decimal(18,2) OUTPUT AS " +
            "SET @total = (SELECT SUM(Total) FROM Orders WHERE CustomerId = @id); " +
            "SELECT OrderId FROM Orders WHERE CustomerId = @id; RETURN (SELECT COUNT(*) FROM Orders WHERE CustomerId = @id)").ExecuteNonQuery();
        // With CommandType.StoredProcedure the text is only the procedure name, and the parameters
        // bind by name.
        var proc = Command(connection, "dbo.CustomerOrders", ("@id", 1));
        proc.CommandType = CommandType.StoredProcedure;
        var total = proc.Parameters.Add("@total", SqlDbType.Decimal);
        total.Direction = ParameterDirection.Output;
        // A ReturnValue parameter receives the procedure's RETURN result, here the order count of
        // 2.
        var returned = proc.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
        returned.Direction = ParameterDirection.ReturnValue;
        using (var reader = proc.ExecuteReader())
        {
            Assert.True(reader.Read());
            Assert.Equal(1001, reader.GetInt32(0));
        }
        // Checked after the reader is disposed. 1350.49 is the sum of customer 1's totals: 1250.50
        // for order 1001 plus 99.99 for the second order.
        Assert.Equal(1350.49m, total.Value);
        Assert.Equal(2, returned.Value);
        // On a procedure, ExecuteScalar returns the first column of the first row of its result
        // set, order 1001.
        Assert.Equal(1001, proc.ExecuteScalar());
    }

    [Fact]
    public async Task CommitsOneTransactionAndRollsAnotherBack()
    {
        using var connection = Open();
        using var other = Open();
        // The trailing literals fill Email, Country, creation date and IsActive, so only the id
        // and name vary.
        const string insert = "INSERT INTO Customers VALUES (@id, @name, NULL, 'FR', '2024-05-01', 1)";

        using (var tx = connection.BeginTransaction())
        {
            // While a transaction is open, a command that does not enlist in it is refused.
            Assert.Throws<InvalidOperationException>(() => Command(connection, "SELECT 1").ExecuteScalar());
            var cmd = Command(connection, insert, ("@id", 10), ("@name", "Northwind"));
            cmd.Transaction = tx;
            Assert.Equal(1, cmd.ExecuteNonQuery());
            // The second connection cannot see the uncommitted row.
            Assert.Equal(0, Convert.ToInt32(Scalar(other, "SELECT COUNT(*) FROM Customers WHERE CustomerId = 10")));
            tx.Commit();
        }
        Assert.Equal("Northwind", Scalar(other, "SELECT Name FROM Customers WHERE CustomerId = 10"));

        var rolledBack = await connection.BeginTransactionAsync();
        var second = Command(connection, insert, ("@id", 11), ("@name", "Tailspin"));
        second.Transaction = rolledBack;
        second.ExecuteNonQuery();
        var inside = Command(connection, "SELECT COUNT(*) FROM Customers");
        inside.Transaction = rolledBack;
        // 3 seeded rows plus committed customer 10 plus pending customer 11 make 5 inside the
        // transaction; after the rollback only 4 remain.
        Assert.Equal(5, Convert.ToInt32(inside.ExecuteScalar()));
        rolledBack.Rollback();
        Assert.Equal(4, Convert.ToInt32(Scalar(connection, "SELECT COUNT(*) FROM Customers")));
    }

    [Fact]
    public void BulkCopiesFromADataTableAndAReaderWithMappings()
    {
        using var connection = Open();
        Command(connection, "CREATE TABLE Contacts (Id int NOT NULL PRIMARY KEY, Label nvarchar(50), Seen datetime)").ExecuteNonQuery();
        var table = new DataTable();
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Key", typeof(int));
        table.Columns.Add("When", typeof(DateTime));
        // Three rows keyed 1 to 3, dated January 1 to 3, 2024.
        for (int i = 1; i <= 3; i++) table.Rows.Add("Contact " + i, i, new DateTime(2024, 1, i));

        var copied = new List<long>();
        // NotifyAfter = 2 raises SqlRowsCopied after every second row, so three rows give one
        // event, at 2.
        using (var bulk = new GatewaySqlBulkCopy(connection) { DestinationTableName = "dbo.Contacts", NotifyAfter = 2 })
        {
            bulk.ColumnMappings.Add("Key", "Id");
            bulk.ColumnMappings.Add("Name", "Label");
            // Ordinal mapping pairs source column 2 (When) with destination column 2 (Seen).
            bulk.ColumnMappings.Add(2, 2);
            bulk.SqlRowsCopied += (_, e) => copied.Add(e.RowsCopied);
            bulk.WriteToServer(table);
        }
        Assert.Equal([2L], copied);
        Assert.Equal(new DateTime(2024, 1, 3), Command(connection, "SELECT Seen FROM Contacts WHERE Label = 'Contact 3'").ExecuteScalar());

        // The source reader runs on its own connection. CustomerId + 10 gives ids 11 to 13, clear
        // of 1 to 3, so Id 12 is customer 2, Fabrikam Inc.
        using (var source = Open())
        using (var reader = Command(source, "SELECT CustomerId + 10 AS Id, Name FROM Customers").ExecuteReader())
        using (var bulk = new GatewaySqlBulkCopy(connection) { DestinationTableName = "Contacts" })
        {
            bulk.ColumnMappings.Add(0, "Id");
            bulk.ColumnMappings.Add("Name", "Label");
            bulk.WriteToServer(reader);
        }
        Assert.Equal("Fabrikam Inc", Scalar(connection, "SELECT Label FROM Contacts WHERE Id = 12"));

        using (var aborted = new GatewaySqlBulkCopy(connection) { DestinationTableName = "Contacts", NotifyAfter = 1 })
        {
            // Setting Abort at the first notification stops the copy, which is reported as a
            // User-kind gateway error.
            aborted.SqlRowsCopied += (_, e) => e.Abort = true;
            // AcceptChanges marks the three earlier rows Unchanged, so the DataRowState.Added
            // overload offers only Contact 4.
            table.AcceptChanges();
            table.Rows.Add("Contact 4", 4, DateTime.Today);
            aborted.ColumnMappings.Add("Key", "Id");
            Assert.Equal(GatewayErrorKind.User, Assert.Throws<GatewayDbException>(() => aborted.WriteToServer(table, DataRowState.Added)).Kind);
        }
        // 3 rows from the table plus 3 from the reader; the aborted row is not present.
        Assert.Equal(6, Convert.ToInt32(Scalar(connection, "SELECT COUNT(*) FROM Contacts")));
    }

    [Fact]
    public void DataAdapterFillsAndUpdatesWithCommandBuilderCommands()
    {
        using var connection = Open();
        // The factory's products are cast to the gateway types below, which fails if it returns
        // anything else.
        var factory = GatewaySqlProviderFactory.Instance;
        var select = factory.CreateCommand()!;
        select.Connection = connection;
        select.CommandText = "SELECT CustomerId, Name, Email, Country, CreatedAt, IsActive FROM Customers";
        var adapter = (GatewaySqlDataAdapter)factory.CreateDataAdapter()!;
        adapter.SelectCommand = select;
        var builder = (GatewaySqlCommandBuilder)factory.CreateCommandBuilder()!;
        builder.DataAdapter = adapter;
        // The builder derives the insert, update and delete statements from the adapter's
        // SelectCommand, so it is attached to the adapter first.
        adapter.InsertCommand = builder.GetInsertCommand();
        adapter.UpdateCommand = builder.GetUpdateCommand();
        adapter.DeleteCommand = builder.GetDeleteCommand();

        var table = new DataTable();
        Assert.Equal(3, adapter.Fill(table));
        table.Rows[0]["Name"] = "Contoso plc";
        table.Rows.Add(4, "Northwind", DBNull.Value, "FR", new DateTime(2024, 5, 1), true);
        table.Rows[2].Delete();
        // One modified, one added and one deleted row give 3 affected rows.
        Assert.Equal(3, adapter.Update(table));

        var reloaded = new DataTable();
        adapter.Fill(reloaded);
        // No ORDER BY in the select, so the names are sorted before comparing.
        Assert.Equal(new object[] { "Contoso plc", "Fabrikam Inc", "Northwind" }, reloaded.Rows.Cast<DataRow>().Select(r => r["Name"]).Order());

        // Names with spaces are bracketed in the generated commands.
        Command(connection, "CREATE TABLE [Price List] (Id int NOT NULL PRIMARY KEY, [Unit Price] decimal(18,2)); INSERT INTO [Price List] VALUES (1, 9.5)").ExecuteNonQuery();
        select.CommandText = "SELECT Id, [Unit Price] FROM [Price List]";
        // RefreshSchema drops the schema cached for Customers, so the next GetUpdateCommand
        // targets [Price List].
        builder.RefreshSchema();
        adapter.UpdateCommand = builder.GetUpdateCommand();
        var prices = new DataTable();
        adapter.Fill(prices);
        prices.Rows[0]["Unit Price"] = 12.25m;
        Assert.Equal(1, adapter.Update(prices));
        Assert.Equal(12.25m, Scalar(connection, "SELECT [Unit Price] FROM [Price List]"));
    }

    [Fact]
    public async Task InfoMessagesSqlErrorsTimeoutAndCancel()
    {
        using var connection = Open();
        var messages = new List<string>();
        connection.InfoMessage += (_, e) => messages.Add(e.Message);
        // The PRINT statements do not add to the count; 1 is the updated row.
        Assert.Equal(1, Command(connection, "PRINT 'starting'; UPDATE Customers SET Country = 'NL' WHERE CustomerId = 3; PRINT 'done'").ExecuteNonQuery());
        using (var reader = Command(connection, "SELECT Country FROM Customers WHERE CustomerId = 3; PRINT 'read'").ExecuteReader())
        {
            Assert.True(reader.Read());
            Assert.Equal("NL", reader.GetString(0));
        }
        // Messages from both commands arrive in statement order, including the PRINT that follows
        // the reader's SELECT.
        Assert.Equal(["starting", "done", "read"], messages);

        var missing = Assert.Throws<GatewayDbException>(() => Command(connection, "SELECT * FROM NoSuchTable").ExecuteReader());
        // 208 is SQL Server's invalid object name error, with severity class 16.
        Assert.Equal((GatewayErrorKind.Sql, 208, (byte)16), (missing.Kind, missing.Number, missing.Class));
        using (var reader = Command(connection, "SELECT 1; SELECT Nope FROM Customers").ExecuteReader())
        {
            Assert.True(reader.Read());
            // An error in a later statement of the batch surfaces only when the reader moves to
            // that result; 207 is invalid column name.
            Assert.Equal(207, Assert.Throws<GatewayDbException>(() => reader.NextResult()).Number);
        }

        var slow = Command(connection, "WAITFOR DELAY '00:00:05'");
        slow.CommandTimeout = 1;
        var started = DateTime.UtcNow;
        // -2 is the timeout error number; finishing under 4 s shows the 1-second timeout cut the
        // 5-second wait short.
        Assert.Equal(-2, Assert.Throws<GatewayDbException>(() => slow.ExecuteNonQuery()).Number);
        Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(4));

        var cancelled = Command(connection, "WAITFOR DELAY '00:00:10'");
        var running = cancelled.ExecuteNonQueryAsync();
        await Task.Delay(200);
        // Cancel is called 200 ms after the async call started, while the wait is still running.
        cancelled.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => running);
        // The connection is still usable after the cancel, and the earlier committed update is
        // intact.
        Assert.Equal("NL", Scalar(connection, "SELECT Country FROM Customers WHERE CustomerId = 3"));
    }

    [Fact]
    public async Task NavConnectorWithRelayCredentialsListsCompaniesAndQueriesAnEntity()
    {
        var connector = new DynamicsNavSqlConnector();
        var service = new Dictionary<string, string> { ["Database"] = SqlServerFixture.NavDatabase };
        // Type Relay makes the connector reach the database through the enrollment token instead
        // of a SQL login.
        var credentials = new Dictionary<string, string> { ["Type"] = "Relay", ["Token"] = relay.EnrollmentToken };
        var companies = await connector.Metadata(new MetadataRequest { Service = service, Credentials = credentials, Type = MetadataType.Companies });
        // Each company's database name is its name with the trailing "." turned into "_", as in
        // "CRONUS UK Ltd_".
        Assert.Equal([("CRONUS UK Ltd.", "CRONUS UK Ltd_"), ("My Company", "My Company")],
            Assert.IsType<CompanyMetadataResponse>(companies).Companies.Select(c => (c.Name, c.Database)));

        // The same entity query gives the same rows through the relay as through SqlConnection to the SQL Server stand-in.
        using var sql = new SqlServerFixture();
        // Queries sales lines for My Company with two fields from Lines and one from Header, then
        // decompresses the payload into JSON text.
        async Task<string> Rows(Dictionary<string, string> s, Dictionary<string, string> c) => CompressionHelper.Decompress((await connector.Query(new QueryRequest
        {
            Service = s, Credentials = c, Entity = "sales-line", Company = "My Company", CompanyName = "My Company",
            Query = new() { Fields = [new() { TableName = "Lines", Name = "Document No_" }, new() { TableName = "Lines", Name = "Amount" }, new() { TableName = "Header", Name = "Posting Date" }] },
        })).CompressedData!);
        var viaRelay = await Rows(service, credentials);
        // Output keys join table and field name with "_": Lines plus Document No_ gives
        // "Lines_Document No_".
        Assert.Contains("\"Lines_Document No_\":\"SO1001\"", viaRelay);
        Assert.Equal(await Rows(sql.Service(SqlServerFixture.NavDatabase), sql.Credentials()), viaRelay);
    }
}
