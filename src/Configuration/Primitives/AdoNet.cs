/*
 * String extension helpers that turn a name or SQL text into ADO.NET parameter and command
 * configurations. The parameter helpers set AllowNull to false or true and default the direction
 * to Input when none is given. The command helpers set the command type to Text for SQL or to
 * StoredProcedure for a procedure name, and copy the given parameters into a list.
 */
using System.Data;
using System.Linq;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Primitives {
    public static class AdoNet {
        public static AdoParameter NotNullParameter(this string name, DbType type, ParameterDirection direction) {
            // string.IsNullOrEmpty means an empty name is refused as well, still with an
            // ArgumentNullException.
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentNullException("name");
            return new AdoParameter {
                AllowNull = false,
                DbType = type,
                Direction = direction,
                Name = name 
            };
        }
        /// <summary>
        /// Shorthand for an input parameter: "Id".NotNullParameter(DbType.Int32) yields Name Id,
        /// DbType Int32, Direction Input and AllowNull false.
        /// </summary>
        public static AdoParameter NotNullParameter(this string name, DbType type) {
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentNullException("name");
            return name.NotNullParameter(type, ParameterDirection.Input);
        }
        public static AdoParameter NullableParameter(this string name, DbType type, ParameterDirection direction) {
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentNullException("name");
            return new AdoParameter {
                AllowNull = true,
                DbType = type,
                Direction = direction,
                Name = name
            };
        }
        public static AdoParameter NullableParameter(this string name, DbType type) {
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentNullException("name");
            return name.NullableParameter(type, ParameterDirection.Input);
        }

        /// <summary>
        /// The parameters array is copied with ToList, so changing the array afterwards does not
        /// change the configuration.
        /// </summary>
        public static AdoCommandConfiguration SqlCommand(this string sql, params AdoParameter[] parameters) {
            if (string.IsNullOrEmpty(sql))
                throw new System.ArgumentNullException("sql");
            if(parameters == null)
                throw new System.ArgumentNullException("parameters");
            return new AdoCommandConfiguration {
                CommandType = CommandType.Text,
                Sql = sql,
                Parameters = parameters.ToList()
            };
        }
        /// <summary>
        /// Overload for SQL with no parameters; Parameters is set to an empty sequence rather than
        /// null.
        /// </summary>
        public static AdoCommandConfiguration SqlCommand(this string sql) {
            if (string.IsNullOrEmpty(sql))
                throw new System.ArgumentNullException("sql");
            return new AdoCommandConfiguration {
                CommandType = CommandType.Text,
                Sql = sql,
                Parameters = Enumerable.Empty<AdoParameter>()
            };
        }
        /// <summary>
        /// Unlike the SQL helpers this is a plain static method, called as AdoNet.SpCommand(name,
        /// ...), and the procedure name is stored in Sql.
        /// </summary>
        public static AdoCommandConfiguration SpCommand(string storedProcedureName, params AdoParameter[] parameters) {
            if (string.IsNullOrEmpty(storedProcedureName))
                throw new System.ArgumentNullException("storedProcedureName");
            if (parameters == null)
                throw new System.ArgumentNullException("parameters");

            return new AdoCommandConfiguration {
                CommandType = CommandType.StoredProcedure,
                Sql = storedProcedureName,
                Parameters = parameters == null ?  Enumerable.Empty<AdoParameter>() : parameters.ToList()
            };
        }
    }
}
