using lanleRa.ConnectorLib.Routing;
using lanleRa.Microservice.Shared.Enums;
using lanleRa.Microservice.Shared.Request;
using lanleRa.Microservice.Shared.Response;

namespace lanleRa.DynamicsNavSql.Shared.Entities;

/// <summary>
/// The entity key "service-item" is repeated in GetEntityMetadata; the two must stay identical for
/// the connector to route metadata requests to this class.
/// </summary>
[Entity("service-item")]
public class ServiceItem : BaseEntity
{
  /// <summary>
  /// Gets the metadata for the entity that is used to create the entity in the customer portal.
  /// </summary>
  /// <param name="request">The metadata request.</param>
  /// <returns>The entity metadata used to create the ui presented to the customer portal.</returns>
  public override Task<EntityMetadata> GetEntityMetadata(MetadataRequest request)
  {
    // Only the identifier and the display title are meaningful here; the two flags are passed
    // through to the connector unchanged.
    return Task.FromResult(new EntityMetadata("service-item", "Service items", true, false));
  }

  /// <summary>
  /// Returns the tables to be extracted based on the provided details.
  /// </summary>
  /// <param name="company">The company name.</param>
  /// <param name="service">The service details as name value pairs for the connector.</param>
  /// <param name="credentials">The credentials for the connector.</param>
  /// <returns>A list of <see cref="TableMetadata" /> objects.</returns>
  public override List<TableMetadata> GetTables(string company, Dictionary<string, string> service, Dictionary<string, string> credentials)
  {
    // "{Company}" is a placeholder for the company prefix, giving the per-company table name; the
    // alias "ServiceItems" must match the first argument of every FieldMetadata in GetFields, or
    // fields will not bind to this table.
    return [
      new TableMetadata("{Company}$Service Item") {Alias = "ServiceItems"}
    ];
  }

  /// <summary>
  /// Gets the fields for the entity.
  /// </summary>
  /// <param name="request">The metadata request.</param>
  /// <returns>A list of field metadata that identifies the fields available.</returns>
  public override Task<List<FieldMetadata>> GetFields(MetadataRequest request)
  {
    // The company, service and credential details are taken from the request so the column lookup
    // runs against the same database the caller is describing.
    var company = request.Company;
    var service = request.Service;
    var credentials = request.Credentials;

    // The column set is read from the company's "Service Item" table so that fields missing from
    // older or customised schemas are never offered; every optional field below is added only when
    // its column name is found here.
    var columns = GetColumnSet(company, "Service Item", service, credentials);
    // Column names follow the database's escaped form, where characters such as "." and "%" appear
    // as "_", so "No_" is the stored name for the item number; the display title carries the
    // readable label.
    var fields = new List<FieldMetadata>
    {
      new("ServiceItems", "No_", "Service item number", FieldType.String, true),
      new("ServiceItems", "Serial No_", "Serial number", FieldType.String, true),
      new("ServiceItems", "Service Item Group Code", "Service item group code", FieldType.String, false),
      new("ServiceItems", "Description", "Description", FieldType.String, true),
      new("ServiceItems", "Description 2", "Description 2", FieldType.String, false),
      new("ServiceItems", "Status", "Status", FieldType.StringList, true)
      {
        ListItems = [
          new FieldListItemMetadata(1,"Own service item"),
          new FieldListItemMetadata(2,"Installed"),
          new FieldListItemMetadata(3,"Temporarily installed"),
          new FieldListItemMetadata(4,"Defective"),
        ]
      },
      new("ServiceItems", "Priority", "Priority", FieldType.StringList, true)
      {
        ListItems = [
          new FieldListItemMetadata(0,"Low"),
          new FieldListItemMetadata(1,"Medium"),
          new FieldListItemMetadata(2,"High"),
        ]
      },
      new("ServiceItems", "Customer No_", "Customer number", FieldType.String, true),
      new("ServiceItems", "Ship-to Code", "Ship to code", FieldType.String, false),
      new("ServiceItems", "Item No_", "Item number", FieldType.String, false),
      new("ServiceItems", "Unit of Measure Code", "Unit of measure code", FieldType.String, false),
      new("ServiceItems", "Location of Service Item", "Location of service item", FieldType.String, false),
      new("ServiceItems", "Sales Unit Price", "Sales unit price", FieldType.Decimal, false),
      new("ServiceItems", "Sales Unit Cost", "Sales unit cost", FieldType.Decimal, false),
      new("ServiceItems", "Warranty Starting Date (Labor)", "Warranty starting date (labor)", FieldType.Date, false),
      new("ServiceItems", "Warranty Ending Date (Labor)", "Warranty ending date (labor)", FieldType.Date, false),
      new("ServiceItems", "Warranty Starting Date (Parts)", "Warranty starting date (parts)", FieldType.Date, false),
      new("ServiceItems", "Warranty Ending Date (Parts)", "Warranty ending date (parts)", FieldType.Date, false),
      new("ServiceItems", "Response Time (Hours)", "Response time (hours)", FieldType.Duration, false)
      {
        SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
      },
      new("ServiceItems", "Installation Date", "Installation date", FieldType.Date, false),
      new("ServiceItems", "Sales Date", "Sales date", FieldType.Date, false),
      new("ServiceItems", "Last Service Date", "Last service date", FieldType.Date, false),
      new("ServiceItems", "Default Contract Value", "Default contract value", FieldType.Decimal, false),
      new("ServiceItems", "Vendor No_", "Vendor number", FieldType.String, false),
      new("ServiceItems", "Vendor Item No_", "Vendor item number", FieldType.String, false),
      new("ServiceItems", "Vendor Item Name", "Vendor item name", FieldType.String, false),
      new("ServiceItems", "Preferred Resource", "Preferred resource", FieldType.String, false),
      new("ServiceItems", "Variant Code", "Variant code", FieldType.String, false),
      new("ServiceItems", "Service Price Group Code", "Service price group code", FieldType.String, false),
      new("ServiceItems", "Default Contract Cost", "Default contract cost", FieldType.Decimal, false),
    };

    // Check if the field is present.
    if (columns.Contains("Warranty _ (Parts)")) {
      // Add the field
      fields.Add(new FieldMetadata("ServiceItems", "Warranty _ (Parts)", "Warranty % (parts)", FieldType.Percentage, false)
      {
        SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
      });
    }

    // Check if the field is present.
    if (columns.Contains("Warranty _ (Labor)")) {
      // Add the field
      fields.Add(new FieldMetadata("ServiceItems", "Warranty _ (Labor)", "Warranty % (labor)", FieldType.Percentage, false)
      {
        SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
      });
    }

    // Check if the field is present.
    if (columns.Contains("Default Contract Discount _")) {
      // Add the field
      fields.Add(new FieldMetadata("ServiceItems", "Default Contract Discount _", "Default contract discount percentage", FieldType.Percentage, false)
      {
        SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
      });
    }

    // Check if the field is present.
    if (columns.Contains("Sales_Serv_ Shpt_ Document No_")) {
      // Add the field
      fields.Add(new FieldMetadata("ServiceItems", "Sales_Serv_ Shpt_ Document No_", "Sales/service shipment document number", FieldType.String, false));
    }

    // Check if the field is present.
    if (columns.Contains("Sales_Serv_ Shpt_ Line No_")) {
      // Add the field
      fields.Add(new FieldMetadata("ServiceItems", "Sales_Serv_ Shpt_ Line No_", "Sales/service shipment line number", FieldType.Integer, false)
      {
        SummaryMethod = Enum.GetName(typeof(SummaryMethod), SummaryMethod.None)
      });
    }

    // Check if the field is present.
    if (columns.Contains("Shipment Type")) {
      // Add the field
      fields.Add(new FieldMetadata("ServiceItems", "Shipment Type", "Shipment type", FieldType.StringList, false)
      {
        ListItems = [
          new FieldListItemMetadata(0,"Sales"),
          new FieldListItemMetadata(1,"Service")
        ]
      });
    }

    // Optional fields are appended after the fixed list, so their order in the picker depends only
    // on the order of the checks above, never on the table's column order.
    return Task.FromResult(fields);
  }
}
