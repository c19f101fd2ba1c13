/*
 * Holds one CSV record as a string array. The array is either allocated empty at a fixed column
 * count or is an existing array that the row keeps by reference.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class CsvRow
	{
		private readonly int columnCount;
		private readonly string[] values;

		public CsvRow(int columnCount)
		{
			this.columnCount = columnCount;
            values = new string[columnCount];
		}

        internal CsvRow(string[] values)
		{
			this.values = values;
		}

        public string[] Values
        {
            get
            {
                // With no array, each call returns a fresh array of columnCount, so writes to it
                // are lost.
                if (values == null)
                {
                    return new string[columnCount];
                }

                return values;
            }
        }

		public void SetValue(int idx, string value)
		{
			// Indexes at or past the end, and rows without an array, are ignored rather than
			// throwing.
			if (values == null || idx >= values.Length)
			{
				return;
			}

			values[idx] = value;
		}
	}
}
