/*
 * Turns a window's process name and title into a document by matching regex rules read from two
 * tab-separated rules files, a local one and a common one. GetDocument runs under a lock. It loads
 * the rules lazily, returns an earlier answer from RecentFileCache if one exists, and otherwise
 * tries each rule for the process in order until one yields a non-empty title. When the jump-list
 * retriever is enabled, it may swap the document name for a recent file path. Only the local rules
 * file is watched, and a change clears the rules so the next call reloads both files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(CallOrder = 11, DocumentCacheOption = DocumentCacheOption.None)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string commonRulesDir;
        private readonly string localRulesDir;
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly RecentFileCache recentFileCache;

        /// <summary>
        /// Guards rules, the watcher and the cache, because GetDocument, Dispose and the watcher's
        /// Changed callback can run on different threads.
        /// </summary>
        private readonly object syncLock = new object();
        private CustomTitleFileWatcher watcher;
        private string localRulesFilePath;
        private string commonRulesFilePath;
        /// <summary>
        /// Null means the rules are not loaded yet; RulesFileChanged sets it back to null to force
        /// a reload.
        /// </summary>
        private RuleEntry[] rules;

        private string LocalRulesFilePath
        {
            get
            {
                // The field is assigned before StartWatching so that StartWatching's own read of
                // LocalRulesFilePath sees a non-null value and does not start watching again. The
                // watcher therefore starts only on the first rules load.
                if (localRulesFilePath == null)
                {
                    localRulesFilePath = GetLocalRulesFilePath();
                    StartWatching();
                }
                return localRulesFilePath;
            }
        }

        private string CommonRulesFilePath
        {
            get
            {
                // The common file is not watched, so edits to it are picked up only after the
                // local file changes and the rules are reloaded.
                return commonRulesFilePath ?? (commonRulesFilePath = GetCommonRulesFilePath());
            }
        }

        private RuleEntry[] Rules
        {
            get
            {
                // Local rules come first, so they are tried before common rules for the same
                // process. LoadRulesFromFile never returns null, so once loaded Rules is never
                // null.
                return rules ??
                       (rules = LoadRulesFromFile(LocalRulesFilePath).Union(LoadRulesFromFile(CommonRulesFilePath)).ToArray());
            }
        }

        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this.commonRulesDir = commonRulesDir;
            this.localRulesDir = localRulesDir;
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            recentFileCache = new RecentFileCache();
        }

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(commonRulesDir, Consts.CustomTitleRulesFileName);
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(localRulesDir, Consts.CustomLocalTitleRulesFileName);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (syncLock)
            {
                if (Rules != null)
                {
                    var cachedValue = recentFileCache.GetOrClearFromCache(application);
                    if (cachedValue != null)
                        return cachedValue;

                    // Process names are compared case-insensitively, and rules are tried in file
                    // order.
                    foreach (var rule in Rules.Where(r => string.Equals(application.ProcessName, r.ProcessName, StringComparison.OrdinalIgnoreCase)))
                    {
                        var matchingTitle = "";
                        var matchingDocumentName = "";

                        // With a replacement, every match in the title is rewritten and the text
                        // outside the matches is kept. For example, pattern "(.*) - Editor" with
                        // replacement "$1" turns "a.txt - Editor" into "a.txt". The rule is
                        // skipped if nothing matches.
                        if (rule.TitleReplacement != null)
                        {
                            if (!FindReplacedValue(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement, out var titleMatch))
                                continue;
                            matchingTitle = titleMatch;
                        }
                        else
                        {
                            // Without a replacement, the first capture group whose trimmed text is
                            // non-empty becomes the title. If there is no match or no group, the
                            // title stays empty and the check below moves on to the next rule.
                            var match = Regex.Match(application.WindowTitle, rule.TitlePattern);
                            if (match.Success && match.Groups.Count >= 2)
                            {
                                for (int i = 1; i < match.Groups.Count; i++)
                                {
                                    matchingTitle = match.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(matchingTitle))
                                        break;
                                }
                            }
                        }

                        // A document replacement that finds no match skips the whole rule, even
                        // when the title already matched.
                        if (rule.DocumentPattern != null)
                        {
                            if (rule.DocumentReplacement != null)
                            {
                                if (!FindReplacedValue(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement, out var documentMatch))
                                    continue;
                                matchingDocumentName = documentMatch;
                            }
                            else
                            {
                                var match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
                                if (match.Success && match.Groups.Count >= 2)
                                {
                                    for (int i = 1; i < match.Groups.Count; i++)
                                    {
                                        matchingDocumentName = match.Groups[i].ToString().Trim();
                                        if (!string.IsNullOrEmpty(matchingDocumentName))
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no document pattern, the document name is the same as the
                            // title.
                            matchingDocumentName = matchingTitle;
                        }

                        // Only a non-empty title produces a result; otherwise the next matching
                        // rule is tried.
                        if (!string.IsNullOrEmpty(matchingTitle))
                        {
                            string jumpListPath = null;
                            DocumentInfo result;
                            if (jumpListRecentFileRetriever.IsEnabled)
                            {
                                var jumpListResult = jumpListRecentFileRetriever.GetRecentFilePathDocument(matchingTitle, application.ProcessId.Value);
                                jumpListPath = jumpListResult.Path;
                                bool isFinal = jumpListResult.IsFinal;

                                // A path found in the jump list takes the place of the regex
                                // document name.
                                result = new DocumentInfo
                                {
                                    DocumentGroupName = matchingTitle,
                                    DocumentName = jumpListPath ?? matchingDocumentName,
                                    DocumentType = Strings.Document
                                };

                                // The result is cached only when the jump-list answer is final,
                                // and not when no path was found while
                                // CheckJumpListFileRetryExceeded(true) returns false. An uncached
                                // result is still returned, and the next call asks the jump list
                                // again.
                                if (isFinal &&
                                    !(jumpListPath == null && !recentFileCache.CheckJumpListFileRetryExceeded(true)))
                                {
                                    recentFileCache.Cache(application, result);
                                }
                            }
                            else
                            {
                                result = new DocumentInfo
                                {
                                    DocumentGroupName = matchingTitle,
                                    DocumentName = matchingDocumentName,
                                    DocumentType = Strings.Document
                                };
                                // Without jump lists, every result is cached straight away.
                                recentFileCache.Cache(application, result);
                            }

                            return result;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Uses a match evaluator only to count matches, because Regex.Replace alone cannot report
        /// whether anything matched. Result expands references such as $1 for each match, and value
        /// holds the whole title after all the replacements.
        /// </summary>
        private bool FindReplacedValue(string title, string regexPattern, string replacePattern, out string value)
        {
            int matchCount = 0;

            value = Regex.Replace(title, regexPattern, (match) =>
            {
                matchCount++;
                return match.Result(replacePattern);
            });

            return matchCount > 0;
        }

        public void Dispose()
        {
            // Locked so that stopping the watcher cannot interleave with GetDocument starting one.
            lock (syncLock)
            {
                StopWatching();
            }
        }

        private void StartWatching()
        {
            try
            {
                // Stops any existing watcher first, so there is never more than one subscription
                // to Changed.
                StopWatching();

                watcher = new CustomTitleFileWatcher(LocalRulesFilePath);
                watcher.Changed += RulesFileChanged;
                watcher.Start();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so rules still load and apply; they just won't reload
                // on a file change.
                ApplicationLog.WriteError(ex);
            }
        }

        private void StopWatching()
        {
            if (watcher != null)
            {
                watcher.Changed -= RulesFileChanged;
                watcher.Stop();
                watcher = null;
            }
        }

        private void RulesFileChanged(object sender, EventArgs e)
        {
            lock (syncLock)
            {
                // Only the rules are cleared. The path and the watcher stay as they are, so the
                // next GetDocument reloads both files without restarting the watcher.
                rules = null;
            }
        }

        /// <summary>
        /// A missing file leaves the text empty and gives no rules, and any exception is logged and
        /// also gives an empty array. Lines are split on Environment.NewLine, and lines starting
        /// with "#" are skipped. A line needs a tab after at least one character, so an empty
        /// process name is rejected. The columns are process, title pattern, document pattern,
        /// title replacement and document replacement. For example, "notepad\t(.*) - Notepad" gives
        /// ProcessName "notepad", that TitlePattern, and null for the other three.
        /// </summary>
        private static RuleEntry[] LoadRulesFromFile(string filePath)
        {
            try
            {
                var text = "";
                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(filePath))
                    {
                        text = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                    }
                });
                var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                return lines
                    .Where(x => false == x.StartsWith("#") && x.IndexOfAny(new[] { '\t' }) > 0)
                    .Select(l => l.Split(new[] { '\t' }, StringSplitOptions.None))
                    .Select(l => new RuleEntry
                    {
                        ProcessName = l[0].Trim(),
                        TitlePattern = l[1].Trim(),
                        TitleReplacement = GetTrimmedPart(l, 3),
                        DocumentPattern = GetTrimmedPart(l, 2),
                        DocumentReplacement = GetTrimmedPart(l, 4)
                    })
                    .ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            return new RuleEntry[0];
        }

        /// <summary>
        /// Returns null for a column that is absent or holds only whitespace, so an empty column
        /// counts the same as a missing one. For example, "a\tb\t\tc" gives a null DocumentPattern
        /// and "c" as TitleReplacement.
        /// </summary>
        internal static string GetTrimmedPart(string[] array, int arrayIndex)
        {
            if (array.Length <= arrayIndex)
                return null;

            var item = array[arrayIndex]?.Trim();
            if (item == null || string.IsNullOrEmpty(item))
                return null;

            return item;
        }

        /// <summary>
        /// Defines no equality, so the Union in Rules compares entries by reference, and identical
        /// lines from both files are all kept.
        /// </summary>
        private class RuleEntry
        {
            public string ProcessName { get; set; }
            public string TitlePattern { get; set; }
            public string DocumentPattern { get; set; }
            public string TitleReplacement { get; set; }
            public string DocumentReplacement { get; set; }
        }
    }
}
