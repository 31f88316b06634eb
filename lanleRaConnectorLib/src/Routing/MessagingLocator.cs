/*
 * Looks for the single non-abstract, non-generic ConnectorMessaging subclass marked directly with
 * [Messaging] and creates it through dependency injection. If there is none it returns null; if
 * there is more than one it throws a ConnectorException.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace lanleRa.ConnectorLib.Routing
{
  public static class MessagingLocator
  {
    public static ConnectorMessaging? Get(Assembly assembly, IServiceProvider services)
    {
      // With inherit: false, a subclass of a marked class only counts if it is marked itself.
      var handlers = assembly.GetTypes()
        .Where(type =>
          !type.IsAbstract &&
          !type.ContainsGenericParameters &&
          typeof(ConnectorMessaging).IsAssignableFrom(type) &&
          type.GetCustomAttribute<MessagingAttribute>(inherit: false) is not null)
        .ToList();

      if (handlers.Count > 1)
        throw new ConnectorException("Multiple messaging handlers are registered. A connector must have only one [Messaging] handler.");

      return handlers.Count == 1 ? (ConnectorMessaging)ActivatorUtilities.CreateInstance(services, handlers[0]) : null;
    }
  }
}
