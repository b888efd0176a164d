namespace De.Lantavo.Common.Model
{
  using System.Runtime.Serialization;

  /// <summary>
  /// The color management a graphics engine command works with: the color space to convert
  /// into, whether ICC conversion is used at all, and the profiles.
  /// </summary>
  [DataContract]
  public class LantavoIccContainer
  {
    [DataMember]
    public LantavoColorManagementColorSpace ColorSpace { get; set; }

    [DataMember]
    public bool UseIcc { get; set; }

    /// <summary>
    /// File name of the profile of the display the result is shown on.
    /// </summary>
    [DataMember]
    public string DisplayProfileName { get; set; }

    /// <summary>
    /// Input profile file names by input color space, taken from the profile ids of an ICC
    /// setting; a missing profile stays null.
    /// </summary>
    [DataMember]
    public string RgbInputProfileName { get; set; }

    [DataMember]
    public string CmykInputProfileName { get; set; }

    [DataMember]
    public string GreyProfileName { get; set; }

    [DataMember]
    public string LabProfileName { get; set; }

    [DataMember]
    public LantavoRenderingIntent RenderingIntent { get; set; }

    [DataMember]
    public bool RgbUseEmbeddedProfile { get; set; }

    [DataMember]
    public bool CmykUseEmbeddedProfile { get; set; }

    /// <summary>
    /// File the engine writes the conversion it builds to; every command gets its own.
    /// </summary>
    [DataMember]
    public string IccFileName { get; set; }

    /// <summary>
    /// Takes the rendering intent and the input profiles (by their ids, looked up in the profile
    /// provider) of an ICC setting.
    /// </summary>
    public void SetValuesFrom(LantavoIccSetting iccSetting, ILantavoColorProfileProvider colorProfileProvider, string iccFileName)
    {
      IccFileName = iccFileName;
      RenderingIntent = iccSetting.RenderingIntent;
      RgbUseEmbeddedProfile = iccSetting.RgbUseEmbeddedProfile;
      CmykUseEmbeddedProfile = iccSetting.CmykUseEmbeddedProfile;
      RgbInputProfileName = colorProfileProvider.FindActiveListEntryById(iccSetting.RgbInputProfileId)?.FileName;
      CmykInputProfileName = colorProfileProvider.FindActiveListEntryById(iccSetting.CmykInputProfileId)?.FileName;
      GreyProfileName = colorProfileProvider.FindActiveListEntryById(iccSetting.GreyProfileId)?.FileName;
      LabProfileName = colorProfileProvider.FindActiveListEntryById(iccSetting.LabProfileId)?.FileName;
    }

    public override string ToString()
    {
      return "ColorSpace=" + ColorSpace + ", UseIcc=" + UseIcc + ", DisplayProfileName=" + DisplayProfileName;
    }
  }
}
