using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace De.Lantavo.Common
{
    /// <summary>Copies the values of another instance into this one.</summary>
    public interface ILantavoUpdateFrom<in T>
    {
        void UpdateFrom(T other);
    }

    /// <summary>Copies the values of another instance, including nested objects, into this one.</summary>
    public interface ILantavoUpdateComplexFrom<in T>
    {
        void UpdateComplexFrom(T other);
    }

    /// <summary>Compares the values (not the reference) of two instances.</summary>
    public interface ILantavoValueEquatable<in T>
    {
        bool ValueEquals(T other, bool ignoreId);
    }

    /// <summary>Makes this instance value-equal to another one.</summary>
    public interface ILantavoValueEqualizable<in T>
    {
        void ValueEqualizeTo(T other, Action<object> actionWhenRemoved);
    }

    /// <summary>A display name with the localization key it came from.</summary>
    public interface ILantavoLocalizedDisplayNameReadOnly
    {
        string DisplayName { get; }
        string LocalizationKey { get; }
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>A node of a tree with a parent and children.</summary>
    public interface ILantavoParentChildren<out TParent, out TChild>
    {
        TParent Parent { get; }
        IEnumerable<TChild> Children { get; }
        int ChildrenCount { get; }
        bool HasChildren { get; }
        bool HasSingleChild { get; }
    }

    /// <summary>A node of the job tree as it is created (job, file, page, area, panel, object).</summary>
    public interface ILantavoJobCreationListItem : ILantavoParentChildren<ILantavoJobCreationListItem, ILantavoJobCreationListItem>, INotifyPropertyChanged
    {
        string DisplayName { get; set; }
    }

    /// <summary>A node of the job subset tree shown in job monitors.</summary>
    public interface ILantavoJobMonitorListItem : ILantavoParentChildren<ILantavoJobMonitorListItem, ILantavoJobMonitorListItem>, ILantavoUnitaryJob
    {
        string DisplayName { get; }
        /// <summary>Progress of the objects below, 0..100; null when there is none to tell.</summary>
        double? UnitaryOverallProgress { get; }
        LantavoCompletedObjects UnitaryCompletedObjects { get; }
    }

    /// <summary>The state of a job or part of it as a job list shows it.</summary>
    public interface ILantavoUnitaryJob : INotifyPropertyChanged
    {
        LantavoProcessingStatuses UnitaryStatus { get; }
        /// <summary>The status to show (<see cref="LantavoJobDefinitionExtensions.DisplayStatus"/>).</summary>
        LantavoProcessingStatuses UnitaryDisplayStatus { get; }
        LantavoWaitingReasons UnitaryWaitingReason { get; }
        LantavoMediaInfoSubset UnitaryMediaInfoSubset { get; }
        LantavoMillimeterSize UnitaryNeededMediaSize { get; }
        LantavoMillimeterSize UnitaryUsedMediaSize { get; }
    }

    /// <summary>How many of the objects below are completed.</summary>
    public class LantavoCompletedObjects
    {
        public LantavoCompletedObjects(int completed, int total)
        {
            Completed = completed;
            Total = total;
        }

        public int Completed { get; }
        public int Total { get; }

        public override string ToString() => Completed + "/" + Total;
    }

    /// <summary>A settings entity of a job definition.</summary>
    public interface ILantavoJobDefinitionEntity : INotifyPropertyChanged
    {
    }

    /// <summary>A settings entity of a job definition that can be copied and compared.</summary>
    public interface ILantavoJobDefinitionEntity<T> : ILantavoJobDefinitionEntity, ILantavoValueEquatable<T>, ILantavoValueEqualizable<T>
    {
    }

    /// <summary>An entry with an id and a tag type.</summary>
    public interface ILantavoIdAndTagType
    {
        int Id { get; }
        LantavoTagType TagType { get; }
    }
}
