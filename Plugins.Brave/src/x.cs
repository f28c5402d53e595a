using System.IO;

// The obfuscator's stream helper that the hidden-string readers call: a pass-through.
internal static class x
{
    public static Stream ga(Stream stream) => stream;
}
