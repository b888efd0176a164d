/*
 * Numeric masked editor tool that applies a shared style, selects its content on keyboard focus
 * and formats numbers with the current localization culture. It follows culture changes only while
 * it is loaded: it subscribes to the static localization event on Loaded and unsubscribes on
 * Unloaded. Minimum and Maximum each edit one bound of the value constraint, and Precision rounds
 * every new value.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;

using Infragistics.Windows.Editors;
using Infragistics.Windows.Ribbon;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoNumericEditor : MaskedEditorTool {
		public bool AutoSelectAll { get; set; }

		public LantavoNumericEditor() {
			String styleKey = "PrinolorXamMaskedEditorStyle";

			// If the style is missing, an error is traced and the editor keeps its default style.
			Style thisStyle = Application.Current.TryFindResource(styleKey) as Style;

			if (thisStyle != null) {
				this.Style = thisStyle;
			} else {
				LantavoTracer.TraceError("No style with key '{0}'.", styleKey);
			}

			this.HorizontalContentAlignment = HorizontalAlignment.Right;
			this.HorizontalAlignment = HorizontalAlignment.Stretch;
			this.VerticalAlignment = VerticalAlignment.Center;

			this.SpinButtonDisplayMode = SpinButtonDisplayMode.MouseOver;
			this.PromptChar = ' ';

			this.AutoSelectAll = true;

			this.InsertMode = true;

			this.InvalidValueBehavior = InvalidValueBehavior.RevertValue;

			this.GotKeyboardFocus += this.Own_GotKeyboardFocus;

			// The static event holds the editor only between Loaded and Unloaded, so an unloaded
			// editor is not kept referenced by it.
			this.Loaded += this.Own_Loaded;
			this.Unloaded += this.Own_Unloaded;
		}

		private void UpdateFormatProvider() {
			this.FormatProvider = LantavoLocalization.CurrentCulture.Culture;
		}

		private void Own_Loaded(Object sender, RoutedEventArgs e) {
			LantavoLocalization.StaticPropertyChanged += this.Localization_StaticPropertyChanged;
			// The culture is applied on every load, which covers changes made while the editor was
			// unloaded.
			this.UpdateFormatProvider();
		}

		private void Own_Unloaded(Object sender, RoutedEventArgs e) {
			LantavoLocalization.StaticPropertyChanged -= this.Localization_StaticPropertyChanged;
		}

		private void Own_GotKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e) {
			if (e == null) {
				return;
			}

			if (this.AutoSelectAll) {
				// Edit mode starts before SelectAll; a NullReferenceException or
				// InvalidOperationException from selecting is traced as a warning and ignored.
				this.StartEditMode();

				try {
					this.SelectAll();
				} catch (Exception exc) when (exc is NullReferenceException || exc is InvalidOperationException) {
					LantavoTracer.TraceWarning("{0}: {1} thrown by XamMaskedEditor.SelectAll method: {2}", this.GetType().Name, exc.GetType().Name, LantavoNewToolsPortable.FlatLine(exc.Message));
				}
			}
		}

		private void Localization_StaticPropertyChanged(Object sender, PropertyChangedEventArgs e) {
			if (e == null) {
				return;
			}

			if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture)) {
				this.UpdateFormatProvider();
			}
		}

		/// <summary>Least value allowed (the constraint's inclusive minimum).</summary>
		public double Minimum {
			// With no constraint or no lower bound, this reports double.MinValue.
			get { return Convert.ToDouble(this.ValueConstraint?.MinInclusive ?? double.MinValue); }
			// A new constraint is built each time and carries over the current upper bound.
			set { this.ValueConstraint = new ValueConstraint { MinInclusive = value, MaxInclusive = this.ValueConstraint?.MaxInclusive }; }
		}

		/// <summary>Greatest value allowed (the constraint's inclusive maximum).</summary>
		public double Maximum {
			get { return Convert.ToDouble(this.ValueConstraint?.MaxInclusive ?? double.MaxValue); }
			set { this.ValueConstraint = new ValueConstraint { MinInclusive = this.ValueConstraint?.MinInclusive, MaxInclusive = value }; }
		}

		private int _precision = -1;

		/// <summary>Number of decimals a value is rounded to; negative keeps all of them.</summary>
		public int Precision {
			get { return _precision; }
			set {
				_precision = value;
				// Removing the handler before adding it keeps a single subscription however often
				// Precision is set; the direct call then rounds the current value at once.
				this.ValueChanged -= this.Own_ValueChangedRound;
				this.ValueChanged += this.Own_ValueChangedRound;
				this.Own_ValueChangedRound(this, null);
			}
		}

		private void Own_ValueChangedRound(Object sender, RoutedPropertyChangedEventArgs<Object> e) {
			// Only double values are rounded. For example, with precision 2 the value 3.14159
			// becomes 3.14, and the ValueChanged this raises finds 3.14 already rounded, so it
			// stops there.
			if (_precision >= 0 && this.Value is double number && Math.Round(number, _precision) != number) {
				this.Value = Math.Round(number, _precision);
			}
		}
	}
}
