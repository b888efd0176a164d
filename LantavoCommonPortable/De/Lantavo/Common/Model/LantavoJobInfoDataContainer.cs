using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The figures the job information shows for a group of pages (colour, monochrome, all, or the
    /// pages of one media): page count, pages per output size, printing length and area and whether
    /// they are only estimated.
    /// </summary>
    public class LantavoJobInfoDataContainer : INotifyPropertyChanged
    {
        private bool _isColor;
        private LantavoMediaInfoSubset _media;
        private int _numberOfPages;
        private double _printingLength;
        private double _printingArea;
        private bool _printingLengthUnsure;
        private bool _printingAreaUnsure;
        private bool _maximumLengthExceeded;

        /// <summary>The group holds the colour pages (false: the monochrome pages).</summary>
        public bool IsColor { get => _isColor; set => Set(ref _isColor, value, nameof(IsColor)); }

        /// <summary>The media of the group when the pages are grouped by media.</summary>
        public LantavoMediaInfoSubset Media { get => _media; set => Set(ref _media, value, nameof(Media)); }

        public int NumberOfPages { get => _numberOfPages; set => Set(ref _numberOfPages, value, nameof(NumberOfPages)); }

        /// <summary>Printing length in millimeters.</summary>
        public double PrintingLength { get => _printingLength; set => Set(ref _printingLength, value, nameof(PrintingLength)); }

        /// <summary>Printing area in square millimeters.</summary>
        public double PrintingArea { get => _printingArea; set => Set(ref _printingArea, value, nameof(PrintingArea)); }

        /// <summary>The length is an estimate (pages are nested on a roll not known yet).</summary>
        public bool PrintingLengthUnsure { get => _printingLengthUnsure; set => Set(ref _printingLengthUnsure, value, nameof(PrintingLengthUnsure)); }

        /// <summary>The area is an estimate (pages without a fixed roll or not printable).</summary>
        public bool PrintingAreaUnsure { get => _printingAreaUnsure; set => Set(ref _printingAreaUnsure, value, nameof(PrintingAreaUnsure)); }

        /// <summary>A panel is longer than the printer can print.</summary>
        public bool MaximumLengthExceeded { get => _maximumLengthExceeded; set => Set(ref _maximumLengthExceeded, value, nameof(MaximumLengthExceeded)); }

        /// <summary>Output page sizes with the number of prints of each.</summary>
        public LantavoObservableCollection<Tuple<LantavoPageSizeHelper, int>> PagesBySize { get; } = new LantavoObservableCollection<Tuple<LantavoPageSizeHelper, int>>();

        /// <summary>Resets the figures; what the group is (<see cref="IsColor"/>, <see cref="Media"/>) stays.</summary>
        public void Clear()
        {
            NumberOfPages = 0;
            PrintingLength = 0;
            PrintingArea = 0;
            PrintingLengthUnsure = false;
            PrintingAreaUnsure = false;
            MaximumLengthExceeded = false;
            PagesBySize.Clear();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
