using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>Switches the parts of the user interface on and off by the features the server grants.</summary>
    public interface ILantavoFeatureManager
    {
        string CurrentClaimSet { get; }
        Binding CurrentClaimSetBindingOneWay { get; }
        event EventHandler<EventArgs> FeaturesChanged;

        void Register<T>(T feature) where T : class, ILantavoFeaturePart;
        void Unregister<T>(T feature) where T : class, ILantavoFeaturePart;
        void ApplyFeatures(IEnumerable<LantavoFeature> features);
        void ApplyFeatures(LantavoClaimSet claimSet);
        void DisableAllFeatureParts();
        bool FeatureActive(params string[] featureKeys);
    }

    /// <summary>A part of the user interface that a feature switches on and off.</summary>
    public interface ILantavoFeaturePart
    {
        bool IsFeatureEnabled { get; set; }
    }

    /// <summary>Provides the claim set of the connection.</summary>
    public interface ILantavoClaimSetProvider
    {
        LantavoClaimSet ClaimSet { get; }
    }

    /// <summary>A claim set provider whose set can be replaced; tells when it was.</summary>
    public interface ILantavoUpdatableClaimSetProvider
    {
        void SetClaimSet(LantavoClaimSet claimSet);
        event EventHandler<EventArgs> ClaimSetChanged;
    }

    /// <summary>A feature part that gets a claim set provider from the feature manager.</summary>
    public interface ILantavoClaimSetProviderReceiver
    {
        ILantavoClaimSetProvider ClaimSetProvider { get; set; }
    }

    /// <summary>The claims the server granted (rights, features, version ...).</summary>
    public sealed class LantavoClaimSet : IEnumerable<LantavoClaim>
    {
        private readonly LantavoClaim[] _claims;

        public LantavoClaimSet(LantavoClaim[] claims)
        {
            _claims = claims ?? throw new ArgumentNullException(nameof(claims));
        }

        public IEnumerator<LantavoClaim> GetEnumerator() => ((IEnumerable<LantavoClaim>)_claims).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
