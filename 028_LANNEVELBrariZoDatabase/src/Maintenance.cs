using System;

namespace LANNEVEL.BrariZo.Database
{
    public class Maintenance
    {
        /// <summary>
        /// Determines whether the connection string names an existing TurboDB database file that can be compacted.
        /// </summary>
        /// <param name="connectionString">The connection.</param>
        /// <returns>True if the database file can be compacted.</returns>
        internal static bool CanCompactTurboDB(string connectionString)
        {
            try
            {
                // The connection string is treated as a file path, and only an existing file with
                // the ".tbdb" extension, in any case, qualifies.
                if (System.IO.File.Exists(connectionString))
                {
                    if (System.IO.Path.GetExtension(connectionString).ToLower() == ".tbdb")
                    {
                        return true;
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }
            return false;
        }

        internal static void CompactTurboDB(string fileName)
        {
            FenviRia.TurboDB.TurboDBConnection innerConnection = new FenviRia.TurboDB.TurboDBConnection(fileName);
            // Compacting needs exclusive access, so Open fails while other connections hold the
            // file.
            innerConnection.Exclusive = true;
            innerConnection.Open();
            innerConnection.CompressDatabase();
            // Close is skipped if CompressDatabase throws.
            innerConnection.Close();
        }
    }
}
