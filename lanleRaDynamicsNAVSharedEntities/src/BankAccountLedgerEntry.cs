/*
 * Declares BankAccountLedgerEntry, a class with no members that does not derive from BaseEntity.
 */
namespace lanleRa.DynamicsNAV.Shared.Entities;

public class BankAccountLedgerEntry
{
}
