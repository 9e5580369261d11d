// Stand-in for UnityEngine.Localization.Tables (Unity's Localization package): the references naming a string table and an entry in it.
namespace UnityEngine.Localization.Tables
{
    /// <summary>Names a string table by its collection name.</summary>
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }

        public static implicit operator TableReference(string tableCollectionName) =>
            new TableReference { TableCollectionName = tableCollectionName };

        public override string ToString() => TableCollectionName ?? "";
    }

    /// <summary>Names an entry of a string table by its key.</summary>
    public struct TableEntryReference
    {
        public string Key { get; private set; }

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };

        public static implicit operator string(TableEntryReference entry) => entry.Key;

        public override string ToString() => Key ?? "";
    }
}
