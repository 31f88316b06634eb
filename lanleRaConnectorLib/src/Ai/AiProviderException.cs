namespace lanleRa.ConnectorLib.Ai
{
    // Carries a parsed provider error out of a provider method.
    internal sealed class AiProviderException : ConnectorException
    {
        /// <summary>
        /// Copies message, description and number from the parsed error, and keeps its logging
        /// flag.
        /// </summary>
        public AiProviderException(ConnectorException error) : base(error.Message, error.ErrorDescription, error.ErrorNumber)
        {
            ShouldLog = error.ShouldLog;
        }
    }
}
