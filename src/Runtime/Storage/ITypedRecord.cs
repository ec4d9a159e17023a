/*
 * Extends IRecord with accessors that return the value stored under a name as a specific type.
 * Each value-type accessor is paired with an N-prefixed one that returns the nullable form.
 */
namespace OverStore.Runtime.Storage
{
    public interface ITypedRecord : IRecord
    {
        bool Boolean      ( string name );
        bool? NBoolean    ( string name );
        byte Byte         ( string name );
        byte? NByte       ( string name );
        /// <summary>
        /// Returns byte[], a reference type, so it has no nullable partner.
        /// </summary>
        byte[] AByte      ( string name );
        char Char         ( string name );
        char? NChar       ( string name );
        System.DateTime DateTime ( string name );
        System.DateTime? NDateTime( string name );
        decimal Decimal   ( string name );
        decimal? NDecimal ( string name );
        double Double     ( string name );
        double? NDouble   ( string name );
        /// <summary>
        /// Named after System.Single, which is the type behind float.
        /// </summary>
        float Single      ( string name );
        float? NSingle    ( string name );
        System.Guid Guid  ( string name );
        System.Guid? NGuid( string name );
        int Int32         ( string name );
        int? NInt32       ( string name );
        long Int64        ( string name );
        long? NInt64      ( string name );
        string String     ( string name );
        /// <summary>
        /// Returns the named value as object rather than as a specific type.
        /// </summary>
        object Value      ( string name );

        /// <summary>
        /// Reports whether a value exists under the name, so callers can check before using an
        /// accessor.
        /// </summary>
        bool ContainsName(string name);
    }
}
