/*
 * Loads a table of strings from an embedded resource once, on first use, and returns them by
 * integer key. The resource name comes from DecodeString(0), the stream goes through au.mj, and
 * each string is keyed by its byte offset in the stream.
 */
#nullable disable
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringLookup
{
  public static string GetString(int id) => StringLookup.StringTable.Instance.Find(id);

  public static string DecodeString(int key)
  {
    char[] chArray = "\u00019\b\n".ToCharArray();
    int index = chArray.Length;
    while ((index -= 1) >= 0)
      chArray[index] = (char) ((uint) chArray[index] ^ 105U ^ (uint) key);
    return new string(chArray);
  }

  private sealed class StringTable
  {
    private static readonly StringLookup.StringResolver resolver;
    public static readonly StringLookup.StringTable Instance;
    private Dictionary<int, string> strings;

    static StringTable()
    {
      StringLookup.StringTable.resolver = new StringLookup.StringResolver(StringLookup.DecodeString);
      StringLookup.StringTable.Instance = new StringLookup.StringTable();
    }

    private StringTable()
    {
      Stream stream = au.mj(Assembly.GetExecutingAssembly().GetManifestResourceStream(StringLookup.StringTable.resolver(0)));
      long length = stream.Length;
      this.strings = new Dictionary<int, string>();
      BinaryReader binaryReader = new BinaryReader(stream);
      while (stream.Position < length)
        this.strings.Add(((int) stream.Position + 81) ^ 15587, binaryReader.ReadString());
    }

    /// <summary>
    /// An id missing from the table makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public string Find(int id) => this.strings[id];
  }

  private delegate string StringResolver(int key);
}
