using System;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Common.Components
{
    #region Documentation
    /// <summary>
    /// Defines the <see cref="ILantavoFilterChainManager" />
    /// This interface provides public functions to enqueue new calculations.
    /// </summary>
    #endregion Documentation
    public interface ILantavoFilterChainManager
    {
        #region Methods

        #region Documentation
        /// <summary>
        /// Enqueues the color picker calculation
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <param name="rectangle">Is the <see cref="LantavoRelativeRectangle"/>.</param>
        /// <param name="finishCallback">The finish callback.</param>
        #endregion Documentation
        void EnqueueColorPickerCalculation(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle
            , Action<LantavoHistogram, LantavoJobArea> finishCallback);
        #region Documentation
        /// <summary>
        /// Enqueues the LAB color picker calculation
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        /// <param name="rectangle">Is the <see cref="LantavoRelativeRectangle"/>.</param>
        /// <param name="finishCallback">The finish callback.</param>
        #endregion Documentation
        void EnqueueLabColorPickerCalculation(LantavoJobArea jobArea, LantavoPrintQualitySetting printQualitySetting, LantavoRelativeRectangle rectangle
                                                                          , Action<LantavoHistogram, LantavoJobArea> finishCallback);
        #region Documentation
        /// <summary>
        /// Enqueues the adaptive black white point calculation
        /// </summary>
        /// <param name="jobArea">The job area.</param>
        /// <param name="finishCallback">The finish callback.</param>
        #endregion Documentation
        void EnqueueAdaptiveBlackWhitePointCalculation(LantavoJobArea jobArea, Action<LantavoHistogram, LantavoJobArea> finishCallback);
        #endregion Methods
    }
}
