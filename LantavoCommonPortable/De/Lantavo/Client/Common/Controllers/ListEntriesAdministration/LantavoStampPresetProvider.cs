/*
 * Serves stamp presets through the common list entry base class and forwards image path resolution
 * to the stamp preset controller. The constructor registers the instance as
 * providers.StampPresetProvider and keeps the controller under its stamp-specific interface, so
 * that ResolveImagePath can be forwarded to it.
 */
using System;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration {
  public class LantavoStampPresetProvider
    : LantavoListEntryProvider<LantavoStampPreset>, ILantavoStampPresetProvider {

    private readonly ILantavoStampPresetController _controller;

    public LantavoStampPresetProvider( ILantavoStampPresetController controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers )
      : base(controller, authenticationProvider) {
      // Validate and apply parameters.
      if (providers is null)
        throw new ArgumentNullException(nameof(providers));

      providers.StampPresetProvider = this;

      _controller = controller;
    }

    #region ILantavoStampPresetProvider implementation

    public string ResolveImagePath(string imageSubpathName) {
      return _controller.ResolveImagePath(imageSubpathName);
    }
    #endregion

  }

}
