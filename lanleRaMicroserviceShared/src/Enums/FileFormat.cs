/*
 * File formats: CSV and Parquet, each also with a Zip variant.
 */
namespace lanleRa.Microservice.Shared.Enums;

public enum FileFormat
{
    Csv,
    CsvZip,
    Parquet,
    ParquetZip,
}
