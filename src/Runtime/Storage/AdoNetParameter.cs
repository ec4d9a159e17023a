/*
 * Describes one ADO.NET command parameter: its name, nullability, DbType, direction and an error
 * message. Every instance starts with DbType.Object and Input direction, and the three-argument
 * constructor then overrides the type.
 */
using System;
using System.Data;

namespace OverStore.Runtime.Storage
{
    public sealed class AdoNetParameter
    {
        public AdoNetParameter()
        {
            DataType = DbType.Object;
            Direction = ParameterDirection.Input;
        }

        public AdoNetParameter(string name, Boolean allowNull, DbType dataType) : this()
        {
            // An empty name is rejected the same way as null, and both raise
            // ArgumentNullException.
            if(String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            Name = name;
            AllowNull = allowNull;
            DataType = dataType;
        }

        public String Name { get; set; }
        public Boolean AllowNull { get; set; }
        public DbType DataType { get; set; }
        public ParameterDirection Direction { get; set; }
        public String ErrorMessage { get; set; }
    }
}
