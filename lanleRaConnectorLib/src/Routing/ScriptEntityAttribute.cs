/*
 * A class marker, allowed once per class, that ScriptEntityLocator searches for.
 */
namespace lanleRa.ConnectorLib.Routing
{
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class ScriptEntityAttribute : Attribute;
}
