using System.Data.Common;
using lanleRa.Gateway.Shared.Models;

namespace lanleRa.Gateway.Client;

/// <summary>
/// Implemented by parameter collections whose values the client sends to the relay.
/// </summary>
public interface IGatewayParameterCollection
{
    /// <summary>Converts this parameter list into <see cref="DbParamDef"/> records for transport.</summary>
    DbParamDef[] ToDbParamDefs();
}
