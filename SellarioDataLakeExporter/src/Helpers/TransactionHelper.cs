/*
 * Builds the full list of export transactions from the selections held in AppHelper. It creates
 * one transaction for each selected company and selected entity, then one for each selected table
 * and view, and finally stamps every transaction's metadata with the same file format.
 */
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Response;
using Sellario.DataLakeExporter.Connectors;
using System.Diagnostics.CodeAnalysis;

namespace Sellario.DataLakeExporter.Helpers;

/// <summary>
/// Helper class to manage transactions
/// </summary>
public class TransactionHelper
{
	/// <summary>
	/// Creates a list of transactions
	/// </summary>
	/// <returns></returns>
	public static async Task<List<Transaction>> CreateTransactions(string fileType, bool zip)
	{
		var transactions = new List<Transaction>();
		var connector = AppHelper.Connector;
		var companies = AppHelper.Companies;
		companies = companies.Where(company => AppHelper.SelectedCompanies.Contains(company.Database)).ToList();
		var entities = AppHelper.Entities;
        entities = entities.Where(entity => AppHelper.SelectedEntities.Contains(entity.Entity)).ToList();

        // Companies on the connector's system database get no entity transactions. The split field
        // is looked up again for each company and entity pair.
        foreach (var company in companies.Where(company => company.Database != connector.SystemDatabase))
        {
            foreach (var entity in entities)
            {
                var splitField = await connector.GetSplitField(entity.Entity);
                transactions.Add(new Transaction(EntityType.Entity, company, entity, splitField, fileType));
            }
        }

        foreach (var entity in AppHelper.SelectedTables)
		{
			transactions.Add(new Transaction(EntityType.Table, entity.Database, entity.Entity, fileType));
		}

		foreach (var entity in AppHelper.SelectedViews)
		{
			transactions.Add(new Transaction(EntityType.View, entity.Database, entity.Entity, fileType));
		}
        foreach (var transaction in transactions)
        {
            // Every transaction gets the same format, since fileType and zip do not change within
            // a call.
            transaction.EntityMetadata.FileFormat = GetFileFormat(fileType, zip);
        }
        return transactions;
	}

    private static FileFormat GetFileFormat(string fileType, bool zip)
    {
        // An unknown extension falls back to plain Csv and ignores zip, so ".json" with zip set
        // still gives Csv.
        return fileType switch
        {
            ".csv" => zip ? FileFormat.CsvZip : FileFormat.Csv,
            ".parquet" => zip ? FileFormat.ParquetZip : FileFormat.Parquet,
            _ => FileFormat.Csv
        };
    }
}
