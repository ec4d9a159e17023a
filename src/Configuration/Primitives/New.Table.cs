/*
 * Builds a Table schema from a name and a set of columns.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using System.Linq;
	using OverStore.Configuration.TableSchema;

	public static partial class New
	{
		public static class SqlTable
		{
			public static Table CreateTable(string name, params ColumnBase[] columns)
			{
				// An empty name, null or empty columns, or any null column is rejected. The
				// caller's array becomes Columns without being copied.
				if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
				if (columns == null || columns.Length == 0) throw new ArgumentNullException("columns");
				if (columns.Any(c => c == null))
					throw new ArgumentException("Columns should'nt contains values.", "columns");
				return new Table
				       	{
				       		Name = name,
				       		Columns = columns
				       	};
			}
		}
	}
}
