namespace lanleRa.ConnectorLib.Routing
{
  /// <summary>
  /// Marks a connector class as the messaging handler for that connector.
  /// A connector may have at most one [Messaging] class.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public sealed class MessagingAttribute : Attribute;
}
