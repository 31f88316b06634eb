/*
 * Creates the ConnectorEntity subclass marked [ScriptEntity] through dependency injection, or
 * returns null when there is none.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace lanleRa.ConnectorLib.Routing
{
  public static class ScriptEntityLocator
  {
    public static ConnectorEntity? Get(Assembly assembly, IServiceProvider serviceProvider)
    {
      // If several types are marked, the first in GetTypes order is used and the rest are ignored.
      Type? type = assembly.GetTypes().FirstOrDefault(t =>
        !t.IsAbstract &&
        typeof(ConnectorEntity).IsAssignableFrom(t) &&
        t.GetCustomAttribute<ScriptEntityAttribute>() is not null);

      if (type is null)
      {
        return null;
      }

      return (ConnectorEntity)ActivatorUtilities.CreateInstance(serviceProvider, type);
    }
  }
}
