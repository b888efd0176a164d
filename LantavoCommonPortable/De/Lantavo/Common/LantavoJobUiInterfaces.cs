using System.ComponentModel;

namespace De.Lantavo.Common
{
    /// <summary>A display name that can be changed (the name of a list entry).</summary>
    public interface ILantavoLocalizedDisplayName
    {
        string DisplayName { get; set; }
    }

    /// <summary>The pages of a job file.</summary>
    public interface ILantavoJobPages
    {
        int Count { get; }
    }

    /// <summary>A file of a job with its pages.</summary>
    public interface ILantavoJobFile
    {
        ILantavoJobPages JobPages { get; }
    }

    /// <summary>A page being processed: its zero-based index within its job file.</summary>
    public interface ILantavoAbstractPageProcessingJob
    {
        int PageIndex { get; }
        ILantavoJobFile JobFile { get; }
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>The status of a job queue as the server reports it.</summary>
    public interface ILantavoJobQueueStatus : INotifyPropertyChanged
    {
        /// <summary>The queue holds more than its quota allows.</summary>
        bool QueueOverQuota { get; }
    }
}
