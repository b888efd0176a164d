/*
 * Abstract base for bindings whose result depends on whether features are active. Feature takes a
 * comma-separated list of keys and keeps them split and trimmed. Setting FeatureManager adds the
 * manager's one-way CurrentClaimSet binding as an additional binding. FeatureActive passes the
 * manager, true and the keys to VelbeNia.FeatureActive.
 */
using System;
using System.Linq;

using De.Lantavo.Common.Localization;

namespace De.Lantavo.Client.XamlTools
{
	public abstract class LantavoFeatureActiveBindingBase : LantavoPathBaseBinding
	{
		private string[] _featureKeys;
		private LantavoFeatureManager _featureManager;
		private string _feature;

		public LantavoFeatureManager FeatureManager
		{
			get
			{
				return _featureManager;
			}
			set
			{
				if (_featureManager != value)
				{
					_featureManager = value;
					// Setting the manager to null adds no binding.
					if (_featureManager != null)
						SetAdditionalBindings(_featureManager.CurrentClaimSetBindingOneWay);
				}
			}
		}

		public string Feature
		{
			get
			{
				return _feature;
			}
			set
			{
				if (_feature != value)
				{
					_feature = value;
					// For example, "A, B" becomes ["A","B"]. A null Feature gives null keys, and
					// the empty string set by the constructor gives one empty key, [""].
					_featureKeys = _feature?.Split(',').Select(f => f.Trim()).ToArray();
				}
			}
		}

		protected LantavoFeatureActiveBindingBase()
			: base(null)
		{
			_featureManager = null;
			Feature = string.Empty;
		}

		protected bool FeatureActive()
		{
			return VelbeNia.FeatureActive(_featureManager, true, _featureKeys);
		}
	}
}
