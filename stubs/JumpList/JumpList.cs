// Replacement of the JumpList package, which isn't served here: reads a jump list's .automaticDestinations-ms
// file (a compound file whose DestList stream lists the recent entries) through OpenMcdf.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path) => new(path);
    }
}

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            SourceFile = sourceFile;
            AppId = new AppIdInfo(Path.GetFileName(sourceFile).Split('.')[0]);

            using var root = RootStorage.OpenRead(sourceFile);
            using var reader = new BinaryReader(root.OpenStream("DestList"));
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            reader.ReadBytes(24); // pinned entries, last entry id, add and delete actions
            for (var i = 0; i < count; i++)
            {
                reader.ReadBytes(100); // checksum, object ids, host name, entry number, access count
                var lastModified = DateTimeOffset.FromFileTime(reader.ReadInt64());
                reader.ReadBytes(version == 1 ? 4 : 20); // pin status; from version 2 on, access count and more
                var path = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                if (version > 1)
                    reader.ReadInt32();
                DestListEntries.Add(new DestListEntry(path, lastModified));
            }
        }

        public string SourceFile { get; }
        public AppIdInfo AppId { get; }
        public List<DestListEntry> DestListEntries { get; } = new();
    }

    public class AppIdInfo(string appId)
    {
        public string AppId => appId;
    }

    public class DestListEntry(string path, DateTimeOffset lastModified)
    {
        public string Path => path;
        public DateTimeOffset LastModified => lastModified;
    }
}
