using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Common.Model
{
    /// <summary>Result of a validation check. <see cref="Info"/> is a warning the user chose to ignore.</summary>
    public enum LantavoSimpleCheckResult
    {
        NoCheckExecuted = 0,
        Ok = 1,
        Info = 2,
        Warning = 3,
        Error = 4,

        Success = Ok,
    }

    /// <summary>Further information shown with a check result.</summary>
    public class LantavoSimpleCheckResultInformation : ILantavoLocalizedDisplayNameReadOnly
    {
        public LantavoSimpleCheckResultInformation(string displayName, string localizationKey)
        {
            DisplayName = displayName;
            LocalizationKey = localizationKey;
        }

        public string DisplayName { get; }
        public string LocalizationKey { get; }

        public override string ToString() => DisplayName;
    }

    /// <summary>
    /// The checks of one element (e.g. a job page); its result is the worst result of its enabled checks.
    /// </summary>
    public class LantavoSimpleCheckCollection : INotifyPropertyChanged
    {
        private readonly List<LantavoSimpleCheckBase> _checks = new List<LantavoSimpleCheckBase>();
        private string _elementName;

        public LantavoSimpleCheckCollection(object owner, string elementName)
        {
            Owner = owner;
            _elementName = elementName;
        }

        public object Owner { get; }

        public string ElementName
        {
            get => _elementName;
            set { if (_elementName != value) { _elementName = value; OnPropertyChanged(nameof(ElementName)); } }
        }

        public IReadOnlyList<LantavoSimpleCheckBase> Checks => _checks;

        public void Add(LantavoSimpleCheckBase check)
        {
            if (check == null) throw new ArgumentNullException(nameof(check));
            _checks.Add(check);
            check.Parent = this;
        }

        /// <summary>The worst result of the checks; <see cref="LantavoSimpleCheckResult.NoCheckExecuted"/> without checks.</summary>
        public LantavoSimpleCheckResult Result => _checks.Count == 0 ? LantavoSimpleCheckResult.NoCheckExecuted : _checks.Max(c => c.Result);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Checks whether the image is clipped (data: the clipped part in percent).</summary>
    public class LantavoSimpleCheckImageClipping : LantavoSimpleCheckBase<double>
    {
        public LantavoSimpleCheckImageClipping(string displayName, string localizationKey, Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> info, bool updateResultStringAutoOn)
            : base(displayName, localizationKey, info, updateResultStringAutoOn) { }
    }

    /// <summary>Checks whether the page is clipped by the media (data: the clipped part in percent).</summary>
    public class LantavoSimpleCheckPageClipping : LantavoSimpleCheckBase<double>
    {
        public LantavoSimpleCheckPageClipping(string displayName, string localizationKey, Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> info, bool updateResultStringAutoOn)
            : base(displayName, localizationKey, info, updateResultStringAutoOn) { }
    }

    /// <summary>Checks whether the requested paper type is loaded (data: the paper type).</summary>
    public class LantavoSimpleCheckPaperTypeNotLoaded : LantavoSimpleCheckBase<string>
    {
        public LantavoSimpleCheckPaperTypeNotLoaded(string displayName, string localizationKey, Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> info, bool updateResultStringAutoOn)
            : base(displayName, localizationKey, info, updateResultStringAutoOn) { }
    }

    /// <summary>Checks whether the requested roll or sheet size is loaded (data: the size).</summary>
    public class LantavoSimpleCheckPaperRollSheetSizeNotLoaded : LantavoSimpleCheckBase<LantavoMillimeterSize>
    {
        public LantavoSimpleCheckPaperRollSheetSizeNotLoaded(string displayName, string localizationKey, Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> info, bool updateResultStringAutoOn)
            : base(displayName, localizationKey, info, updateResultStringAutoOn) { }
    }

    /// <summary>Checks whether fonts of the file are missing (data: the missing font names).</summary>
    public class LantavoSimpleCheckMissingFonts : LantavoSimpleCheckBase<string>
    {
        public LantavoSimpleCheckMissingFonts(string displayName, string localizationKey, Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> info, bool updateResultStringAutoOn)
            : base(displayName, localizationKey, info, updateResultStringAutoOn) { }
    }

    /// <summary>Checks whether a fixed media is used (data: the media name).</summary>
    public class LantavoSimpleCheckMediaFixed : LantavoSimpleCheckBase<string>
    {
        public LantavoSimpleCheckMediaFixed(string displayName, string localizationKey, Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> info, bool updateResultStringAutoOn)
            : base(displayName, localizationKey, info, updateResultStringAutoOn) { }
    }

    /// <summary>Whether a kind of check (the reference type) is enabled.</summary>
    public abstract class LantavoPreferenceBase : INotifyPropertyChanged, ILantavoLocalizedDisplayNameReadOnly
    {
        private readonly Action<bool> _updateAction;
        private bool _enabled;

        protected LantavoPreferenceBase(Type referenceType, string displayName, string localizationKey, bool enabled, Action<bool> updateAction, bool updateResultStringAutoOn)
        {
            ReferenceType = referenceType ?? throw new ArgumentNullException(nameof(referenceType));
            DisplayName = displayName;
            LocalizationKey = localizationKey;
            _enabled = enabled;
            _updateAction = updateAction;
            UpdateResultStringAutoOn = updateResultStringAutoOn;
        }

        /// <summary>The check type this preference switches.</summary>
        public Type ReferenceType { get; }
        public string DisplayName { get; private set; }
        public string LocalizationKey { get; private set; }
        protected bool UpdateResultStringAutoOn { get; }

        /// <summary>Changing it runs the update action with the new value.</summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                _updateAction?.Invoke(value);
                OnPropertyChanged(nameof(Enabled));
            }
        }

        public void UpdateLocalizedDisplayName(string displayName, string localizationKey)
        {
            DisplayName = displayName;
            LocalizationKey = localizationKey;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", DisplayName ?? "<n.a.>", Enabled ? "On" : "Off");
    }

    /// <summary>The preference of the check type <typeparamref name="T"/>.</summary>
    public class LantavoPreferenceBase<T> : LantavoPreferenceBase where T : LantavoSimpleCheckBase
    {
        public LantavoPreferenceBase(string displayName, string localizationKey, bool enabled, Action<bool> updateAction, bool updateResultStringAutoOn)
            : base(typeof(T), displayName, localizationKey, enabled, updateAction, updateResultStringAutoOn)
        {
        }
    }
}
