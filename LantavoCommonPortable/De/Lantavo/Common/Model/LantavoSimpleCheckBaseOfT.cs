/*
 * Adds a data value and a delegate that evaluates it to the check base, plus the concrete result
 * text and result information. Update runs Function on Data and stores the outcome in ResultBase,
 * which the base class turns into Result. This override of This_PropertyChanged then rebuilds the
 * text and looks up ResultInformation when Result changes, and rebuilds the text when ElementName
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.ComponentModel;

namespace De.Lantavo.Common.Model
{
    public abstract class LantavoSimpleCheckBase<T> : LantavoSimpleCheckBase
    {
        #region properties

        /// <summary>
        /// Must be set before Update is called.
        /// </summary>
        public Func<T, LantavoSimpleCheckResult> Function { get; set; }

        public T Data { get; set; }

        #endregion

        #region constructor
        
        protected LantavoSimpleCheckBase(
            string displayName,
            string localizationKey,
            Dictionary<LantavoSimpleCheckResult, LantavoSimpleCheckResultInformation> simpleCheckResultInfoDictionary,
            bool updateResultStringAutoOn)
            : base(
            displayName,
            localizationKey,
            simpleCheckResultInfoDictionary,
            updateResultStringAutoOn)
		{
		}
        
        #endregion

        #region methods

        public void Update()
        {
            if (Function == null) { throw new InvalidOperationException("No delegate defined!"); }
            ResultBase = Function.Invoke(Data);
            // Data may have changed while Result stayed the same, so rebuild the text here too.
            UpdateResultString(false);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected override void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Base handling runs first, so for "ResultBase" the nested "Result" notification
                // has already rebuilt text and information before this switch sees the outer name.
                base.This_PropertyChanged(sender, e);

                switch (e.PropertyName)
                {
                    case "Result":
                        {
                            UpdateResultString(false);

                            UpdateResultInformation();
                        }
                        break;
                    case "ElementName":
                        {
                            UpdateResultString(false);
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

        protected override void UpdateResultString(bool enforceUpdate)
        {
            if (UpdateResultStringAutoOn | enforceUpdate)
            {
                string format;
                switch (Result)
                {
                    case LantavoSimpleCheckResult.Ok:
                        {
                            format = "OK: {0}: {1}";
                        }
                        break;
                    case LantavoSimpleCheckResult.Info:
                        {
                            format = "Ignored: {0}: {1}";
                        }
                        break;
                    case LantavoSimpleCheckResult.Warning:
                        {
                            // Warning and Error also show the data after a dash; Ok and Info show
                            // only the element and check names.
                            format = "Warning: {0}: {1}-{3}";
                        }
                        break;
                    case LantavoSimpleCheckResult.Error:
                        {
                            format = "Error: {0}: {1}-{3}";
                        }
                        break;
                    default:
                        {
                            // An unlisted Result yields the empty string rather than null, so it
                            // is not rebuilt on every read.
                            format = null;
                        }
                        break;
                }

                // With ElementName "Page 1", DisplayName "Image clipping", Result Warning and Data
                // text "3", this gives "Warning: Page 1: Image clipping-3". Missing names become
                // "<n.a.>" and null Data becomes " - ".
                ResultString = format != null ? String.Format(CultureInfo.InvariantCulture, format, ElementName ?? "<n.a.>", DisplayName ?? "<n.a.>", Result, Data != null ? Data.ToString() : " - ") : String.Empty; // empty data should be caught in Function() !
            }
            else
            {
                // Lazy mode: clearing makes the next read of ResultString rebuild.
                ResultString = null;
            }
        }

        void UpdateResultInformation()
        {
            LantavoSimpleCheckResultInformation resultInfo;
            // A null dictionary, or no entry for the current Result, gives null, and
            // HasResultInformation follows it.
            ResultInformation = ResultInformationDictionary != null ? (ResultInformationDictionary.TryGetValue(Result, out resultInfo) ? resultInfo : null) : null;
            HasResultInformation = (ResultInformation != null);
        }

        #endregion
    }
}
