namespace OverStore.Sql.TableSchema
{
    /// <summary>
    /// Describes a primary key column. The key's value before a change is passed under
    /// OriginalIdentifierName, and a generated value is read back under NewIdentifierName.
    /// </summary>
    public abstract class KeyBase : ColumnBase
    {
        private string _OriginalIdentifierName;
        private string _NewIdentifierName;

        public override ColumnType ColumnType
        {
            get { return ColumnType.PrimaryKey; }
        }

        /// <summary>
        /// A mutable key is written by UPDATE; an immutable one only identifies the row.
        /// </summary>
        public bool IsMutable { get; set; }

        public bool IsDatabaseGenerated { get; set; }

        /// <summary>
        /// Defaults to "orig__" followed by Name.
        /// </summary>
        public string OriginalIdentifierName
        {
            get { return _OriginalIdentifierName ?? "orig__" + Name; }
            set { _OriginalIdentifierName = value; }
        }

        /// <summary>
        /// Defaults to "new__" followed by Name.
        /// </summary>
        public string NewIdentifierName
        {
            get { return _NewIdentifierName ?? "new__" + Name; }
            set { _NewIdentifierName = value; }
        }

        /// <summary>
        /// Name of the identity source; null means the table itself.
        /// </summary>
        public string IdentifierGeneratorName { get; set; }
    }
}
