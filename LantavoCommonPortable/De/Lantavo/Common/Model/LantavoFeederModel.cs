/*
 * Models what a printer reports about its feeders: media sizes, the loaded media's id, type and
 * remaining paper, feeder errors and warnings, and whether a feeder is installed. Each reported
 * value derives from LantavoBidiValueBase, whose Set stores a value and raises PropertyChanged
 * only when the value really changes; each value also carries an UpdateMode, which starts as Bidi.
 * LantavoFeeder ties these parts together and checks through MediaSizePossible whether a media
 * size suits its type. LantavoMediaSize.Merge copies another size one property at a time, so
 * listeners see a separate change for each field that differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>Base of the values a printer reports over bidi: change notification and update mode.</summary>
    [DataContract]
    public abstract class LantavoBidiValueBase : INotifyPropertyChanged
    {
        /// <summary>
        /// New values count as coming from the printer until the mode is set otherwise.
        /// </summary>
        private LantavoUpdateMode _updateMode = LantavoUpdateMode.Bidi;

        /// <summary>How the value is kept: from the printer (bidi), or set by the user.</summary>
        [DataMember] public LantavoUpdateMode UpdateMode { get => _updateMode; set => Set(ref _updateMode, value, nameof(UpdateMode)); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool Set<T>(ref T field, T value, string propertyName)
        {
            // Uses the type's default equality, so strings compare by value. The return value
            // tells callers whether anything changed.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    public enum LantavoMediaCutType
    {
        /// <summary>
        /// A new LantavoMediaSize keeps this default. Roll and sheet feeders only reject the
        /// opposite cut type, so an Unknown size passes on both.
        /// </summary>
        Unknown = 0,
        Roll = 1,
        Sheet = 2,
    }

    /// <summary>
    /// A flags enum, so further warnings would combine with PaperLow by bit.
    /// </summary>
    [Flags]
    public enum LantavoFeederWarnings
    {
        None = 0,
        PaperLow = 1,
    }

    /// <summary>A media size a printer knows (or has loaded), in millimeters.</summary>
    [DataContract]
    public class LantavoMediaSize : LantavoBidiValueBase
    {
        /// <summary>
        /// Starts at -1 instead of 0 until an id is assigned.
        /// </summary>
        private int _id = -1;
        private string _displayName;
        private string _printerSpecificId;
        private double _x;
        private double _y;
        private LantavoMediaCutType _cutType;

        [DataMember] public int Id { get => _id; set => Set(ref _id, value, nameof(Id)); }
        [DataMember] public string DisplayName { get => _displayName; set => Set(ref _displayName, value, nameof(DisplayName)); }
        [DataMember] public string PrinterSpecificId { get => _printerSpecificId; set => Set(ref _printerSpecificId, value, nameof(PrinterSpecificId)); }
        /// <summary>Width.</summary>
        [DataMember] public double X { get => _x; set => Set(ref _x, value, nameof(X)); }
        /// <summary>Length (0 for a roll).</summary>
        [DataMember] public double Y { get => _y; set => Set(ref _y, value, nameof(Y)); }
        [DataMember] public LantavoMediaCutType CutType { get => _cutType; set => Set(ref _cutType, value, nameof(CutType)); }

        /// <summary>Takes the values of <paramref name="other"/>.</summary>
        public void Merge(LantavoMediaSize other)
        {
            // A null source leaves this size unchanged. UpdateMode is not copied, so this size
            // keeps its own mode.
            if (other == null) return;
            Id = other.Id;
            DisplayName = other.DisplayName;
            PrinterSpecificId = other.PrinterSpecificId;
            X = other.X;
            Y = other.Y;
            CutType = other.CutType;
        }

        /// <summary>
        /// Without a display name, a size with X 914 and Y 0 prints as "914x0". The numbers use the
        /// current culture, so a fractional width can print with a comma.
        /// </summary>
        public override string ToString() => DisplayName ?? $"{X}x{Y}";
    }

    /// <summary>The id of the loaded media.</summary>
    [DataContract]
    public class LantavoMediaIdBidi : LantavoBidiValueBase
    {
        private string _mediaId;

        [DataMember] public string MediaId { get => _mediaId; set => Set(ref _mediaId, value, nameof(MediaId)); }
    }

    /// <summary>The type of the loaded media as the printer names it.</summary>
    [DataContract]
    public class LantavoMediaTypeBidi : LantavoBidiValueBase
    {
        private string _mediaTypeParameter;
        private string _mediaSubTypeParameter;
        private string _mediaTypeName;
        private string _mediaTypeDisplayName;

        [DataMember] public string MediaTypeParameter { get => _mediaTypeParameter; set => Set(ref _mediaTypeParameter, value, nameof(MediaTypeParameter)); }
        [DataMember] public string MediaSubTypeParameter { get => _mediaSubTypeParameter; set => Set(ref _mediaSubTypeParameter, value, nameof(MediaSubTypeParameter)); }
        [DataMember] public string MediaTypeName { get => _mediaTypeName; set => Set(ref _mediaTypeName, value, nameof(MediaTypeName)); }
        [DataMember] public string MediaTypeDisplayName { get => _mediaTypeDisplayName; set => Set(ref _mediaTypeDisplayName, value, nameof(MediaTypeDisplayName)); }
    }

    /// <summary>The paper left on a feeder.</summary>
    [DataContract]
    public partial class LantavoRemainingPaper : LantavoBidiValueBase
    {
        private double _value;

        [DataMember] public double Value { get => _value; set => Set(ref _value, value, nameof(Value)); }
    }

    /// <summary>The media loaded on a feeder.</summary>
    [DataContract]
    public class LantavoLoadedMedia
    {
        /// <summary>
        /// The parts are created up front, so a newly constructed instance has empty parts to fill,
        /// not null ones.
        /// </summary>
        [DataMember] public LantavoMediaIdBidi MediaIdBidi { get; set; } = new LantavoMediaIdBidi();
        [DataMember] public LantavoMediaTypeBidi MediaTypeBidi { get; set; } = new LantavoMediaTypeBidi();
        [DataMember] public LantavoMediaSize MediaSize { get; set; } = new LantavoMediaSize();
        [DataMember] public LantavoRemainingPaper RemainingPaper { get; set; } = new LantavoRemainingPaper();
    }

    /// <summary>Errors and warnings of a feeder.</summary>
    [DataContract]
    public class LantavoFeederState : LantavoBidiValueBase
    {
        private LantavoFeederErrors _errors;
        private LantavoFeederWarnings _warnings;

        [DataMember] public LantavoFeederErrors Errors { get => _errors; set => Set(ref _errors, value, nameof(Errors)); }
        [DataMember] public LantavoFeederWarnings Warnings { get => _warnings; set => Set(ref _warnings, value, nameof(Warnings)); }
    }

    /// <summary>Whether a feeder is installed.</summary>
    [DataContract]
    public class LantavoFeederInstalled : LantavoBidiValueBase
    {
        private bool _installed;

        [DataMember] public bool Installed { get => _installed; set => Set(ref _installed, value, nameof(Installed)); }
    }

    /// <summary>A feeder (roll or sheet input) of a printer with its loaded media.</summary>
    [DataContract]
    public class LantavoFeeder
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public LantavoFeederType Type { get; set; }
        [DataMember] public LantavoLoadedMedia LoadedMedia { get; set; } = new LantavoLoadedMedia();
        [DataMember] public LantavoFeederState State { get; set; } = new LantavoFeederState();
        [DataMember] public LantavoFeederInstalled Installed { get; set; } = new LantavoFeederInstalled();

        /// <summary>
        /// Whether <paramref name="mediaSize"/> fits this feeder: rolls take roll sizes, sheet feeders
        /// sheet sizes; other feeders take any.
        /// </summary>
        public bool MediaSizePossible(LantavoMediaSize mediaSize)
        {
            // A null size never fits.
            if (mediaSize == null) return false;
            switch (Type)
            {
                case LantavoFeederType.Roll:
                    // Example: on a Roll feeder a Sheet size gives false, while Roll and Unknown
                    // sizes give true. CutSheet is the mirror case.
                    return mediaSize.CutType != LantavoMediaCutType.Sheet;
                case LantavoFeederType.CutSheet:
                    return mediaSize.CutType != LantavoMediaCutType.Roll;
                // Feeder types other than Roll and CutSheet accept any cut type.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Falls back to the type name when no display name is set.
        /// </summary>
        public override string ToString() => DisplayName ?? Type.ToString();
    }
}
