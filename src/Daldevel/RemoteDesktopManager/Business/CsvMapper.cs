/*
 * Turns every row of a Csv into a new T, copying row values into the properties named by the
 * mappings. A null or empty Csv gives an empty array.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CsvMapper
    {
        public static T[] Build<T>(Csv csv, CsvMapping[] mappings) where T : new()
        {
            if (csv == null || csv.Rows.Length == 0)
            {
                return new T[0];
            }

            List<T> objects = new List<T>();

            foreach (var item in csv.Rows)
            {
                T obj = new T();
                ApplyMapping(obj, mappings, item.Values);
                objects.Add(obj);
            }

            return objects.ToArray();
        }

        private static void ApplyMapping<T>(T obj, IEnumerable<CsvMapping> mappings, string[] values)
        {
            foreach (CsvMapping mapping in mappings)
            {
                // A mapping whose ValueIndex is past the end of a short row is skipped, so that
                // property keeps its default value.
                if (values.Length > mapping.ValueIndex)
                {
                    mapping.Apply(obj, values[mapping.ValueIndex]);
                }
            }
        }
    }
}
