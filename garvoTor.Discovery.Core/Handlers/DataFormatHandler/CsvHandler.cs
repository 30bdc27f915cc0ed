/*
 * Builds a CSV source system description by reading only the header line of each discovered file
 * through the injected file storage. Handle picks one of three path layouts by PathType, and each
 * layout collects files that ProcessCsvFile turns into objects with string-typed fields. In the
 * partitioned layout, each immediate subdirectory becomes one entity, built from its file with the
 * greatest name. Key names taken from key=value folder segments are appended to that entity as
 * extra string fields. ProcessCsvFile attaches the delimiter, quote, row delimiter and file
 * extension as attributes on every object.
 */
using garvoTor.Discovery.Core.Handlers.PlatformDiscoveryHandler;
using garvoTor.Discovery.Core.Helpers;
using garvoTor.Discovery.Models.DataStructureModels;
using garvoTor.Discovery.Models.DiscoveryModels.FlatFileDiscoveryModels;
using System.Text;

namespace garvoTor.Discovery.Core.Handlers.DataFormatHandler
{
    public class CsvHandler
    {
        /// <summary>
        /// These three values are compared exactly and case-sensitively against CsvModel.PathType
        /// in Handle, and any other value makes Handle throw.
        /// </summary>
        public const string SingleFilePathType = "Single CSV File";
        public const string DirectoryPathType = "Directory";
        public const string DirectoryPartitionedPathType = "Directory With Partitioned Entities";
        /// <summary>
        /// Used for both type arguments of every SourceSystemModel built here.
        /// </summary>
        private const string CsvSourceSystemType = "CSV";
        private readonly IFileStorage _fileStorage;

        public CsvHandler(IFileStorage fileStorage)
        {
            _fileStorage = fileStorage;
        }

        public async Task<SourceSystemModel> Handle(CsvModel model)
        {
            // The id is a fresh GUID, so discovering the same input twice yields two different
            // ids.
            var sourceSystemModel = new SourceSystemModel(Guid.NewGuid().ToString(), model.Name, CsvSourceSystemType, CsvSourceSystemType);

            // An unknown PathType throws before any storage call is made.
            sourceSystemModel.SourceObjectModels = model.PathType switch
            {
                SingleFilePathType => await HandleSingleCsvFile(model),
                DirectoryPathType => await HandleDirectory(model),
                DirectoryPartitionedPathType => await HandlePartitionedEntities(model),
                _ => throw new ArgumentException("Discovery not possible. Please check the input path attributes!")
            };

            return sourceSystemModel;
        }

        private async Task<List<SourceObjectModel>> HandleSingleCsvFile(CsvModel model)
        {
            if (!await _fileStorage.FileExists(model.Path))
                throw new FileNotFoundException("File not found: " + model.Path);

            // A single file always yields a list of exactly one object.
            List<SourceObjectModel> sourceObjects = new(1) { await ProcessCsvFile(model, model.Path) };

            return sourceObjects;
        }

        private async Task<List<SourceObjectModel>> HandleDirectory(CsvModel model)
        {
            List<SourceObjectModel> sourceObjects = [];

            if (!await _fileStorage.DirectoryExists(model.Path))
                throw new DirectoryNotFoundException("Directory not found: " + model.Path);

            // The listing is recursive, so CSV files at any depth under the path each become a
            // separate object.
            var allFiles = await _fileStorage.ListFiles(model.Path, "*.csv", true);

            foreach (var file in allFiles)
                sourceObjects.Add(await ProcessCsvFile(model, file));

            return sourceObjects;
        }

        private async Task<List<SourceObjectModel>> HandlePartitionedEntities(CsvModel model)
        {
            List<SourceObjectModel> sourceObjects = [];

            if (!await _fileStorage.DirectoryExists(model.Path))
                throw new DirectoryNotFoundException("Directory not found: " + model.Path);

            // The listing is non-recursive: only immediate subdirectories are entities, and deeper
            // folders are searched for files inside each one.
            var subDirectories = await _fileStorage.ListDirectories(model.Path, false);

            var subDirPaths = subDirectories.Select(subDirectory => subDirectory.Path);

            foreach (var subDirectory in subDirPaths)
            {
                var csvFiles = await _fileStorage.ListFiles(subDirectory, "*.csv", recursive: true);

                // Only the file with the greatest name is read, by default string comparison; for
                // file9.csv and file10.csv, file9.csv wins because '9' sorts after '1'.
                var latestCsv = csvFiles.OrderByDescending(f => f.Name).FirstOrDefault();

                // A subdirectory without CSV files produces no entity.
                if (latestCsv is not null)
                {
                    var sourceObject = await DiscoverCsvFileWithPartitions(latestCsv, subDirectory, model);

                    // The entity takes the subdirectory's name with slashes trimmed, replacing the
                    // file-derived name set in ProcessCsvFile.
                    sourceObject.Name = subDirectory.Name.Trim('/');

                    sourceObjects.Add(sourceObject);
                }
            }

            return sourceObjects;
        }

        private async Task<SourceObjectModel> DiscoverCsvFileWithPartitions(IOEntry csvFile, IOPath inputPath, CsvModel model)
        {
            var sourceObjectModel = await ProcessCsvFile(model, csvFile);

            // When this result is null or empty, the object is returned with header fields only.
            string partitionInfo = GetPartitionInfo(csvFile.Path.Parent.NLS, inputPath.NLS);

            if (string.IsNullOrEmpty(partitionInfo))
                return sourceObjectModel;

            // Each segment keeps its text before '='; for example, year=2023/month=01 yields the
            // keys year and month.
            var partitions = partitionInfo.Split('/').Select(x => x.Split('=')[0]).ToList();

            // Partition fields come after the header fields, and PartitionOrder is 1-based in path
            // order (year gets 1, month gets 2).
            sourceObjectModel.SourceFieldModels.AddRange(partitions.Select((key, index) => new SourceFieldModel(key, new Datatype("string", string.Empty, string.Empty, string.Empty, false), false)
            {
                Attributes = [new Attributes("PartitionOrder", (index + 1).ToString())]
            }));

            return sourceObjectModel;
        }

        private async Task<SourceObjectModel> ProcessCsvFile(CsvModel model, string filePath)
        {
            // The object is named after the file name without its extension.
            var sourceObjectModel = new SourceObjectModel(Path.GetFileNameWithoutExtension(filePath), "default");
            var extension = Path.GetExtension(filePath);
            // Parsing uses the unescaped delimiter, while the attributes below keep the raw
            // configured value.
            var unescapedColumnDelimiter = UnescapeDelimiterHelper.UnescapeDelimiter(model.ColumnDelimiter);

            using var stream = await _fileStorage.OpenRead(filePath);
            // Lines are split by StreamReader's own line endings; RowDelimiter is only recorded as
            // an attribute.
            using var reader = new StreamReader(stream, Encoding.UTF8);

            var firstLine = await reader.ReadLineAsync();
            // An empty or missing first line gives an object with no fields that still carries
            // attributes.
            if (!string.IsNullOrEmpty(firstLine))
            {
                // Every header becomes a trimmed string field whose length is the configured
                // Length.
                var headers = ParseCsvLine(firstLine, unescapedColumnDelimiter, model.FieldQuote);
                foreach (var header in headers)
                    sourceObjectModel.SourceFieldModels.Add(
                        new SourceFieldModel(header.Trim(), new Datatype("string", model.Length, string.Empty, string.Empty, true), false));
            }

            sourceObjectModel.Attributes =
            [
                new("ColumnDelimiter", model.ColumnDelimiter),
                new("RowDelimiter", model.RowDelimiter),
                new("FieldQuote", model.FieldQuote),
                new("FileExtension", extension),
            ];

            return sourceObjectModel;
        }

        /// <summary>
        /// Single-pass tokenizer: with delimiter "," and quote ", the line a,"b,""c""" gives a and
        /// b,"c", since a doubled quote inside quotes is kept as one quote and the other quote
        /// characters are dropped.
        /// </summary>
        private static string[] ParseCsvLine(string line, string delimiter, string fieldQuote)
        {
            if (string.IsNullOrEmpty(line))
                return [];

            var fields = new List<string>();
            var current = new StringBuilder();
            var inQuotes = false;
            // Only the first character of fieldQuote counts, and an empty value turns quoting off.
            var quoteChar = string.IsNullOrEmpty(fieldQuote) ? '\0' : fieldQuote[0];

            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];

                if (quoteChar != '\0' && c == quoteChar)
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == quoteChar)
                    {
                        current.Append(quoteChar);
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (!inQuotes && line[i..].StartsWith(delimiter))
                {
                    fields.Add(current.ToString());
                    current.Clear();
                    // The jump is one short of the delimiter length because the loop's i++
                    // finishes the skip.
                    i += delimiter.Length - 1;
                }
                else
                {
                    current.Append(c);
                }
            }

            // The last field is always added, so a trailing delimiter yields an empty final field.
            fields.Add(current.ToString());
            return fields.ToArray();
        }

        /// <summary>
        /// Builds the same kind of system model as Handle, but does not assign any source objects.
        /// </summary>
        public static SourceSystemModel CreateSourceSystemModel(string sourceSystemName) =>
            new(Guid.NewGuid().ToString(), sourceSystemName, CsvSourceSystemType, CsvSourceSystemType);

        /// <summary>
        /// Takes filePath relative to rootPath, keeps its directory part and converts separators to
        /// '/'; for root /r and /r/year=2023/x.csv this gives year=2023.
        /// </summary>
        public static string? GetPartitionInfo(string filePath, string rootPath) =>
            Path.GetDirectoryName(Path.GetRelativePath(rootPath, filePath))?.Replace(Path.DirectorySeparatorChar, '/');
    }
}
