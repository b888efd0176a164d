using De.Lantavo.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace De.Lantavo.Client.Common.Converters
{
	/// <summary>
	/// Converts multiple object values into a boolean value by performing a conjunction of each item of that values.
	/// </summary>
	public sealed class BooleansConjunctionToVisibilityExtension : LantavoGenericMultiConverterMarkupExtension<BooleansConjunctionToVisibilityExtension, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleansConjunctionToVisibilityExtension"/>.
		/// </summary>
		public BooleansConjunctionToVisibilityExtension() : base(BooleansConjunctionToVisibility) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static Visibility BooleansConjunctionToVisibility(object[] values)
		{
			// The conjunction of an empty array is true, so no inputs means Visible. The &
			// operator does not short-circuit, so every item is cast. A non-bool item, such as an
			// unset binding value, throws InvalidCastException.
			if (!values.Cast<bool>().Aggregate(true, (agg, v) => agg & v))
				return Visibility.Collapsed;
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Converts multiple object values into a boolean value by performing a conjunction of each item of that values.
	/// </summary>
	public sealed class BooleansConjunctionToVisibilityInvertedExtension : LantavoGenericMultiConverterMarkupExtension<BooleansConjunctionToVisibilityInvertedExtension, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleansConjunctionToVisibilityInvertedExtension"/>.
		/// </summary>
		public BooleansConjunctionToVisibilityInvertedExtension() : base(BooleansConjunctionToVisibilityInverted) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static Visibility BooleansConjunctionToVisibilityInverted(object[] values)
		{
			// This is the inverse of the conjunction rule, so an empty array gives Collapsed. Any
			// non-bool item throws in the cast.
			if (values.Cast<bool>().Aggregate(true, (agg, v) => agg & v))
				return Visibility.Collapsed;
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Converts multiple object values into a boolean value by performing a disjunction of each item of that values.
	/// </summary>
	public sealed class BooleansDisjunctionToBooleanExtension : LantavoGenericMultiConverterMarkupExtension<BooleansDisjunctionToBooleanExtension, object, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleansDisjunctionToBooleanExtension"/>.
		/// </summary>
		public BooleansDisjunctionToBooleanExtension() : base(BooleansDisjunctionToBoolean) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <param name="parameter">A parameter value of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static bool BooleansDisjunctionToBoolean(object[] values, object parameter)
		{
			// The disjunction of an empty array is false. The | operator evaluates every item, so
			// any non-bool item throws.
			return values.Cast<bool>().Aggregate(false, (agg, v) => agg | v);
		}
	}

	/// <summary>
	/// Converts multiple object values into a boolean value by performing a disjunction of each item of that values.
	/// </summary>
	public sealed class BooleansDisjunctionToBooleanInvertedExtension : LantavoGenericMultiConverterMarkupExtension<BooleansDisjunctionToBooleanInvertedExtension, object, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleansDisjunctionToBooleanInvertedExtension"/>.
		/// </summary>
		public BooleansDisjunctionToBooleanInvertedExtension() : base(BooleansDisjunctionToBooleanInverted) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <param name="parameter">A parameter value of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static bool BooleansDisjunctionToBooleanInverted(object[] values, object parameter)
		{
			// An empty array yields true here, because the disjunction of nothing is false.
			return !values.Cast<bool>().Aggregate(false, (agg, v) => agg | v);
		}
	}

	/// <summary>
	/// Converts multiple object values into a boolean value by performing a disjunction of each item of that values.
	/// </summary>
	public sealed class BooleansDisjunctionToVisibilityExtension : LantavoGenericMultiConverterMarkupExtension<BooleansDisjunctionToVisibilityExtension, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleansDisjunctionToVisibilityExtension"/>.
		/// </summary>
		public BooleansDisjunctionToVisibilityExtension() : base(BooleansDisjunctionToVisibility) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static Visibility BooleansDisjunctionToVisibility(object[] values)
		{
			// An empty array gives Collapsed, and a single true item is enough for Visible.
			if (!values.Cast<bool>().Aggregate(false, (agg, v) => agg | v))
				return Visibility.Collapsed;
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Converts multiple object values into a boolean value by performing a disjunction of each item of that values.
	/// </summary>
	public sealed class BooleansDisjunctionToVisibilityInvertedExtension : LantavoGenericMultiConverterMarkupExtension<BooleansDisjunctionToVisibilityInvertedExtension, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleansDisjunctionToVisibilityInvertedExtension"/>.
		/// </summary>
		public BooleansDisjunctionToVisibilityInvertedExtension() : base(BooleansDisjunctionToVisibilityInverted) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static Visibility BooleansDisjunctionToVisibilityInverted(object[] values)
		{
			// Any single true item collapses the element, and an empty array leaves it visible.
			if (values.Cast<bool>().Aggregate(false, (agg, v) => agg | v))
				return Visibility.Collapsed;
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Converts boolean value into its negation value.
	/// </summary>
	public sealed class BooleanToNegationExtension : LantavoGenericConverterMarkupExtension<BooleanToNegationExtension, bool, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleanToNegationExtension"/>.
		/// </summary>
		public BooleanToNegationExtension() : base(v => !v, v => !v) { }
	}

	/// <summary>
	/// Converts boolean value into visibility value.
	/// </summary>
	public sealed class BooleanToVisibilityExtension : LantavoGenericConverterMarkupExtension<BooleanToVisibilityExtension, bool, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleanToVisibilityExtension"/>.
		/// </summary>
		public BooleanToVisibilityExtension() : base(v => v ? Visibility.Visible : Visibility.Collapsed, v => v == Visibility.Visible) { }
	}

	/// <summary>
	/// Converts boolean value into visibility value.
	/// </summary>
	public sealed class BooleanToVisibilityInvertedExtension : LantavoGenericConverterMarkupExtension<BooleanToVisibilityInvertedExtension, bool, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="BooleanToVisibilityInvertedExtension"/>.
		/// </summary>
		public BooleanToVisibilityInvertedExtension() : base(v => !v ? Visibility.Visible : Visibility.Collapsed, v => v != Visibility.Visible) { }
	}

	/// <summary>
	/// Converts multiple object values into a boolean value by conparing each pair of values.
	/// </summary>
	public sealed class DoublesOrderedToBooleanExtension : LantavoGenericMultiConverterMarkupExtension<DoublesOrderedToBooleanExtension, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="DoublesOrderedToBooleanExtension"/>.
		/// </summary>
		public DoublesOrderedToBooleanExtension() : base(DoublesOrderedToBoolean) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static bool DoublesOrderedToBoolean(object[] values)
		{
			// An empty or single-item array has no pairs to compare, so it yields true. Once any
			// pair is out of order the result stays false.
			Boolean b = true;
			// NaN marks that there is no previous value yet, so the first item is never compared.
			// A NaN inside the input acts the same way: its own comparison fails because anything
			// <= NaN is false, and the pair after it is skipped.
			Double a = Double.NaN;
			// Each item must be a boxed Double. Unboxing a boxed int or a string throws
			// InvalidCastException. Equal neighbours count as ordered, so 1, 2, 2 gives true and
			// 3, 1 gives false.
			foreach (Double v in values.Cast<Double>())
			{
				if (!Double.IsNaN(a))
					b = b && a <= v;
				// The current value is remembered even after a failed comparison, so each later
				// item is checked only against its direct predecessor.
				a = v;
			}
			// Only adjacent pairs are checked. Since <= is transitive, all adjacent pairs being in
			// order means the whole sequence is non-decreasing.
			return b;
		}
	}

	/// <summary>
	/// Converts multiple double values into their sum, limited by the parameter value.
	/// </summary>
	public sealed class DoublesToSumExtension : LantavoGenericMultiConverterMarkupExtension<DoublesToSumExtension, object, double>
	{
		/// <summary>
		/// Creates a new instance of <see cref="DoublesToSumExtension"/>.
		/// </summary>
		public DoublesToSumExtension() : base(DoublesToSum) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <param name="parameter">A parameter value of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static double DoublesToSum(object[] values, Object parameter)
		{
			// An empty array sums to 0. Every item must be a boxed Double for the cast to succeed.
			Double s = values.Cast<Double>().Sum();
			// The parameter is unboxed, so it must be a boxed Double. A string from markup throws
			// InvalidCastException. A null parameter means no cap.
			Double m = parameter != null ? (Double)parameter : Double.PositiveInfinity;
			// The sum is capped at the parameter. For example, 3 + 4 with a parameter of 5 gives
			// 5, and with no parameter it gives 7.
			return Math.Min(s, m);
		}
	}

	/// <summary>
	/// Converts a double value into itself if the boolean parameter is true, otherwise into its opposite value.
	/// </summary>
	public sealed class DoubleToOppositeExtension : LantavoGenericConverterMarkupExtension<DoubleToOppositeExtension, double, bool, double>
	{
		/// <summary>
		/// Creates a new instance of <see cref="DoubleToOppositeExtension"/>.
		/// </summary>
		public DoubleToOppositeExtension() : base((v, p) => p ? v : -v, (v, p) => p ? v : -v) { }
	}

	/// <summary>
	/// Converts enum value into a boolean value.
	/// </summary>
	public sealed class EnumToBooleanExtension : LantavoGenericConverterMarkupExtension<EnumToBooleanExtension, object, object, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="EnumToBooleanExtension"/>.
		/// </summary>
		public EnumToBooleanExtension() : base(Equals, (v, p) => v ? p : DependencyProperty.UnsetValue) { }
	}

	/// <summary>
	/// Converts enum value into a boolean value.
	/// </summary>
	public sealed class EnumToBooleanInvertedExtension : LantavoGenericConverterMarkupExtension<EnumToBooleanInvertedExtension, object, object, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="EnumToBooleanInvertedExtension"/>.
		/// </summary>
		public EnumToBooleanInvertedExtension() : base((v, p) => !Equals(v, p), (v, p) => !v ? p : DependencyProperty.UnsetValue) { }
	}

	/// <summary>
	/// Converts string value by means of a case insensitive 'ends with' operation into a boolean value.
	/// </summary>
	public sealed class StringCaseInsensitivEndsWithToBooleanExtension : LantavoGenericConverterMarkupExtension<StringCaseInsensitivEndsWithToBooleanExtension, string, string, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="StringCaseInsensitivEndsWithToBooleanExtension"/>.
		/// </summary>
		public StringCaseInsensitivEndsWithToBooleanExtension() : base(StringCaseInsensitivEndsWith, null) { }
		/// <summary>
		/// Performs conversion from source value into target value.
		/// </summary>
		/// <param name="value">A source value of conversion.</param>
		/// <param name="parameter">A parameter value of conversion.</param>
		/// <returns>A target value of conversion.</returns>
		private static bool StringCaseInsensitivEndsWith(string value, string parameter)
		{
			// A null value is treated as empty text, so it only matches an empty or null
			// parameter.
			value = value ?? String.Empty;
			// A null or empty parameter always yields true, because every string ends with the
			// empty string.
			parameter = parameter ?? String.Empty;
			// Ordinal comparison ignores culture, so case folding does not depend on the current
			// UI language.
			return value.EndsWith(parameter, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Converts <see cref="JobQueueItemInfo"/> into its click-accessibilty.
	/// </summary>
	public sealed class JobQueueItemInfoToAccessibilityExtension : LantavoGenericMultiConverterMarkupExtension<JobQueueItemInfoToAccessibilityExtension, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="JobQueueItemInfoToAccessibilityExtension"/>.
		/// </summary>
		public JobQueueItemInfoToAccessibilityExtension() : base(LantavoConverterHelpers.JobQueueItemInfoToAccessibility) { }
	}

	/// <summary>
	/// Converts <see cref="JobQueueItemInfo"/> into its click-accessibilty reduced by current state.
	/// </summary>
	public sealed class JobQueueItemInfoToAccessibilityInvertedExtension : LantavoGenericMultiConverterMarkupExtension<JobQueueItemInfoToAccessibilityInvertedExtension, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="JobQueueItemInfoToAccessibilityInvertedExtension"/>.
		/// </summary>
		public JobQueueItemInfoToAccessibilityInvertedExtension() : base(LantavoConverterHelpers.JobQueueItemInfoToAccessibilityInverted) { }
	}

	/// <summary>
	/// Converts legend position (<see cref="LantavoCorner"/>) as well as the defined visibility th the final position (<see cref="LantavoCorner"/>).
	/// </summary>
	public sealed class LegendLocationToCornerExtension : LantavoGenericMultiConverterMarkupExtension<LegendLocationToCornerExtension, LantavoCorner>
	{
		/// <summary>
		/// Creates a new instance of <see cref="LegendLocationToCornerExtension"/>.
		/// </summary>
		public LegendLocationToCornerExtension() : base(LegendLocationToCorner) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <returns>A result of conversion.</returns>
		private static LantavoCorner LegendLocationToCorner(object[] values)
		{
			// At least two values are expected, so a shorter array throws
			// IndexOutOfRangeException. A null corner falls back to None.
			LantavoCorner c = values[0] != null ? (LantavoCorner)values[0] : LantavoCorner.None;
			// A null visibility flag counts as hidden, and a hidden legend always yields None
			// whatever corner was chosen.
			Boolean v = values[1] != null ? (Boolean)values[1] : false;
			return v ? c : LantavoCorner.None;
		}
	}

	/// <summary>
	/// Converts milliseconds into deciseconds by performing an an implicit roundup.
	/// </summary>
	public sealed class MillisecondsToDecisecondsExtension : LantavoGenericConverterMarkupExtension<MillisecondsToDecisecondsExtension, int, int>
	{
		/// <summary>
		/// Creates a new instance of <see cref="MillisecondsToDecisecondsExtension"/>.
		/// </summary>
		public MillisecondsToDecisecondsExtension() : base(MillisecondsToDeciseconds, DecisecondsToMilliseconds) { }
		/// <summary>
		/// Performs conversion from milliseconds into deciseconds.
		/// </summary>
		/// <param name="milliseconds">A source value of conversion.</param>
		/// <returns>A target value of conversion.</returns>
		private static Int32 MillisecondsToDeciseconds(int milliseconds)
		{
			// Multiplying by 0.01 gives tenths of a second, and AwayFromZero rounds halves
			// outward. For example, 1260 ms gives 12.6 and then 13, and 1240 ms gives 12. Negative
			// inputs round the same way, so -1260 gives -13.
			return System.Convert.ToInt32(Math.Round(milliseconds * 0.01, MidpointRounding.AwayFromZero));
		}
		/// <summary>
		/// Performs conversion from deciseconds into milliseconds.
		/// </summary>
		/// <param name="deciseconds">A source value of conversion.</param>
		/// <returns>A target value of conversion.</returns>
		private static Int32 DecisecondsToMilliseconds(int deciseconds)
		{
			// This is the inverse scale but not an exact round trip, because the rounding step is
			// lost. For example, 1260 ms becomes 13 and comes back as 1300 ms. Inputs above
			// 21,474,836 give a product that does not fit in Int32.
			return deciseconds * 100;
		}
	}

	/// <summary>
	/// Converts <see cref="LantavoMirroring"/> value and parameter into a scale value.
	/// </summary>
	public sealed class MirroringToScaleExtension : LantavoGenericConverterMarkupExtension<MirroringToScaleExtension, LantavoMirroring, LantavoMirroring, int>
	{
		/// <summary>
		/// Creates a new instance of <see cref="MirroringToScaleExtension"/>.
		/// </summary>
		public MirroringToScaleExtension() : base((v, p) => v == p ? -1 : 1, null) { }
	}

	/// <summary>
	/// Converts object value into its parameter value if it's not null, otherwise the source value.
	/// </summary>
	public sealed class NonNullToParameterExtension : LantavoGenericConverterMarkupExtension<NonNullToParameterExtension, object, object, object>
	{
		/// <summary>
		/// Creates a new instance of <see cref="NonNullToParameterExtension"/>.
		/// </summary>
		public NonNullToParameterExtension() : base((v, p) => v == null ? v : p, null) { }
	}

	/// <summary>
	/// Converts a <see cref="String"/> into a <see cref="Visibility"/> value.
	/// </summary>
	public sealed class NullOrEmptyToVisibilityExtension : LantavoGenericConverterMarkupExtension<NullOrEmptyToVisibilityExtension, string, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="NullOrEmptyToVisibilityExtension"/>.
		/// </summary>
		public NullOrEmptyToVisibilityExtension() : base(v => String.IsNullOrEmpty(v) ? Visibility.Visible : Visibility.Collapsed, null) { }
	}

	/// <summary>
	/// Converts a <see cref="String"/> into a <see cref="Visibility"/> value.
	/// </summary>
	public sealed class NullOrEmptyToVisibilityInvertedExtension : LantavoGenericConverterMarkupExtension<NullOrEmptyToVisibilityInvertedExtension, string, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="NullOrEmptyToVisibilityInvertedExtension"/>.
		/// </summary>
		public NullOrEmptyToVisibilityInvertedExtension() : base(v => !String.IsNullOrEmpty(v) ? Visibility.Visible : Visibility.Collapsed, null) { }
	}

	/// <summary>
	/// Converts object value into its parameter value if it's null, otherwise the source value.
	/// </summary>
	public sealed class NullToParameterExtension : LantavoGenericConverterMarkupExtension<NullToParameterExtension, object, object, object>
	{
		/// <summary>
		/// Creates a new instance of <see cref="NullToParameterExtension"/>.
		/// </summary>
		public NullToParameterExtension() : base((v, p) => v ?? p, (v, p) => v == p ? null : v) { }
	}

	/// <summary>
	/// Converts a <see cref="Object"/> into a <see cref="Visibility"/> value.
	/// </summary>
	public sealed class NullToVisibilityInvertedExtension : LantavoGenericConverterMarkupExtension<NullToVisibilityInvertedExtension, object, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="NullToVisibilityInvertedExtension"/>.
		/// </summary>
		public NullToVisibilityInvertedExtension() : base(v => !Object.Equals(v, null) ? Visibility.Visible : Visibility.Collapsed, null) { }
	}

	/// <summary>
	/// Converts a collection of <see cref="Object"/>s into a <see cref="Boolean"/> value by determining equality of the items in the collection.
	/// </summary>
	public sealed class ObjectsEqualityToBooleanExtension : LantavoGenericMultiConverterMarkupExtension<ObjectsEqualityToBooleanExtension, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ObjectsEqualityToBooleanExtension"/>.
		/// </summary>
		public ObjectsEqualityToBooleanExtension() : base(ObjectsEqualityToBoolean, null) { }
		/// <summary>
		/// Converts a collection of <see cref="Object"/>s into a <see cref="Boolean"/> value by determining equality of the items in the collection.
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public static bool ObjectsEqualityToBoolean(object[] values)
		{
			// This uses default equality, so boxed values with equal content count as one value.
			// An empty or single-item array yields true, while a null array yields false.
			return values != null && values.Distinct().Count() <= 1;
		}
	}

	/// <summary>
	/// Converts a collection of <see cref="Object"/>s into a <see cref="Boolean"/> value by determining equality of the items in the collection.
	/// </summary>
	public sealed class ObjectsEqualityToBooleanInvertedExtension : LantavoGenericMultiConverterMarkupExtension<ObjectsEqualityToBooleanInvertedExtension, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ObjectsEqualityToBooleanInvertedExtension"/>.
		/// </summary>
		public ObjectsEqualityToBooleanInvertedExtension() : base(values => !ObjectsEqualityToBooleanExtension.ObjectsEqualityToBoolean(values), null) { }
	}

	/// <summary>
	/// Converts a collection of <see cref="Object"/>s into a <see cref="Visibility"/> value by determining equality of the items in the collection.
	/// </summary>
	public sealed class ObjectsEqualityToVisibilityExtension : LantavoGenericMultiConverterMarkupExtension<ObjectsEqualityToVisibilityExtension, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ObjectsEqualityToVisibilityExtension"/>.
		/// </summary>
		public ObjectsEqualityToVisibilityExtension() : base(values => ObjectsEqualityToBooleanExtension.ObjectsEqualityToBoolean(values) ? Visibility.Visible : Visibility.Collapsed, null) { }
	}

	/// <summary>
	/// Converts a collection of <see cref="Object"/>s into a <see cref="Visibility"/> value by determining equality of the items in the collection.
	/// </summary>
	public sealed class ObjectsEqualityToVisibilityInvertedExtension : LantavoGenericMultiConverterMarkupExtension<ObjectsEqualityToVisibilityInvertedExtension, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ObjectsEqualityToVisibilityInvertedExtension"/>.
		/// </summary>
		public ObjectsEqualityToVisibilityInvertedExtension() : base(values => !ObjectsEqualityToBooleanExtension.ObjectsEqualityToBoolean(values) ? Visibility.Visible : Visibility.Collapsed, null) { }
	}

	/// <summary>
	/// Converts multiple object values into an invariant string representation. If the binding parameter is null the source values are concatenated, otherwise the are formatted.
	/// </summary>
	public sealed class ObjectsToInvariantStringExtension : LantavoGenericMultiConverterMarkupExtension<ObjectsToInvariantStringExtension, string, string>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ObjectsToInvariantStringExtension"/>.
		/// </summary>
		public ObjectsToInvariantStringExtension() : base((vs, p) => String.Format(CultureInfo.InvariantCulture, p ?? String.Join("/", Enumerable.Range(0, vs.Length).Select(i => "{" + i + "}")), vs), null) { }
	}

	/// <summary>
	/// Converts a value into an invariant string representation. If the binding parameter is null the source values are concatenated, otherwise the are formatted.
	/// </summary>
	public sealed class ObjectToInvariantStringExtension : LantavoGenericConverterMarkupExtension<ObjectToInvariantStringExtension, object, string, string>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ObjectToInvariantStringExtension"/>.
		/// </summary>
		public ObjectToInvariantStringExtension() : base((v, p) => String.Format(CultureInfo.InvariantCulture, p ?? "{0}", v), null) { }
	}

	/// <summary>
	/// Converts a <see cref="Object"/> into a <see cref="Boolean"/> value by determining the equality of the value and the binding parameter.
	/// </summary>
	public sealed class ParameterToBooleanExtension : LantavoGenericConverterMarkupExtension<ParameterToBooleanExtension, object, object, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ParameterToBooleanExtension"/>.
		/// </summary>
		public ParameterToBooleanExtension() : base(Object.Equals, null) { }
	}

	/// <summary>
	/// Converts a <see cref="Object"/> into a <see cref="Boolean"/> value by determining the inequality of the value and the binding parameter.
	/// </summary>
	public sealed class ParameterToBooleanInvertedExtension : LantavoGenericConverterMarkupExtension<ParameterToBooleanInvertedExtension, object, object, bool>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ParameterToBooleanInvertedExtension"/>.
		/// </summary>
		public ParameterToBooleanInvertedExtension() : base((v, p) => !Object.Equals(v, p), null) { }
	}

	/// <summary>
	/// Converts a <see cref="Object"/> into a <see cref="Visibility"/> value by determining the equality of the value and the binding parameter.
	/// </summary>
	public sealed class ParameterToVisibilityExtension : LantavoGenericConverterMarkupExtension<ParameterToVisibilityExtension, object, object, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ParameterToVisibilityExtension"/>.
		/// </summary>
		public ParameterToVisibilityExtension() : base((v, p) => Object.Equals(v, p) ? Visibility.Visible : Visibility.Collapsed, null) { }
	}

	/// <summary>
	/// Converts a <see cref="Object"/> into a <see cref="Visibility"/> value by determining the inequality of the value and the binding parameter.
	/// </summary>
	public sealed class ParameterToVisibilityInvertedExtension : LantavoGenericConverterMarkupExtension<ParameterToVisibilityInvertedExtension, object, object, Visibility>
	{
		/// <summary>
		/// Creates a new instance of <see cref="ParameterToVisibilityInvertedExtension"/>.
		/// </summary>
		public ParameterToVisibilityInvertedExtension() : base((v, p) => !Object.Equals(v, p) ? Visibility.Visible : Visibility.Collapsed, null) { }
	}

	/// <summary>
	/// Converts multiple object values into a object value by calculation multiple percentages based on a value.
	/// </summary>
	public sealed class PercentagesToValueExtension : LantavoGenericMultiConverterMarkupExtension<PercentagesToValueExtension, bool, Double>
	{
		/// <summary>
		/// Creates a new instance of <see cref="PercentagesToValueExtension"/>.
		/// </summary>
		public PercentagesToValueExtension() : base(PercentagesToValue, null) { }
		/// <summary>
		/// Performs conversion from source values into target value.
		/// </summary>
		/// <param name="values">An array of source values of conversion.</param>
		/// <param name="invertPercentage">Indicates whether the percentage value should be inverted.</param>
		/// <returns>A result of conversion.</returns>
		private static Double PercentagesToValue(object[] values, bool invertPercentage)
		{
			// The first value is the base amount. The remaining values are fractions, not 0..100
			// percentages, and they are added together.
			Double v = (Double)values[0];
			// Skip(1) leaves the base out of the sum, so a single value gives a sum of 0. The
			// result is then 0, or the full base when inverted.
			Double p = values.Skip(1).Cast<Double>().Sum();
			// For example, a base of 200 with fractions 0.1 and 0.15 gives 0.25 * 200 = 50. When
			// inverted it gives 0.75 * 200 = 150. If the fractions sum above 1, the inverted
			// result turns negative.
			return (invertPercentage ? 1 - p : p) * v;
		}
	}

	/// <summary>
	/// Converts a value in percent into a factor.
	/// </summary>
	public sealed class PercentageToFactorExtension : LantavoGenericConverterMarkupExtension<PercentageToFactorExtension, double, double>
	{
		/// <summary>
		/// Creates a new instance of <see cref="PercentageToFactorExtension"/>.
		/// </summary>
		public PercentageToFactorExtension() : base(PercentageToFactor, FactorToPercentage) { }
		/// <summary>
		/// Performs conversion from percentage into factor.
		/// </summary>
		/// <param name="percentage">A source value of conversion.</param>
		/// <returns>A target value of conversion.</returns>
		private static double PercentageToFactor(double percentage)
		{
			// For example, 25 percent gives 0.25, and values outside 0..100 pass through
			// unclamped.
			return percentage / 100;
		}
		/// <summary>
		/// Performs conversion from factor into percentage.
		/// </summary>
		/// <param name="factor">A source value of conversion.</param>
		/// <returns>A target value of conversion.</returns>
		private static double FactorToPercentage(double factor)
		{
			// This is the exact inverse scale, so 0.25 becomes 25 again.
			return factor * 100;
		}
	}
}
