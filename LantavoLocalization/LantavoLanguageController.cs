/*
 * Provides localized strings for views to bind to, and keeps those bindings current when the
 * culture changes. Each instance registers itself in a static list of weak references. One static
 * handler, subscribed once per process, watches LantavoLocalization for a CurrentCulture change.
 * On such a change it tells every live instance that all of its properties changed. Each string
 * property passes its own name to Get, so adding a text only needs a property whose name matches
 * the resource key.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.Localization
{
    /// <summary>
    /// Source of the localized texts the views bind to (<c>{Binding LantavoString_X, Source={StaticResource localization}}</c>).
    /// Each text is the resource of the same key in the current culture; a culture switch refreshes all bindings.
    /// </summary>
    public class LantavoLanguageController : INotifyPropertyChanged
    {
        /// <summary>
        /// Weak references let the static list track every instance without keeping views'
        /// controllers alive after they are discarded; access is locked because instances and the
        /// culture event may come from different threads.
        /// </summary>
        private static readonly List<WeakReference<LantavoLanguageController>> _instances = new List<WeakReference<LantavoLanguageController>>();

        static LantavoLanguageController()
        {
            // Runs once for the type, so there is a single subscription no matter how many
            // controllers exist.
            LantavoLocalization.StaticPropertyChanged += OnStaticPropertyChanged;
        }

        public LantavoLanguageController()
        {
            lock (_instances)
            {
                // Drops entries whose controller was collected, so the list does not grow with
                // each construction.
                _instances.RemoveAll(x => !x.TryGetTarget(out _));
                _instances.Add(new WeakReference<LantavoLanguageController>(this));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static void OnStaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(LantavoLocalization.CurrentCulture))
            {
                return;
            }

            List<LantavoLanguageController> controllers;
            lock (_instances)
            {
                // Takes a snapshot under the lock and raises events outside it, so a handler that
                // creates a new controller does not change the list while it is being walked.
                controllers = _instances.Select(x => x.TryGetTarget(out var c) ? c : null).Where(x => x != null).ToList();
            }

            foreach (var controller in controllers)
            {
                // An empty property name tells WPF bindings that every property changed, so all
                // LantavoString_* bindings read their text again in the new culture.
                controller.PropertyChanged?.Invoke(controller, new PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// CallerMemberName passes the calling property's name, so LantavoString_Gamma looks up the
        /// resource key "LantavoString_Gamma".
        /// </summary>
        private static string Get([CallerMemberName] string resourceKey = null)
        {
            return LantavoLocalization.GetLocalizedString(null, resourceKey, nameof(LantavoLanguageController));
        }

        public string LantavoString_Adaptive2 => Get();
        public string LantavoString_AdaptiveS => Get();
        public string LantavoString_AdaptiveSharpSmooth => Get();
        public string LantavoString_Clipping => Get();
        public string LantavoString_Colorfulness => Get();
        public string LantavoString_Colorfulness2 => Get();
        public string LantavoString_FilterRadius => Get();
        public string LantavoString_Fraction => Get();
        public string LantavoString_FromValue => Get();
        public string LantavoString_Gamma => Get();
        public string LantavoString_High => Get();
        public string LantavoString_Input => Get();
        public string LantavoString_KeepOriginalSaturation => Get();
        public string LantavoString_LevelD => Get();
        public string LantavoString_LevelS => Get();
        public string LantavoString_LimitD => Get();
        public string LantavoString_LimitS => Get();
        public string LantavoString_Low => Get();
        public string LantavoString_NoMode => Get();
        public string LantavoString_Output => Get();
        public string LantavoString_Preview => Get();
        public string LantavoString_ResetGrayCorrectionList => Get();
        public string LantavoString_ResetGrayCorrectionListToolTip => Get();
        public string LantavoString_S => Get();
        public string LantavoString_Sharp => Get();
        public string LantavoString_Smooth => Get();
        public string LantavoString_ToValue => Get();
        public string LantavoString_UseInputSaturationLow => Get();
        public string LantavoString_Value => Get();
        public string LantavoString_X => Get();
        public string LantavoString_Y => Get();
    }
}
