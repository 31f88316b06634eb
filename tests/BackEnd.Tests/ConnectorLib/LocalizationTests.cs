/*
 * Checks that AddConnectorLocalization registers three translators over JSON files under
 * ContentRootPath/Strings. IConnectorLocalizationService reads connector.json in the en-US folder,
 * ILocalizationService reads the flat en-US.json beside it, and
 * ILocalizationService<TestItemEntity> reads entities/test-item.json. Environment points the
 * content root at a temporary folder that the test fills first and deletes at the end. Each
 * translator is asked for one key that exists and one that does not, to show how it falls back.
 */
using lanleRa.ConnectorLib.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

namespace BackEnd.Tests.ConnectorLib;

public class LocalizationTests
{
    private sealed class Environment(string root) : IHostEnvironment
    {
        public string EnvironmentName { get; set; } = "Test";
        public string ApplicationName { get; set; } = "Test";
        public string ContentRootPath { get; set; } = root;
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
    }

    [Fact]
    public void Labels_come_from_the_connector_flat_and_entity_files()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(root, "Strings", "en-US", "entities"));
        File.WriteAllText(Path.Combine(root, "Strings", "en-US", "connector.json"), """{"connector":{"name":"Shop"}}""");
        File.WriteAllText(Path.Combine(root, "Strings", "en-US.json"), """{"errors":{"missing":"Not found"}}""");
        File.WriteAllText(Path.Combine(root, "Strings", "en-US", "entities", "test-item.json"), """{"fields":{"No":"Number"}}""");
        using var services = new ServiceCollection().AddSingleton<IHostEnvironment>(new Environment(root)).AddConnectorLocalization().BuildServiceProvider();
        using var scope = services.CreateScope();

        var connector = scope.ServiceProvider.GetRequiredService<IConnectorLocalizationService>();
        var flat = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        var entity = scope.ServiceProvider.GetRequiredService<ILocalizationService<TestItemEntity>>();

        // The two-argument and dotted forms reach the same key; a missing connector key comes back
        // as the dotted key itself.
        Assert.Equal(("Shop", "connector.size"), (connector.Translate("connector", "name"), connector.Translate("connector.size")));
        // The flat translator returns Translation.MissingString for a missing key instead of the
        // key.
        Assert.Equal(("Not found", Translation.MissingString), (flat.Translate("errors", "missing"), flat.Translate("errors.other")));
        // A label missing from the entity file falls back to the field name, here Name.
        Assert.Equal(("Number", "Name"), (entity.GetLabel("fields", "No"), entity.GetLabel("fields.Name")));
        Directory.Delete(root, true);
    }
}
