/*
 * Holds the optional filters of an image filter chain as data contract members, and compares,
 * copies and re-identifies chains through their serialized form. Each chain draws a fresh id when
 * it is constructed. ContentEquals and ValueEqualizeTo both go through the cloning helper at the
 * end of the file, which round-trips a value through a DataContractSerializer built for the
 * value's runtime type. CopyContentFrom builds on ValueEqualizeTo but leaves the target with its
 * own id, so content is shared and identity is not. The five empty subclasses differ only by type,
 * and that type takes part in content equality.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// A chain of image filters; a missing filter is not applied. Print quality settings hold one
    /// chain per colour mode/space, scan settings one for colour and one for monochrome.
    /// </summary>
    [DataContract(IsReference = true)]
    [KnownType(typeof(LantavoPrintFilterChainGray)), KnownType(typeof(LantavoPrintFilterChainBlack)), KnownType(typeof(LantavoPrintFilterChainRgb)),
     KnownType(typeof(LantavoPrintFilterChainCmyk)), KnownType(typeof(LantavoPrintFilterChainLab))]
    public class LantavoFilterChain : INotifyPropertyChanged, ILantavoJobDefinitionEntity<LantavoFilterChain>
    {
        /// <summary>Equal when the ids are equal.</summary>
        public static readonly IEqualityComparer<LantavoFilterChain> IdComparer = new LantavoTransformationComparer<LantavoFilterChain, long>(x => x.Id);

        public LantavoFilterChain()
        {
            // The DataContractSerializer does not run constructors, so a deserialized chain keeps
            // the id from the stream, and a generated id is only drawn here for chains built in
            // code.
            Id = LantavoIdGenerator.GenerateNewInt64<LantavoFilterChain>();
        }

        [DataMember] public long Id { get; set; }
        [DataMember] public LantavoFilterAutoThreshold AutoThreshold { get; set; }
        [DataMember] public LantavoFilterBlackWhitePoint BlackWhitePoint { get; set; }
        [DataMember] public LantavoFilterColorExchange ColorExchange { get; set; }
        [DataMember] public LantavoFilterGammaAdjust GammaAdjust { get; set; }
        [DataMember] public LantavoFilterGreyCorrection GreyCorrection { get; set; }
        [DataMember] public LantavoFilterModifyMonochrome ModifyMonochrome { get; set; }
        [DataMember] public LantavoFilterSharpSmooth SharpSmooth { get; set; }
        [DataMember] public LantavoFilterSnapBlackWhite SnapBlackWhite { get; set; }
        [DataMember] public LantavoFilterSnapGrey SnapGrey { get; set; }
        [DataMember] public LantavoFilterDescreen Descreen { get; set; }

        /// <summary>True when the chain changes nothing: no filter is set.</summary>
        public bool IsNullFilter() =>
            AutoThreshold == null && BlackWhitePoint == null && ColorExchange == null && GammaAdjust == null && GreyCorrection == null
            && ModifyMonochrome == null && SharpSmooth == null && SnapBlackWhite == null && SnapGrey == null && Descreen == null;

        /// <summary>True when a black or white point is to be calculated from the image (adaptive).</summary>
        public bool NeedAdaptiveCalculation() =>
            BlackWhitePoint != null && (BlackWhitePoint.BlackPoint?.IsAdaptive == true || BlackWhitePoint.WhitePoint?.IsAdaptive == true);

        /// <summary>Forgets adaptive black/white points calculated from an image.</summary>
        public void ClearCalculatedAdaptiveValues()
        {
            // Without a black/white filter there is no adaptive point to clear.
            if (BlackWhitePoint == null) return;
            // The point is reset to (-1, -1, -1, -1), the value a new colour point starts with.
            // IsAdaptive is left as it is, so NeedAdaptiveCalculation still returns true and the
            // point is calculated again.
            if (BlackWhitePoint.BlackPoint?.IsAdaptive == true) BlackWhitePoint.BlackPoint.Value = new LantavoColorQuad(-1, -1, -1, -1);
            if (BlackWhitePoint.WhitePoint?.IsAdaptive == true) BlackWhitePoint.WhitePoint.Value = new LantavoColorQuad(-1, -1, -1, -1);
        }

        /// <summary>Equal filter settings (compared by their serialized content), ids aside.</summary>
        public bool ContentEquals(LantavoFilterChain other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // The runtime types must match, so a gray print chain and an RGB print chain with
            // identical filters are not equal. Ids never affect the result, because ContentKey
            // zeroes them.
            return GetType() == other.GetType() && ContentKey(this) == ContentKey(other);
        }

        /// <summary>
        /// With ignoreId false, both the content and the Id must match.
        /// </summary>
        public bool ValueEquals(LantavoFilterChain other, bool ignoreId) => ContentEquals(other) && (ignoreId || Id == other.Id);

        public void ValueEqualizeTo(LantavoFilterChain other, Action<object> actionWhenRemoved)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            // Taking filters from a clone means this chain shares no filter objects with other, so
            // later edits to either chain do not reach the other. Id is not copied.
            var copy = LantavoModelCloning.Clone(other);
            AutoThreshold = copy.AutoThreshold;
            BlackWhitePoint = copy.BlackWhitePoint;
            ColorExchange = copy.ColorExchange;
            GammaAdjust = copy.GammaAdjust;
            GreyCorrection = copy.GreyCorrection;
            ModifyMonochrome = copy.ModifyMonochrome;
            SharpSmooth = copy.SharpSmooth;
            SnapBlackWhite = copy.SnapBlackWhite;
            SnapGrey = copy.SnapGrey;
            Descreen = copy.Descreen;
            // A null property name tells listeners that every property may have changed.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// The content of <paramref name="source"/> in <paramref name="target"/> (created when null);
        /// null when there is no source.
        /// </summary>
        public static T CopyContentFrom<T>(T target, T source) where T : LantavoFilterChain, new()
        {
            // A null source gives null even when a target is passed, and the target is then left
            // untouched.
            if (source == null) return null;
            // A new T draws its own id in the constructor, and that id is kept.
            var result = target ?? new T();
            var id = result.Id;
            result.ValueEqualizeTo(source, null);
            // The id read before the copy is written back, so the result keeps its own identity
            // whatever the copy did.
            result.Id = id;
            return result;
        }

        public void FixTemporaryIdsOnObjectGraph()
        {
            // An id of zero or below counts as temporary and is replaced. Positive ids are kept.
            if (Id <= 0) Id = LantavoIdGenerator.GenerateNewInt64<LantavoFilterChain>();
        }

        public virtual void CallOnObjectGraph(Action<ILantavoJobDefinitionEntity> initialAction, Action<ILantavoJobDefinitionEntity, ILantavoJobDefinitionEntity> parentAction, Action<ILantavoJobDefinitionEntity> finalAction, Func<ILantavoJobDefinitionEntity, bool> exclusion)
        {
            // An excluded chain gets neither action.
            if (exclusion != null && exclusion(this)) return;
            // A chain has no child entities here, so parentAction is never called. initialAction
            // and finalAction run back to back on this chain.
            initialAction?.Invoke(this);
            finalAction?.Invoke(this);
        }

        private static string ContentKey(LantavoFilterChain chain)
        {
            // The chain is cloned so that zeroing the id does not touch the caller's chain. Two
            // chains that differ only by id then give the same string.
            var copy = LantavoModelCloning.Clone(chain);
            copy.Id = 0;
            return LantavoModelCloning.Serialize(copy);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// These empty subclasses exist as separate types, so each colour chain keeps its own type
    /// through serialization and in ContentEquals.
    /// </summary>
    [DataContract(IsReference = true)] public class LantavoPrintFilterChainGray : LantavoFilterChain { }
    [DataContract(IsReference = true)] public class LantavoPrintFilterChainBlack : LantavoFilterChain { }
    [DataContract(IsReference = true)] public class LantavoPrintFilterChainRgb : LantavoFilterChain { }
    [DataContract(IsReference = true)] public class LantavoPrintFilterChainCmyk : LantavoFilterChain { }
    [DataContract(IsReference = true)] public class LantavoPrintFilterChainLab : LantavoFilterChain { }

    /// <summary>Deep copies of data contracts through the data contract serializer.</summary>
    internal static class LantavoModelCloning
    {
        public static string Serialize<T>(T value)
        {
            // Using the runtime type writes the members of the subclass and records which subclass
            // it was.
            var serializer = new DataContractSerializer(value.GetType());
            using var writer = new System.IO.StringWriter();
            // The inner using block disposes and flushes the XmlWriter before writer.ToString() is
            // read. Reading earlier could return incomplete XML.
            using (var xml = System.Xml.XmlWriter.Create(writer))
            {
                serializer.WriteObject(xml, value);
            }
            return writer.ToString();
        }

        public static T Clone<T>(T value)
        {
            // value must not be null, because GetType is called on it. The cast back to T holds
            // because the stream keeps the runtime type, which is T or a subtype.
            var serializer = new DataContractSerializer(value.GetType());
            using var stream = new System.IO.MemoryStream();
            serializer.WriteObject(stream, value);
            // The stream must be rewound before ReadObject, or reading starts at the end of the
            // written data.
            stream.Position = 0;
            return (T)serializer.ReadObject(stream);
        }
    }
}
