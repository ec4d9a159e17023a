/*
 * Builds table-based command-set configurations, either from a Table schema or from the public
 * contract of an instance type, which is turned into a table by a name and an identifier column.
 * Each result carries the performDeleteAsUpdate flag. FromSqlTable fixes the SQL formatting to the
 * SqlServer options.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using OverStore.Configuration.PublicContract;
	using OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet;
	using OverStore.Configuration.TableSchema;

	public static partial class New
	{
		public static class CommandSet
		{

			public static TableCommandSetConfiguration FromPublicContract<TInstance>(
				string identifierName, bool performDeleteAsUpdate)
			{
				// For a generic type, Type.Name carries an arity suffix (for example List`1), and
				// that name is used as the table name below. This check throws before the contract
				// is read.
				if (typeof (TInstance).IsGenericType)
					throw new
						InvalidOperationException(
						string.Format("Can't create command set using public contract of generic type {0}.", typeof (TInstance)));

				Contract publicContract = TypeContract.GetPublicContract(typeof (TInstance));

				Table table = publicContract.CreateTable(typeof (TInstance).Name, identifierName);
				return new TableCommandSetConfiguration
				       	{
				       		PerformDeleteAsUpdate = performDeleteAsUpdate,
				       		TableSchema = table
				       	};
			}

			public static TableCommandSetConfiguration FromPublicContract<TInstance>(
				string tableName, string primaryKey, bool performDeleteAsUpdate)
			{
				// tableName must be non-empty, while primaryKey only has to be non-null. There is
				// no generic-type check here, because the table name comes from the caller and not
				// from Type.Name.
				if (string.IsNullOrEmpty(tableName)) throw new ArgumentNullException("tableName");
				if (primaryKey == null) throw new ArgumentNullException("primaryKey");
				
				Contract publicContract = TypeContract.GetPublicContract(typeof (TInstance));

				Table table = publicContract.CreateTable(tableName, primaryKey);
				return new TableCommandSetConfiguration
				       	{
				       		PerformDeleteAsUpdate = performDeleteAsUpdate,
				       		TableSchema = table
				       	};
			}

			public static ICommandSetConfiguration FromTable(Table table, SqlFormattingOptions options, bool performDeleteAsUpdate)
			{
				if (table == null) throw new ArgumentNullException("table");
				if (options == null) throw new ArgumentNullException("options");
				return new TableCommandSetConfiguration
				       	{
				       		PerformDeleteAsUpdate = performDeleteAsUpdate,
				       		SqlFormattingOptions = options,
				       		TableSchema = table,
				       	};
			}

			public static ICommandSetConfiguration FromSqlTable(Table table, bool performDeleteAsUpdate)
			{
				if (table == null) throw new ArgumentNullException("table");
				// Delegates to FromTable with SqlFormattingOptions.SqlServer, so the caller never
				// supplies formatting options.
				return FromTable(table, SqlFormattingOptions.SqlServer, performDeleteAsUpdate);
			}
		}
	}
}
