using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    /// <summary>One print of a job panel on the roll preview: where it lies on the roll and how large it is (millimeters).</summary>
    public class LantavoRollPreviewObject
    {
        public LantavoRollPreviewObject(LantavoJobPanel jobPanel, LantavoMillimeterPosition printPosition, LantavoMillimeterSize printSize)
        {
            JobPanel = jobPanel;
            PrintPosition = printPosition ?? throw new ArgumentNullException(nameof(printPosition));
            PrintSize = printSize ?? throw new ArgumentNullException(nameof(printSize));
        }

        /// <summary>The panel printed.</summary>
        public LantavoJobPanel JobPanel { get; }

        /// <summary>Left: across the roll, Top: along the roll.</summary>
        public LantavoMillimeterPosition PrintPosition { get; }

        public LantavoMillimeterSize PrintSize { get; }

        /// <summary>Bottom edge along the roll.</summary>
        public double Bottom => PrintPosition.Top + PrintSize.Height;

        public bool ValueEquals(LantavoRollPreviewObject other)
        {
            return other != null && JobPanel == other.JobPanel
                && PrintPosition.Left.Equals(other.PrintPosition.Left) && PrintPosition.Top.Equals(other.PrintPosition.Top)
                && PrintSize.Width.Equals(other.PrintSize.Width) && PrintSize.Height.Equals(other.PrintSize.Height);
        }
    }

    /// <summary>
    /// A piece of the roll preview between two cuts: the prints on it and its size (roll width by
    /// the bottom of its lowest print). Sections the preview keeps are matched by value.
    /// </summary>
    public class LantavoRollPreviewSection : ILantavoValueEquatable<LantavoRollPreviewSection>, INotifyPropertyChanged
    {
        private readonly ObservableCollection<LantavoRollPreviewObject> _rollObjects = new ObservableCollection<LantavoRollPreviewObject>();
        private bool _showCutLine;

        public LantavoRollPreviewSection()
        {
            RollObjects = new ReadOnlyObservableCollection<LantavoRollPreviewObject>(_rollObjects);
        }

        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>A cut follows this section.</summary>
        public bool ShowCutLine
        {
            get => _showCutLine;
            set
            {
                if (_showCutLine != value)
                {
                    _showCutLine = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowCutLine)));
                }
            }
        }

        public ReadOnlyObservableCollection<LantavoRollPreviewObject> RollObjects { get; }

        /// <summary>Width: the roll width; height: the bottom of the lowest print (0 without prints).</summary>
        public LantavoMillimeterSize PrintSize { get; } = new LantavoMillimeterSize(0, 0);

        /// <summary>Takes <paramref name="rollObjects"/> as the prints of this section on a roll of <paramref name="rollWidth"/>.</summary>
        public void UpdateRollObjectsFrom(IEnumerable<LantavoRollPreviewObject> rollObjects, double rollWidth)
        {
            var objects = rollObjects?.Where(x => x != null).ToList() ?? new List<LantavoRollPreviewObject>();

            _rollObjects.Clear();
            foreach (var rollObject in objects)
            {
                _rollObjects.Add(rollObject);
            }

            PrintSize.Width = rollWidth;
            PrintSize.Height = objects.Count == 0 ? 0 : objects.Max(x => x.Bottom);
        }

        public bool ValueEquals(LantavoRollPreviewSection other, bool ignoreId)
        {
            if (other == null || (!ignoreId && Id != other.Id))
            {
                return false;
            }

            return ShowCutLine == other.ShowCutLine
                && PrintSize.Width.Equals(other.PrintSize.Width) && PrintSize.Height.Equals(other.PrintSize.Height)
                && RollObjects.Count == other.RollObjects.Count
                && RollObjects.Zip(other.RollObjects, (x, y) => x.ValueEquals(y)).All(x => x);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
