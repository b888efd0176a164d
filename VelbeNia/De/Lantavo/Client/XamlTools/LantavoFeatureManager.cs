/*
 * Tracks the set of published features and pushes it onto registered feature parts. Both
 * ApplyFeatures overloads call PublishFeatureData under the lock. It stores the features,
 * recomputes each part's IsFeatureEnabled from its LantavoFeaturePartAttribute, gives parts that
 * receive a claim set a provider, and publishes the comma-joined keys through CurrentClaimSet.
 * FeaturesChanged is raised after the lock is released. Register applies the current state to a
 * new part straight away. CurrentClaimSet is assigned through the dispatcher and raises
 * PropertyChanged, which is what CurrentClaimSetBindingOneWay follows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools
{
	public sealed class LantavoFeatureManager : ILantavoFeatureManager, INotifyPropertyChanged
	{
		#region Constants
		public const string FeatureClaimType = LantavoClaim.AllowedFeatureClaimType;
		#endregion

		#region Properties
		private IList<LantavoFeature> _featureInformationCollection;
		
		private IList<ILantavoFeaturePart> RegisteredFeatures { get; } = new List<ILantavoFeaturePart>();
		private readonly object _syncRegisteredFeatures = new object();
		private LantavoClaimSet _claimSet;
		#endregion

		#region Constructors
		public LantavoFeatureManager()
		{
			// The binding uses the manager itself as its source, so its targets update whenever
			// CurrentClaimSet raises PropertyChanged.
			PropertyPath propertyPath = new PropertyPath(typeof(LantavoFeatureManager).GetProperty(nameof(CurrentClaimSet)));
			CurrentClaimSetBindingOneWay = new Binding { Path = propertyPath, Mode = BindingMode.OneWay, Source = this };
		}
		#endregion

		#region Methods
		#region Helper Methods

		private void PublishFeatureData(IEnumerable<LantavoFeature> features, LantavoClaimSet claimSet)
		{
			_featureInformationCollection = new List<LantavoFeature>(features);
			foreach (ILantavoFeaturePart current in RegisteredFeatures)
			{
				// This runs before _claimSet is updated, so the early return in
				// ApplyFeatureInformation compares the incoming claim set with the previously
				// published one.
				ApplyFeatureInformation(current, claimSet);
				SetClaimSetProvider(claimSet, current);
			}

			_claimSet = claimSet;
			// For example, keys A and B give "A,B", and no features give "".
			string temp = String.Join(",", _featureInformationCollection.Select(current => current.Key));
			CurrentClaimSet = temp;
			LantavoTracer.TraceInfo("FeatureManager received {0} claims: {1}.", _featureInformationCollection.Count, temp);
		}

		private static void SetClaimSetProvider(LantavoClaimSet claimSet, ILantavoFeaturePart current)
		{
			if (claimSet != null)
			{
				if (current is ILantavoClaimSetProviderReceiver receiver)
				{
					if (receiver.ClaimSetProvider == null)
					{
						receiver.ClaimSetProvider = new LantavoDefaultClaimSetProvider(claimSet);
					}
					// This is a reference comparison. A provider just created from claimSet holds
					// that same instance, so it is not updated. An existing provider is updated
					// only if it is updatable.
					if (receiver.ClaimSetProvider.ClaimSet != claimSet)
					{
						UpdateClaimSetProviderContent(claimSet, receiver);
					}
				}
			}
		}

		private static void UpdateClaimSetProviderContent(LantavoClaimSet claimSet, ILantavoClaimSetProviderReceiver receiver)
		{
			if (receiver != null)
			{
				if (receiver.ClaimSetProvider is ILantavoUpdatableClaimSetProvider provider)
				{
					provider.SetClaimSet(claimSet);
				}
			}
		}

		private void ApplyFeatureInformation<T>(T feature, LantavoClaimSet claimSet)
			where T : class, ILantavoFeaturePart
		{
			// Before the first ApplyFeatures call there is no collection, so parts are left
			// unchanged.
			if (_featureInformationCollection != null)
			{
				// An already enabled part is skipped when the claim set is the same instance as
				// the last one published. In Register, claimSet is _claimSet, so an enabled part
				// stays enabled once a claim set exists.
				if (feature.IsFeatureEnabled && claimSet != null && claimSet == _claimSet)
				{
					return;
				}

				LantavoFeaturePartAttribute featureAttribute = FindFeatureAttributeForFeature(feature);
				if (featureAttribute != null)
				{
					// A part is enabled if any published key equals any attribute id. For example,
					// keys {A,B} and ids {B,C} give true. Parts without the attribute keep their
					// value.
					feature.IsFeatureEnabled = _featureInformationCollection.Select(f => f.Key).Intersect(featureAttribute.FeatureIds).Any();
				}
			}
		}

		private static LantavoFeaturePartAttribute FindFeatureAttributeForFeature(ILantavoFeaturePart feature)
		{
			return feature == null ? null :
			                         (LantavoFeaturePartAttribute)feature.GetType().GetCustomAttributes(typeof(LantavoFeaturePartAttribute), false).FirstOrDefault();
		}

		#endregion

		#region Public Methods

		public void Register<T>(T feature)
			where T : class, ILantavoFeaturePart
		{
			// Ignore null or already registered features

			if (feature != null)
			{
				lock (_syncRegisteredFeatures)
				{
					// Contains and Remove use the list's default equality, so registering the same
					// instance twice is ignored.
					if (!RegisteredFeatures.Contains(feature))
					{
						RegisteredFeatures.Add(feature);

						// Apply feature information to the registered class
						ApplyFeatureInformation(feature, _claimSet);
						SetClaimSetProvider(_claimSet, feature);
					}
				}
			}
		}

		public void Unregister<T>(T feature)
			where T : class, ILantavoFeaturePart
		{
			lock (_syncRegisteredFeatures)
			{
				if (RegisteredFeatures.Contains(feature))
				{
					RegisteredFeatures.Remove(feature);
				}
			}
		}

		public void ApplyFeatures(IEnumerable<LantavoFeature> features)
		{
			if (features == null)
				throw new ArgumentNullException("features");

			lock(_syncRegisteredFeatures)
			{
				// The list overload publishes a null claim set, so no providers are assigned and
				// the early return in ApplyFeatureInformation is never taken.
				PublishFeatureData(features, null);
			}

			OnFeaturesChanged();
		}

		public void ApplyFeatures(LantavoClaimSet claimSet)
		{
			if (claimSet == null)
				throw new ArgumentNullException(nameof(claimSet));

			// The query is deferred. It is evaluated under the lock, when PublishFeatureData
			// copies it into a list.
			IEnumerable<LantavoFeature> features = from LantavoClaim x in claimSet
			                                   where x.ClaimType == FeatureClaimType
			                                   select new LantavoFeature(x.Resource.ToString());


			lock (_syncRegisteredFeatures)
			{
				PublishFeatureData(features, claimSet);
			}

			OnFeaturesChanged();
		}

		public void DisableAllFeatureParts()
		{
			lock (_syncRegisteredFeatures)
			{
				foreach (ILantavoFeaturePart feature in RegisteredFeatures)
				{
					// Only the flags change. The stored features and CurrentClaimSet stay as they
					// were, so FeatureActive still reports the published keys.
					feature.IsFeatureEnabled = false;
				}
			}

			OnFeaturesChanged();
		}

		public bool FeatureActive(params string[] featureKeys)
		{
			lock (_syncRegisteredFeatures)
			{
				// No key passed
				if (featureKeys == null) return true;
				// A null array gives true, while an empty array gives false. Before any
				// ApplyFeatures call the result is false. Keys match by ordinal string equality.
				return _featureInformationCollection != null && featureKeys.Any(featureKey => _featureInformationCollection.Any(current => current.Key == featureKey));
			}
		}

		#endregion
		#endregion

		#region CurrentClaimSet
		public const string CurrentClaimSetPropertyName = nameof(CurrentClaimSet);
		private string _currentClaimSet;
		public string CurrentClaimSet
		{
			get 
			{
				return _currentClaimSet;
			}
			private set
			{
				// The assignment is queued on the dispatcher, so the getter can return the old
				// value until that action runs. The change check also runs inside the action.
				LantavoDispatcherHelper.RunNormalPriorityAsync(new Action(() =>
				{
					if (_currentClaimSet != value)
					{
						_currentClaimSet = value;
						OnPropertyChanged(CurrentClaimSetPropertyName);
					}
				}));
			}
		}

		public Binding CurrentClaimSetBindingOneWay { get; }

		#endregion

		public event EventHandler<EventArgs> FeaturesChanged;

		private void OnFeaturesChanged()
		{
			FeaturesChanged.Raise(this, EventArgs.Empty);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
