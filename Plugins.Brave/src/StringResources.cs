using System.Collections.Generic;
using System.IO;
using System.Reflection;

#nullable disable
internal sealed class StringResources
{
  public static string GetString(int id)
  {
    return StringResources.StringTable.Instance.Get(id);
  }

  public static string Decrypt(int key)
  {
    char[] charArray = "\u001112\r:".ToCharArray();
    int index = charArray.Length;
    while (--index >= 0)
      charArray[index] = (char) ((uint) charArray[index] ^ 88U ^ (uint) key);
    return new string(charArray);
  }

  private sealed class StringTable
  {
    private static readonly StringResources.StringDecryptor _decryptor;
    public static readonly StringResources.StringTable Instance;
    private Dictionary<int, string> _strings;

    static StringTable()
    {
      _decryptor = new StringResources.StringDecryptor(StringResources.Decrypt);
      Instance = new StringResources.StringTable();
    }

    private StringTable()
    {
      Stream manifestResourceStream = x.ga(Assembly.GetExecutingAssembly().GetManifestResourceStream(StringTable._decryptor.Invoke(0)));
      long length = manifestResourceStream.Length;
      this._strings = new Dictionary<int, string>();
      BinaryReader binaryReader = new BinaryReader(manifestResourceStream);
      while (manifestResourceStream.Position < length)
        this._strings.Add(((int) manifestResourceStream.Position + 19) ^ 6689, binaryReader.ReadString());
    }

    public string Get(int id) => this._strings[id];
  }

  private delegate string StringDecryptor(int p0);
}
