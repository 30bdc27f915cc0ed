/*
 * Holds the CSV discovery settings that CsvHandler reads, and copies the AWS, Azure and
 * local-directory request models onto it field by field so one handler serves all three.
 */
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;

namespace garvoTor.Discovery.Core.Handlers.DataFormatHandler
{
    public class CsvModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Must match one of CsvHandler's three path type constants exactly, or Handle throws.
        /// </summary>
        public string PathType { get; set; }
        /// <summary>
        /// May be given escaped, because CsvHandler unescapes it before parsing.
        /// </summary>
        public string ColumnDelimiter { get; set; }
        /// <summary>
        /// Passed unchanged as the datatype length of every header field.
        /// </summary>
        public string Length { get; set; }
        /// <summary>
        /// Only its first character is used when parsing, and an empty value disables quoting.
        /// </summary>
        public string FieldQuote { get; set; }
        public string RowDelimiter { get; set; }

        public static CsvModel FromCsvAwsModel(CsvAwsModel awsModel) =>
            new()
            {
                Name = awsModel.Name,
                Path = awsModel.Path,
                PathType = awsModel.PathType,
                ColumnDelimiter = awsModel.ColumnDelimiter,
                Length = awsModel.Length,
                FieldQuote = awsModel.FieldQuote,
                RowDelimiter = awsModel.RowDelimiter,
            };

        public static CsvModel FromCsvAzureModel(CsvAzureModel azureModel) =>
            new()
            {
                Name = azureModel.Name,
                Path = azureModel.Path,
                PathType = azureModel.PathType,
                ColumnDelimiter = azureModel.ColumnDelimiter,
                Length = azureModel.Length,
                FieldQuote = azureModel.FieldQuote,
                RowDelimiter = azureModel.RowDelimiter,
            };

        /// <summary>
        /// Unlike the AWS and Azure mappings, the local path is made absolute, with relative paths
        /// resolved against the current working directory.
        /// </summary>
        public static CsvModel FromCsvDirectoryModel(CsvDirectoryModel directoryModel) =>
            new()
            {
                Name = directoryModel.Name,
                Path = System.IO.Path.GetFullPath(directoryModel.FilePath),
                PathType = directoryModel.FilePathType,
                ColumnDelimiter = directoryModel.ColumnDelimiter,
                Length = directoryModel.Length,
                FieldQuote = directoryModel.FieldQuote,
                RowDelimiter = directoryModel.RowDelimiter,
            };
    }
}
