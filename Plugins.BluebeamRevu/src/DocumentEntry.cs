using System;

internal class DocumentEntry
{
    private readonly string directory;

    private readonly string fileName;

    private readonly DateTime lastWriteTimeUtc;

    private readonly int version;

    private readonly string title;

    private readonly string author;

    public string Directory => this.directory;

    public string FileName => this.fileName;

    public DateTime LastWriteTimeUtc => this.lastWriteTimeUtc;

    public int Version => this.version;

    public string Title => this.title;

    public string Author => this.author;

    public DocumentEntry(string directory, string fileName, DateTime lastWriteTimeUtc, int version, string title, string author)
    {
        this.directory = directory;
        this.fileName = fileName;
        this.lastWriteTimeUtc = lastWriteTimeUtc;
        this.version = version;
        this.title = title;
        this.author = author;
    }
}
