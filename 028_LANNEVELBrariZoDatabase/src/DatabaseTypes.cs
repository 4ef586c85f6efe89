/*
 * Holds one query parameter's type, size, scale, precision and value, plus combinable bit flags
 * for transaction options.
 */
using System.Data;

namespace LANNEVEL.BrariZo.Database {
    
    public struct ParameterSettings
    {
        public const int DEFAULT_SIZE = -1;
        public DbType DbType;
        public int Size;
        public int Scale;
        public int Precision;
        public object Value;
    }

    [System.Flags]
    public enum TransactionOptions
    {
        None = 0x00,
        AutoCommit = 0x01,
        Exclusive = 0x02,
    }
}
