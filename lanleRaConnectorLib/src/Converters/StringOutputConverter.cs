namespace lanleRa.ConnectorLib.Converters
{
    /// <summary>
    /// Converts any provider value into a string output.
    /// </summary>
    public class StringOutputConverter : IOutputConverter
    {
        /// <summary>
        /// Null stays null rather than becoming an empty string.
        /// </summary>
        public object Convert(object value)
        {
            return value?.ToString();
        }

        /// <summary>
        /// Every value, null included, is accepted.
        /// </summary>
        public bool CanConvert(object value)
        {
            return true;
        }
    }
}
