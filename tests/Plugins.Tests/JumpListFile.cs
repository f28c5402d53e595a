using System;
using System.IO;
using System.Text;
using OpenMcdf;

namespace Plugins.Tests;

// Writes a jump list's .automaticDestinations-ms file: a compound file whose DestList stream (the version 4
// layout) lists the entries' paths and last-modified times.
public static class JumpListFile
{
    public static string Write(string directory, string appId, params (string Path, DateTimeOffset LastModified)[] entries)
    {
        Directory.CreateDirectory(directory);
        var file = Path.Combine(directory, appId + ".automaticDestinations-ms");
        using var root = RootStorage.Create(file);
        using var writer = new BinaryWriter(root.CreateStream("DestList"));
        writer.Write(4);
        writer.Write(entries.Length);
        writer.Write(new byte[24]);
        foreach (var entry in entries)
        {
            writer.Write(new byte[100]);
            writer.Write(entry.LastModified.ToFileTime());
            writer.Write(-1);
            writer.Write(new byte[16]);
            writer.Write((ushort)entry.Path.Length);
            writer.Write(Encoding.Unicode.GetBytes(entry.Path));
            writer.Write(0);
        }
        return file;
    }
}
