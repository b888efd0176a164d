using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Infragistics.Windows.Editors;

namespace De.Lantavo.Client.Common.Views
{
	/// <summary>
	/// Specialized editor for <see cref="double"/> constant values, which are displayed by using the <see cref="LantavoConversion"/> and <see cref="LantavoLocalization"/> mechanism.
	/// Example usage in XAML as unitary edit page:
	/// <code>
	///  &lt;k:LantavoEnhancedNumericEditor PrinolorItem="{Binding ItemDescriptor, Mode=OneWay}" PrinolorParameterName="JogDistanceLength" MinValue="{kmvc:ConstantValueBinding Variable=LantavoFeederJogLength.Min, ValueContext=IValueContext, Mode=OneWay}" MaxValue="{kmvc:ConstantValueBinding Variable=LantavoFeederJogLength.Max, ValueContext=IValueContext, Mode=OneWay}" MinMaxDisplay="Both"/&gt;
	///  </code>
	///  Example usage in XAML as DataGrid edit element:
	///  <code>
	///  &lt;k:LantavoEnhancedNumericEditor PrinolorItem="{Binding ., Mode=OneWay}" PrinolorParameterName="{Binding ParameterName, Mode=OneWay}" MinValue="{Binding Min, Mode=OneWay}" MaxValue="{Binding Max, Mode=OneWay}" MinMaxDisplay="Both"/&gt; &lt;!-- JobForExecution, all-in-one DataGrid system -->
	///  </code>
	///	 Example usage in XAML as DataGrid edit element:
	/// <code>
	///  &lt;k:LantavoEnhancedNumericEditor PrinolorItem="{Binding}" PrinolorParameterName="{Binding Descriptor.OptionName}" MinValue="{kmvc:ConstantValueBinding Variable={Binding Descriptor.OptionName, StringFormat={}LantavoSharedOption.{0}.Min}, ValueContext=IValueContext, Mode=OneWay}" MaxValue="{kmvc:ConstantValueBinding Variable={Binding Descriptor.OptionName, StringFormat={}LantavoSharedOption.{0}.Max}, ValueContext=IValueContext, Mode=OneWay}" MinMaxDisplay="Both"/&gt; &lt;!-- PrinolorJobCreator engine jobmodel, detailed and lazy DataGrid system -->
	///  </code>
	/// </summary>
	public abstract class LantavoEnhancedNumericEditor : LantavoNumericEditor
	{
		private readonly bool _reactOnCultureChange;
		private readonly bool _reactOnUnitsChange;

		/// <summary>
		/// Gets the value that specifies the amount that the value will increase or decrease when spinning.
		/// </summary>
		public new object SpinIncrement => base.SpinIncrement;

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoEnhancedNumericEditor"/> class.
		/// </summary>
		/// <param name="reactOnCultureChange">Flag: Reacts on change of culture.</param>
		/// <param name="reactOnUnitsChange">Flag: Reacts on change of units.</param>
		protected LantavoEnhancedNumericEditor(bool reactOnCultureChange, bool reactOnUnitsChange)
		{
			_reactOnCultureChange = reactOnCultureChange;
			_reactOnUnitsChange = reactOnUnitsChange;
			// Null is mapped to "log" so that the editor always starts with a defined spin
			// increment.
			SetSpinIncrement(null);
			// Static subscriptions are added on Loaded and removed on Unloaded, so a static event
			// does not keep an unloaded editor alive. They are added again if the editor loads
			// again.
			Loaded += Own_Loaded;
			Unloaded += Own_Unloaded;
		}

		/// <summary>
		/// Sets the spin increment.
		/// </summary>
		/// <param name="value">Value of spin increment.</param>
		protected void SetSpinIncrement(object value)
		{
			base.SpinIncrement = value ?? "log";
		}

		/// <summary>
		/// Called on change of culture or units, if enabled.
		/// </summary>
		/// <param name="cultureInfo">The actual culture info.</param>
		/// <param name="unitsInfo">The actual units info.</param>
		protected virtual void ReactOnChange(CultureInfo cultureInfo, LantavoUnitsInfo unitsInfo)
		{}

		private void CallReactOnChange() =>
			ReactOnChange(LantavoLocalization.CurrentCulture.Culture, LantavoConversion.CurrentSystem);

		private void Own_Loaded(object sender, RoutedEventArgs e)
		{
			LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
			LantavoConversion.StaticPropertyChanged += Conversion_StaticPropertyChanged;
			// This runs on every load, whatever the flags say, so settings that changed while the
			// editor was unloaded are applied.
			CallReactOnChange();
		}

		private void Own_Unloaded(object sender, RoutedEventArgs e)
		{
			LantavoLocalization.StaticPropertyChanged -= Localization_StaticPropertyChanged;
			LantavoConversion.StaticPropertyChanged -= Conversion_StaticPropertyChanged;
		}

		private void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Exceptions are traced and swallowed, so one failing editor does not stop the static
			// event from reaching other subscribers.
			try
			{
				if (e.PropertyName == nameof(LantavoLocalization.CurrentCulture) && _reactOnCultureChange)
				{
					CallReactOnChange();
				}
			}
			catch (Exception x)
			{
				LantavoTracer.TraceException(x);
			}
		}

		private void Conversion_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == nameof(LantavoConversion.CurrentSystem) && _reactOnUnitsChange)
				{
					CallReactOnChange();
				}
			}
			catch (Exception x)
			{
				LantavoTracer.TraceException(x);
			}
		}
	}
}
