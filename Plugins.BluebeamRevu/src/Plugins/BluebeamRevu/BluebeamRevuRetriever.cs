using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.BluebeamRevu;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.PerProcess)]
public partial class BluebeamRevuRetriever : DocumentRetreiverBase
{
    private readonly Dictionary<int, DateTime> indexModificationDate = [];
    private readonly Dictionary<int, IReadOnlyDictionary<string, DocumentEntry>> setIndexByProductMajorVersion = [];

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        var processName = application.ProcessName;

        if (processName == null)
            return false;

        return processName.IsAnyOfIgnoringCase("Revu", "BluebeamRevu");
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        if (application.ProductMajorPart == null)
            return null;

        try
        {
            var windowTitle = ParseWindowTitle(application.WindowTitle);
            if (windowTitle == null)
                return null;

            EnsureRecentSetIndex(application.ProductMajorPart.Value);
            var matchingEntry =
                setIndexByProductMajorVersion.GetValueOrDefault(application.ProductMajorPart.Value)
                    ?.GetValueOrDefault(windowTitle.TrimEnd('*'));

            if (matchingEntry == null)
            {
                ApplicationLog.WriteInfo($"No known set found for {windowTitle}. Please run a manual rescan in Revu.");
                return null;
            }

            return ToDocumentInfo(matchingEntry);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return null;
        }
    }

    private string? ParseWindowTitle(string title)
    {
        if (string.IsNullOrEmpty(title))
        {
            return null;
        }

        return ParseRegex(RegexFormat) ?? ParseRegex(RegexFormatOlder);

        string? ParseRegex(string pattern)
        {
            Match match;
            try
            {
                match = Regex.Match(title, pattern);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return null;
            }

            if (!match.Success && match.Groups.Count < 2)
                return null;

            return match.Groups
                .Cast<Group>()
                .Skip(1)
                .Select(group => group.ToString().Trim())
                .FirstOrDefault();
        }
    }

    private void EnsureRecentSetIndex(int productMajorPart)
    {
        var indexFile = new FileInfo(GetFileName(productMajorPart));
        if (!indexFile.Exists)
        {
            if (!setIndexByProductMajorVersion.ContainsKey(productMajorPart))
            {
                ApplicationLog.WriteError($"Expected index file at {indexFile.FullName} not found.");
                setIndexByProductMajorVersion.Add(productMajorPart, ReadOnlyDictionary<string, DocumentEntry>.Empty);
            }

            return;
        }

        var alreadyCached = setIndexByProductMajorVersion.GetValueOrDefault(productMajorPart) != null;
        if (alreadyCached && indexFile.LastWriteTimeUtc == indexModificationDate.GetValueOrDefault(productMajorPart))
            return;

        // Keep the latest records for files with duplicates
        setIndexByProductMajorVersion[productMajorPart] = ReadSetIndex(indexFile)
            .Select(setEntry => new { SetName = Path.GetFileNameWithoutExtension(setEntry.FileName), Entry = setEntry })
            .GroupBy(item => item.SetName)
            .Select(group => group.OrderByDescending(item => item.Entry.LastWriteTimeUtc).First())
            .ToDictionary(itm => itm.SetName, itm => itm.Entry);

        indexModificationDate[productMajorPart] = indexFile.LastWriteTimeUtc;
    }

    private DocumentEntry[] ReadSetIndex(FileInfo fileInfo)
    {
        try
        {
            using var stream = fileInfo.OpenRead();
            using var reader = new BinaryReader(stream, Encoding.UTF8);
            return DocumentReader.ReadDocuments(reader);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError($"Failed reading set index at {fileInfo.FullName}.", ex);
            return [];
        }
    }

    private DocumentInfo ToDocumentInfo(DocumentEntry setEntry) => new()
    {
        DocumentGroupName = setEntry.FileName,
        DocumentName = Path.Combine(setEntry.Directory, setEntry.FileName),
        DocumentType = "Revu Set",
    };

    private string GetFileName(int productMajorPart)
    {
        var userAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(Path.Combine(userAppData, $"Bluebeam Software\\Bluebeam Revu\\{productMajorPart}"), "setindex");
    }
}
