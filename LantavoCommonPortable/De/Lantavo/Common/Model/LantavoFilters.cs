using System.Collections.Generic;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>Colour exchanges of a filter chain (Lab).</summary>
    [DataContract]
    public class LantavoFilterColorExchange
    {
        [DataMember] public List<LantavoColorExchange> ColorExchanges { get; set; } = new List<LantavoColorExchange>();
    }

    /// <summary>Grey corrections of a filter chain.</summary>
    [DataContract]
    public class LantavoFilterGreyCorrection
    {
        [DataMember] public List<LantavoGreyCorrection> GreyCorrections { get; set; } = new List<LantavoGreyCorrection>();
    }

    /// <summary>Prints a monochrome image in another colour.</summary>
    [DataContract]
    public class LantavoFilterModifyMonochrome
    {
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public LantavoColorQuad Color { get; set; }
    }

    /// <summary>Snaps colours near grey to grey.</summary>
    [DataContract]
    public class LantavoFilterSnapGrey
    {
        [DataMember] public double Tolerance { get; set; }
    }

    /// <summary>Automatic black/white threshold.</summary>
    [DataContract]
    public class LantavoFilterAutoThreshold
    {
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public double Threshold { get; set; }
    }

    /// <summary>Gamma adjustment.</summary>
    [DataContract]
    public class LantavoFilterGammaAdjust
    {
        [DataMember] public double Gamma { get; set; } = 1.0;
        [DataMember] public double Brightness { get; set; }
        [DataMember] public double Contrast { get; set; }
    }

    /// <summary>Sharpening (positive) or smoothing (negative).</summary>
    [DataContract]
    public class LantavoFilterSharpSmooth
    {
        [DataMember] public int Strength { get; set; }
    }

    /// <summary>Descreening of scanned halftones.</summary>
    [DataContract]
    public class LantavoFilterDescreen
    {
        [DataMember] public int Strength { get; set; }
    }
}
