using System;
using System.IO;
using System.Reflection;

#nullable disable
internal class EmbeddedDataReader
{
  public static int GetInt(int index) => EmbeddedDataReader.DataTables.Instance.Ints[index];

  public static long GetLong(int index) => EmbeddedDataReader.DataTables.Instance.Longs[index];

  public static float GetFloat(int index) => EmbeddedDataReader.DataTables.Instance.Floats[index];

  public static double GetDouble(int index) => EmbeddedDataReader.DataTables.Instance.Doubles[index];

  public static Array Deserialize(byte[] data)
  {
    using (Stream serializationStream = x.ga(new MemoryStream(data)))
      return EmbeddedDataReader.DataTables.ReadObject(serializationStream);
  }

  public static string DecodeResourceName()
  {
    char[] charArray = "\x00CF\x00CA\x00D8\x00F3\x00EC".ToCharArray();
    int index = charArray.Length;
    while (--index >= 0)
      charArray[index] = (char) ((uint) charArray[index] ^ 155U);
    return new string(charArray);
  }

  private sealed class DataTables
  {
    private static readonly EmbeddedDataReader.ResourceNameProvider _nameProvider;
    public static readonly EmbeddedDataReader.DataTables Instance;
    internal int[] Ints;
    internal long[] Longs;
    internal float[] Floats;
    internal double[] Doubles;

    static DataTables()
    {
      _nameProvider = new EmbeddedDataReader.ResourceNameProvider(EmbeddedDataReader.DecodeResourceName);
      Instance = new EmbeddedDataReader.DataTables();
    }

    private DataTables()
    {
      Stream manifestResourceStream = x.ga(Assembly.GetExecutingAssembly().GetManifestResourceStream(DataTables._nameProvider.Invoke()));
      this.ReadTables(manifestResourceStream);
    }

    private void ReadTables(Stream stream)
    {
      BinaryReader binaryReader = new BinaryReader(stream);
      int index1 = binaryReader.ReadInt32() ^ 951260985;
      if (index1 > 0)
      {
        this.Ints = new int[index1];
        while (--index1 >= 0)
          this.Ints[index1] = binaryReader.ReadInt32() ^ 1732722919;
      }
      int index2 = binaryReader.ReadInt32() ^ 1095179395;
      if (index2 > 0)
      {
        this.Longs = new long[index2];
        while (--index2 >= 0)
          this.Longs[index2] = binaryReader.ReadInt64() ^ 251744664L;
      }
      int index3 = binaryReader.ReadInt32() ^ 1988071801;
      if (index3 > 0)
      {
        this.Floats = new float[index3];
        while (--index3 >= 0)
          this.Floats[index3] = binaryReader.ReadSingle();
      }
      int index4;
      if ((index4 = binaryReader.ReadInt32() ^ 1173283346) <= 0)
        return;
      this.Doubles = new double[index4];
      while (--index4 >= 0)
        this.Doubles[index4] = binaryReader.ReadDouble();
    }

    internal static Array ReadObject(Stream stream)
    {
      BinaryReader binaryReader = new BinaryReader(stream);
      int length = binaryReader.ReadInt32() ^ 777119112;
      string str = binaryReader.ReadString();
      byte num = binaryReader.ReadByte();
      if (num == (byte) 1)
      {
        byte[] bytes = new byte[length];
        binaryReader.Read(bytes, 0, length);
        return bytes;
      }
      if (num == (byte) 2)
        return binaryReader.ReadChars(length);
      Array instance = Array.CreateInstance(Type.GetType(str, true), length);
      EmbeddedDataReader.DataTables.ReadElements(num, instance, length, binaryReader);
      return instance;
    }

    private static void ReadElements(byte typeCode, Array target, int length, BinaryReader reader)
    {
      for (int index = 0; index < length; ++index)
      {
        object obj = (object) null;
        switch (typeCode)
        {
          case 3:
            obj = (object) reader.ReadBoolean();
            break;
          case 4:
            obj = (object) reader.ReadDouble();
            break;
          case 5:
            obj = (object) reader.ReadInt16();
            break;
          case 6:
            obj = (object) reader.ReadInt32();
            break;
          case 7:
            obj = (object) reader.ReadInt64();
            break;
          case 8:
            obj = (object) reader.ReadSByte();
            break;
          case 9:
            obj = (object) reader.ReadSingle();
            break;
          case 10:
            obj = (object) reader.ReadUInt16();
            break;
          case 11:
            obj = (object) reader.ReadUInt32();
            break;
          case 12:
            obj = (object) reader.ReadUInt64();
            break;
          case 13:
            obj = (object) reader.ReadDecimal();
            break;
          default:
            throw new InvalidOperationException();
        }
        target.SetValue(obj, index);
      }
    }
  }

  private delegate string ResourceNameProvider();
}
