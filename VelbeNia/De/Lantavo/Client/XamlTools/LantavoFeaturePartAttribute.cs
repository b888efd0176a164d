/*
 * Marks a class with the feature ids it belongs to. LantavoFeatureManager enables a registered
 * part when any of these ids is published. A null array is rejected, and the ids are copied into a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Client.XamlTools
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class LantavoFeaturePartAttribute : Attribute
	{
		public IEnumerable<string> FeatureIds { get; }

		public LantavoFeaturePartAttribute(params string[] featureIds)
		{
			if (featureIds == null) throw new ArgumentNullException(nameof(featureIds));
			FeatureIds = featureIds.ToList();
		}
	}
}
