using System.IO;

// The obfuscator's stream helper that the hidden-string reader calls: a pass-through.
internal static class au
{
    public static Stream mj(Stream stream) => stream;
}
