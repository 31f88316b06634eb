/*
 * Declares a bank account ledger entry class that has no members.
 */
namespace lanleRa.DynamicsNavSql.Shared.Entities
{
    public class BankAccountLedgerEntry
    {
    }
}
