/*
 * Base for a single validation check whose visible Result is derived from a raw ResultBase and the
 * Enabled and IgnoreWarning flags. The object subscribes to its own PropertyChanged and reacts in
 * This_PropertyChanged. A change of ResultBase, IgnoreWarning or Enabled recomputes Result, a
 * ResultBase change also recomputes CanIgnoreWarning, and a new Parent refreshes ElementName.
 * ElementName follows the parent collection through a subscription that UpdateParent moves
 * whenever Parent changes. The ResultString text is produced by a subclass's UpdateResultString,
 * either eagerly or lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using De.Lantavo.Common.Model;
using Newtonsoft.Json;
using JsonSerializableAttribute = System.SerializableAttribute;

namespace De.Lantavo.Common.Model
{
    public abstract class LantavoSimpleCheckBase : INotifyPropertyChanged, ILantavoLocalizedDisplayNameReadOnly
    {
        #region fields

        /// <summary>
        /// Changed only through UpdateParent, so the PropertyChanged subscription always matches
        /// it.
        /// </summary>
        LantavoSimpleCheckCollection _parent;

        string _elementName;
        LantavoSimpleCheckResult _result;
        LantavoSimpleCheckResult _resultBase;
        bool _ignoreWarning;
        bool _canIgnoreWarning;
        /// <summary>
        /// Null marks the text as stale; the getter then asks the subclass for a forced rebuild.
        /// </summary>
        string _resultString;
        LantavoSimpleCheckResultInformation _resultInformation;
        bool _hasResultInformation;
        bool _enabled;
        string _resultDataInformation;
        
        #endregion

        #region properties

        /// <summary>
        /// The getter calls this with true and returns whatever was assigned, so an implementation
        /// has to set ResultString when enforceUpdate is true.
        /// </summary>
        protected abstract void UpdateResultString(bool enforceUpdate);

        /// <summary>
        /// Fixed at construction; when false, ResultString changes are not announced.
        /// </summary>
        protected bool UpdateResultStringAutoOn { get; }

        public LantavoSimpleCheckCollection Parent
        {
            get { return _parent; }
            // UpdateParent swaps the subscription, and the resulting "Parent" notification drives
            // UpdateElementName.
            internal set
            {
                if (UpdateParent(value))
                {
                    OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// May be null; the constructor stores it unchecked.
        /// </summary>
        protected Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> ResultInformationDictionary { get; }

        public string DisplayName { get; private set; }

        public string LocalizationKey { get; private set; }

        /// <summary>
        /// Null while the check has no parent.
        /// </summary>
        public object Owner
        {
            get
            {
                return Parent?.Owner;
            }
        }

        public string ElementName
        {
            get
            {
                return _elementName;
            }
            private set
            {
                if (_elementName != value)
                {
                    _elementName = value;
                    OnPropertyChanged("ElementName");
                }
            }
        }

        public LantavoSimpleCheckResult Result
        {
            get
            {
                return _result;
            }
            // Only UpdateResult assigns this; subclasses react to its "Result" notification.
            private set
            {
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged("Result");
                }
            }
        }

        public LantavoSimpleCheckResult ResultBase
        {
            get
            {
                return _resultBase;
            }
            // Input of the update chain: its notification recomputes Result and CanIgnoreWarning.
            set
            {
                if (_resultBase != value)
                {
                    _resultBase = value;
                    OnPropertyChanged("ResultBase");
                }
            }
        }

        public bool IgnoreWarning
        {
            get
            {
                return _ignoreWarning;
            }
            // Only has an effect while ResultBase is Warning; see UpdateResult.
            set
            {
                if (_ignoreWarning != value)
                {
                    _ignoreWarning = value;
                    OnPropertyChanged("IgnoreWarning");
                }
            }
        }

        public bool CanIgnoreWarning
        {
            get
            {
                return _canIgnoreWarning;
            }
            protected set
            {
                if (_canIgnoreWarning != value)
                {
                    _canIgnoreWarning = value;
                    OnPropertyChanged("CanIgnoreWarning");
                }
            }
        }

        public string ResultString
        {
            get
            {
                if (_resultString == null)
                {
                    UpdateResultString(true);
                }
                return _resultString;
            }
            protected set
            {
                if (_resultString != value)
                {
                    _resultString = value;
                    // In lazy mode, changes, including clearing to null, raise no notification.
                    if (UpdateResultStringAutoOn)
                    {
                        OnPropertyChanged("ResultString");
                    }
                }
            }
        }

        public LantavoSimpleCheckResultInformation ResultInformation
        {
            get
            {
                return _resultInformation;
            }
            protected set
            {
                if (_resultInformation != value)
                {
                    _resultInformation = value;
                    OnPropertyChanged("ResultInformation");
                }
            }
        }

        public bool HasResultInformation
        {
            get
            {
                return _hasResultInformation;
            }
            protected set
            {
                if (_hasResultInformation != value)
                {
                    _hasResultInformation = value;
                    OnPropertyChanged("HasResultInformation");
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            // Disabling forces Result to Ok through the "Enabled" notification, whatever
            // ResultBase is.
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        public string ResultDataInformation
        {
            get
            {
                return _resultDataInformation;
            }
            set
            {
                if (_resultDataInformation != value)
                {
                    _resultDataInformation = value;
                    OnPropertyChanged("ResultDataInformation");
                }
            }
        }
        
        #endregion

        #region events
        
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region constructor

        protected LantavoSimpleCheckBase(
            string displayName,
            string localizationKey,
            Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> resultInformationDictionary,
            bool updateResultStringAutoOn)
        {
            DisplayName = displayName;
            LocalizationKey = localizationKey;
            UpdateResultStringAutoOn = updateResultStringAutoOn;
            ResultInformationDictionary = resultInformationDictionary;
            // Because This_PropertyChanged is virtual, this delegate calls a subclass override. It
            // is subscribed before any outside handler, so dependent values are updated before
            // other listeners see a notification.
            PropertyChanged += This_PropertyChanged;
        }
        #endregion

        #region methods
        
        public override string ToString()
        {
            // Reading ResultString may trigger a forced rebuild by the subclass.
            return ResultString;
        }

        /// <summary>
        /// Set the localized display name and its localization key
        /// </summary>
        public void UpdateLocalizedDisplayName(string displayName, string localizationKey)
        {
            // Raises no notification and does not rebuild ResultString, so a cached text keeps the
            // old name until the next rebuild.
            DisplayName = displayName;
            LocalizationKey = localizationKey;
        }

        protected virtual void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Updates below raise notifications that re-enter this method; e.g. for
                // "ResultBase", the nested "Result" notification is handled before
                // UpdateCanIgnoreWarning runs.
                switch (e.PropertyName)
                {
                    case "ResultBase":
                        {
                            UpdateResult();

                            UpdateCanIgnoreWarning();
                        }
                        break;
                    case "IgnoreWarning":
                        {
                            UpdateResult();
                        }
                        break;
                    case "Enabled":
                        {
                            UpdateResult();
                        }
                        break;
                    case "Parent":
                        { 
                            UpdateElementName();
                        }
                        break;
                    default:
                        {
                            // Nop
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                // Traced and swallowed so a failing update never propagates into the setter that
                // raised the notification.
                LantavoTracer.TraceException(exc);
            }
        }

        protected virtual void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only the parent's ElementName is followed; other parent properties are ignored.
                switch (e.PropertyName)
                {
                    case "ElementName":
                        {
                            UpdateElementName();
                        }
                        break;
                    default:
                        {
                            // Nop
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }
        
        void UpdateElementName()
        {
            // Null without a parent; the setter notifies only if the value differs.
            ElementName = Parent?.ElementName;
        }

        bool UpdateParent(LantavoSimpleCheckCollection value)
        {
            // Returns false for the same parent, so there is no resubscription and no "Parent"
            // notification.
            if (_parent != value)
            {
                // unsubscribe from old
                if (_parent != null)
                {
                    _parent.PropertyChanged -= Parent_PropertyChanged;
                }
                _parent = value;
                // subscribe to new
                if (_parent != null)
                {
                    _parent.PropertyChanged += Parent_PropertyChanged;
                }
                return true;
            }
            return false;
        }
        
        void UpdateResult()
        {
            // Disabled gives Ok. When enabled, ResultBase Warning gives Info if IgnoreWarning is
            // set and Warning otherwise, and any other ResultBase passes through; e.g. Error with
            // IgnoreWarning true stays Error.
            Result = Enabled ? (ResultBase == LantavoSimpleCheckResult.Warning ? (IgnoreWarning ? LantavoSimpleCheckResult.Info : ResultBase) : ResultBase) : LantavoSimpleCheckResult.Ok;
        }

        void UpdateCanIgnoreWarning()
        {
            // Only a Warning can be ignored; every other ResultBase gives false.
            CanIgnoreWarning = (ResultBase == LantavoSimpleCheckResult.Warning) ? true : false;
        }

        protected string Dump()
        {
            // Culture-invariant one-line diagnostic; GetType().Name reports the concrete subclass.
            return String.Format(CultureInfo.InvariantCulture,
@"ElementType={0}, ElementName={1}, Result={2}, ResultBase={3}, IgnoreWarning={4}, CanIgnoreWarning={5}, Enabled={6}",
GetType().Name, ElementName, Result, ResultBase, IgnoreWarning, CanIgnoreWarning, Enabled);
        }

        #endregion
    }
}
