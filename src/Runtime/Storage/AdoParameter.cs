/*
 * Describes one ADO.NET-style parameter by name, nullability, DbType and direction, with
 * DbType.Object and Input as defaults.
 */
using System;
using System.Data;

namespace OverStore.Runtime.Storage
{
    public sealed class AdoParameter
    {
        public AdoParameter()
        {
            DbType = DbType.Object;
            Direction = ParameterDirection.Input;
        }
        /// <summary>
        /// Chains to the parameterless constructor so Direction starts as Input; a null or empty
        /// name throws ArgumentNullException.
        /// </summary>
        public AdoParameter(string name, bool allowNull, DbType type) : this()
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            Name = name;
            AllowNull = allowNull;
            DbType = type;
        }

        public string Name { get; set; }
        public bool AllowNull { get; set; }

        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; }

    }
}
