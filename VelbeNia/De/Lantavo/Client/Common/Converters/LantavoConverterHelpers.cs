/*
 * Supplies the boolean tests behind the collection and job-queue converters. The multi-value
 * variants treat values[0] as the collection and the remaining values as items to look for, then
 * defer to CollectionContainsParameter, which compares with object.Equals. Each Inverted method
 * negates its counterpart.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Client.XamlTools;

namespace De.Lantavo.Client.Common.Converters
{
	internal static class LantavoConverterHelpers
	{
		internal static bool CollectionContainsAllToBoolean(object[] values)
		{
			// A first value that is not enumerable becomes null, so every lookup fails: All is
			// then false unless there are no further values, and Any is false.
			IEnumerable collection = values.FirstOrDefault() as IEnumerable;
			var parameters = values.Skip(1).ToArray();

			return CollectionContainsAllParameters(collection, parameters);
		}

		internal static bool CollectionContainsAllToBooleanInverted(object[] values)
		{
			return !CollectionContainsAllToBoolean(values);
		}

		internal static bool CollectionContainsAnyToBoolean(object[] values)
		{
			IEnumerable collection = values.FirstOrDefault() as IEnumerable;
			var parameters = values.Skip(1).ToArray();

			return CollectionContainsAnyParameters(collection, parameters);
		}

		internal static bool CollectionContainsAnyToBooleanInverted(object[] values)
		{
			return !CollectionContainsAnyToBoolean(values);
		}

		internal static bool CollectionContainsParameterToBoolean(object value, object parameter)
		{
			return CollectionContainsParameter(value as IEnumerable, parameter);
		}

		internal static bool CollectionContainsParameterToBooleanInverted(object value, object parameter)
		{
			return !CollectionContainsParameterToBoolean(value, parameter);
		}

		/// <summary>
		/// Expects at least six values in a fixed order. A missing slot throws, and a non-null slot
		/// of the wrong type fails its cast.
		/// </summary>
		internal static bool JobQueueItemInfoToAccessibility(object[] values)
		{
			bool accessIdentichHidden = values[0] != null && (bool)values[0];
			// A null id on either side becomes "-1", so two null ids count as the same user.
			string databaseIdString = values[1] == null ? "-1" : (string)values[1];
			string databaseIdLogonUser = values[2] == null ? "-1" : (string)values[2];
			LantavoSecurePrintingMode securePrintingMode =  values[3] == null ? LantavoSecurePrintingMode.SecureOff : (LantavoSecurePrintingMode)values[3];
			bool hideSecureJob = values[4] != null && (bool)values[4];
			bool hideNonSecureJob = values[5] != null && (bool)values[5];

			return VelbeNia.JobQueueItemAccessible(
				accessIdentichHidden,
				databaseIdString == databaseIdLogonUser,
				securePrintingMode,
				hideSecureJob,
				hideNonSecureJob
				);
		}

		internal static bool JobQueueItemInfoToAccessibilityInverted(object[] values)
		{
			return !JobQueueItemInfoToAccessibility(values);
		}

		/// <summary>
		/// With null or no items to find, the result is true; otherwise it stops at the first item
		/// that is absent.
		/// </summary>
		internal static bool CollectionContainsAllParameters(System.Collections.IEnumerable collection, params object[] parameters)
		{
			bool result = true;

			if (parameters != null)
			{
				foreach (object parameter in parameters)
				{
					if (!CollectionContainsParameter(collection, parameter))
					{
						result = false;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// With null or no items to find, the result is false; otherwise it stops at the first item
		/// found.
		/// </summary>
		internal static bool CollectionContainsAnyParameters(System.Collections.IEnumerable collection, params object[] parameters)
		{
			bool result = false;

			if (parameters != null)
			{
				foreach (object parameter in parameters)
				{
					if (CollectionContainsParameter(collection, parameter))
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// A null collection holds nothing, so the result is false.
		/// </summary>
		internal static bool CollectionContainsParameter(System.Collections.IEnumerable collection, object parameter)
		{
			bool result = false;

			if (collection != null)
			{
				foreach (object item in collection)
				{
					// A null item matches only a null parameter.
					if (object.Equals(item, parameter))
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}
	}
}
