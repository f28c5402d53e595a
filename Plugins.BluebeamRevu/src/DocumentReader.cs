using System;
using System.IO;
using System.Linq;

/// <summary>
/// Parses BluebeamRevu binary set index files.
/// </summary>
internal static class DocumentReader
{
    public static DocumentEntry[] ReadDocuments(BinaryReader reader)
    {
        var recordCount = ReadHeader(reader);
        return Enumerable.Range(1, (int)recordCount)
            .Select(_ =>
            {
                reader.ReadInt64();

                reader.ReadBoolean();

                return ReadRecord(reader);
            })
            .ToArray();
    }

    private static DocumentEntry ReadRecord(BinaryReader reader)
    {
        var directory = reader.ReadString();
        var fileName = reader.ReadString();

        var lastWriteTimeUtc = new DateTime(reader.ReadInt64());

        var version = reader.ReadInt32();

        var title = reader.ReadString();

        var author = reader.ReadString().Trim();

        return new DocumentEntry(directory, fileName, lastWriteTimeUtc, version, title, author);
    }

    private static uint ReadHeader(BinaryReader reader)
    {
        reader.ReadUInt32();
        reader.ReadInt64();
        return reader.ReadUInt32();
    }
}
