/*
 * Holds a claim set and lets it be replaced, raising ClaimSetChanged after each replacement. The
 * constructor stores its argument as given, null included, while SetClaimSet rejects null.
 */
using System;
using System.Collections.Generic;

using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools
{
	public class LantavoDefaultClaimSetProvider : ILantavoClaimSetProvider, ILantavoUpdatableClaimSetProvider
	{
		#region Properties
		public LantavoClaimSet ClaimSet { get; private set; }
		#endregion

		#region Constructors
		public LantavoDefaultClaimSetProvider(LantavoClaimSet claimSet)
		{
			ClaimSet = claimSet;
		}
		#endregion

		public void SetClaimSet(LantavoClaimSet claimSet)
		{
			if (claimSet == null)
				throw new ArgumentNullException(nameof(claimSet));

			// The claims are copied into a new array and wrapped in a new LantavoClaimSet, so
			// ClaimSet is never the same instance as the argument. The event fires only after the
			// new set is assigned.
			var builder = new List<LantavoClaim>();
			builder.AddRange(claimSet);
			ClaimSet = new LantavoClaimSet(builder.ToArray());

			OnClaimSetChanged();
		}

		public event EventHandler<EventArgs> ClaimSetChanged;

		private void OnClaimSetChanged()
		{
			ClaimSetChanged.Raise(this, EventArgs.Empty);
		}
	}
}
