/*
 * Lists the two SQL authentication modes: SQL login or Windows.
 */
namespace lanleRa.Gateway.Shared;

public enum SqlAuthMode
{
    SqlLogin    = 0,
    Windows = 1,
}
