/*
 * Checks a list of discovery models for data problems and reports each problem as a readable
 * message instead of throwing, so a caller can log or show them all at once.
 */
using garvoTor.Discovery.Models.DiscoveryModels;

namespace garvoTor.Discovery.Database
{
    public static class DataIntegrityHelper
    {
        /// <summary>
        /// Returns an empty list when nothing is wrong; the three checks run independently, so one
        /// item can show up in more than one message.
        /// </summary>
        public static List<string> ValidateCollection<T>(List<T> collection) where T : IDiscoveryModel
        {
            var issues = new List<string>();

            if (collection == null)
            {
                issues.Add("Collection is null");
                // A null list stops here with a single message, because the checks below would
                // fail on null.
                return issues;
            }

            // Check for duplicate IDs
            var duplicateIds = collection
                .GroupBy(x => x.Id)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            if (duplicateIds.Count > 0)
            {
                // Each repeated ID is listed once, for example IDs A, A, B give "Duplicate IDs
                // found: A".
                issues.Add($"Duplicate IDs found: {string.Join(", ", duplicateIds)}");
            }

            // Check for empty names
            var emptyNames = collection
                .Where(x => string.IsNullOrWhiteSpace(x.Name))
                .Select(x => x.Id)
                .ToList();

            if (emptyNames.Count > 0)
            {
                issues.Add($"Entities with empty names found (IDs): {string.Join(", ", emptyNames)}");
            }

            // Check for empty GUIDs
            var emptyGuids = collection
                .Where(x => x.Id == Guid.Empty)
                .ToList();

            if (emptyGuids.Count > 0)
            {
                // Only the count is reported, since every listed ID would be the same empty value.
                issues.Add($"Entities with empty GUIDs found: {emptyGuids.Count} items");
            }

            return issues;
        }
    }
}
