using System;

namespace De.Lantavo.Common.Localization {
	/// <summary>
	/// Localization tracing details.
	/// </summary>
	public enum LantavoLocalizationTracingLevel {
		/// <summary>
		/// Numbered from 0 in declaration order; the order does not run from least to most severe.
		/// </summary>
		Debug,
		Exception,
		Error,
		Warning,
		Info,
		Dev
	}
}
