// Stand-in of the host's window tracker types: what a document retriever or a status provider is given and gives.
using System;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public class ApplicationInfo
    {
        public IntPtr WindowHandle { get; set; }
        public string WindowTitle { get; set; }
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public class DocumentInfo
    {
        public string DocumentGroupName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
    }

    public enum DocumentCacheOption
    {
        None,
        EveryTransition,
        PerApplication,
        PerProcess,
        StrictIdentity
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }

    public interface IDocumentRetreiver
    {
        DocumentInfo? GetDocument(ApplicationInfo application);
    }

    public interface IApplicationStatusProvider
    {
        ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking.ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
    }

    // A document found for an application, kept while it is up to date and the application matches by the option.
    public class DocumentCache(ApplicationInfo application, DocumentInfo document, DocumentCacheOption option)
    {
        private static readonly TimeSpan TimeToLive = TimeSpan.FromMinutes(5);
        private readonly DateTime _created = DateTime.UtcNow;

        public DocumentInfo Document => document;

        public bool IsUpToDate() => DateTime.UtcNow - _created < TimeToLive;

        public bool IsMatch(ApplicationInfo other) => option switch
        {
            DocumentCacheOption.PerApplication => string.Equals(other.ProcessName, application.ProcessName, StringComparison.OrdinalIgnoreCase),
            DocumentCacheOption.PerProcess => other.ProcessId == application.ProcessId,
            DocumentCacheOption.StrictIdentity => other.ProcessId == application.ProcessId
                                                  && other.WindowHandle == application.WindowHandle
                                                  && other.WindowTitle == application.WindowTitle,
            _ => false
        };
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo? GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo? GetDocumentInfo(ApplicationInfo application);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    using System;

    public enum ApplicationStatus
    {
        Normal,
        Alternate
    }

    public enum ApplicationStatusCacheOption
    {
        None,
        EndTransition
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }
}
