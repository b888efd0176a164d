using De.Lantavo.Common;
using De.Lantavo.Client.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Der Zweck dieser Klasse ist das bereitstellen von Methoden
  /// und Features für die Vervollständigung des <see cref="LantavoRollWidthMapping"/>
  /// Models.
  /// </summary>
  public class LantavoRollWidthMappingHelper : LantavoRollWidthMapping, INotifyPropertyChanged
  {
    /// <summary>
    /// Die Medieneinstellungen, der aktuelle Wert, der immer im Core hinterlegt ist,
    /// versuchen wir in <see cref="MediaSize"/> zu bekommen.
    /// </summary>
    private LantavoRollSizeInfoHelper _mediaSize;

    /// <summary>
    /// Wir versuchen die von der Einbettung vorgegebenen <see cref="LantavoRollSizeInfoHelper"/>s
    /// Rollengröße in <see cref="AvailableMediaSizes"/> zu bekommen. Es besteht keine obligatorik
    /// die Mediengrössen vorzugeben.
    /// </summary>
    private IEnumerable<LantavoRollSizeInfoHelper> _availableMediaSizes;

    /// <summary>
    /// Wir versuchen ein passendes <see cref="LantavoFoldingProgram"/> in
    /// <see cref="FoldingProgram"/> in der Eigenschaft <see cref="LantavoRollWidthMapping.FoldingProgramNumber"/>
    /// zu bekommen.
    /// </summary>
    private LantavoFoldingProgram _foldingProgram;

    /// <summary>
    /// Hier werden die vom Oberflächenentwickler zur Verfügung gestellten <see cref="LantavoFoldingProgram"/> gehalten.
    /// </summary>
    private IEnumerable<LantavoFoldingProgram> _availableFoldingPrograms;

    /// <summary>
    /// Wir versuchen die von der Einbettung vorgegebenen <see cref="T:LantavoRollSizeInfo"/>s
    /// Rollengröße in <see cref="AvailableMediaSizes"/> zu bekommen. Es besteht keine obligatorik
    /// die Mediengrössen vorzugeben. Gibt es die Eigenschaft nicht ist die
    /// Eigenschaft immer <c>Null</c> (leer, nicht vorhanden).
    /// </summary>
    public LantavoRollSizeInfoHelper MediaSize
    {
      get
      {
        return _mediaSize;
      }

      set
      {
        if (_mediaSize != value)
        {
          _mediaSize = value;
          OnPropertyChanged(nameof(MediaSize));
        }
      }
    }
    /// <summary>
    /// Wir versuchen die von der Einbettung vorgegebenen <see cref="LantavoRollSizeInfoHelper"/>s
    /// Rollengröße in <see cref="AvailableMediaSizes"/> zu bekommen. Es besteht keine obligatorik
    /// die Mediengrössen vorzugeben.
    /// </summary>
    public IEnumerable<LantavoRollSizeInfoHelper> AvailableMediaSizes
    {
      get
      {
        return _availableMediaSizes;
      }

      set
      {
        if (_availableMediaSizes != value)
        {
          _availableMediaSizes = value;
          OnPropertyChanged(nameof(AvailableMediaSizes));
        }
      }
    }

    /// <summary>
    /// Wir versuchen ein passendes <see cref="LantavoFoldingProgram"/> in
    /// <see cref="FoldingProgram"/> in der Eigenschaft <see cref="LantavoRollWidthMapping.FoldingProgramNumber"/>
    /// zu bekommen.
    /// </summary>
    public LantavoFoldingProgram FoldingProgram
    {
      get
      {
        return _foldingProgram;
      }

      set
      {
        if (_foldingProgram != value)
        {
          _foldingProgram = value;
          OnPropertyChanged(nameof(FoldingProgram));
        }
      }
    }

    /// <summary>
    /// Hier werden die vom Oberflächenentwickler zur Verfügung gestellten <see cref="LantavoFoldingProgram"/> gehalten.
    /// </summary>
    public IEnumerable<LantavoFoldingProgram> AvailableFoldingPrograms
    {
      get
      {
        return _availableFoldingPrograms;
      }

      set
      {
        if (_availableFoldingPrograms != value)
        {
          _availableFoldingPrograms = value;
          OnPropertyChanged(nameof(AvailableFoldingPrograms));
        }
      }
    }

    /// <summary>
    /// Konstruktor, der ohne Übergabe von Parametern arbeitet und nur die
    /// Überwachung der eigenen Eigenschaftsänderungen registriert.
    /// </summary>
    public LantavoRollWidthMappingHelper()
    {
      // Both available lists stay null here until they are assigned, and the lookups are skipped
      // while a list is null.
      PropertyChanged += This_PropertyChanged;
    }

    /// <summary>
    /// Konstruktor der ein <see cref="LantavoRollWidthMapping"/> übergeben bekommt
    /// und die entsprechenden <see cref="T:LantavoRollSizeInfo"/> und <see cref="LantavoFoldingProgram"/>
    /// bekommt.
    /// </summary>
    /// <param name="source">Das <see cref="LantavoRollWidthMapping"/>, welches in diesem Objekt
    /// verpackt wird.</param>
    /// <param name="mediaSizes">Alle verfügbaren Medien, die von der Einbettung
    /// vorgegeben werden.</param>
    /// <param name="foldingPrograms">Alle verfügbaren Faltprogramme, die von der Einbettung
    /// vorgegeben werden.</param>
    public LantavoRollWidthMappingHelper(LantavoRollWidthMapping source, IEnumerable<LantavoRollSizeInfoHelper> mediaSizes, IEnumerable<LantavoFoldingProgram> foldingPrograms)
      : base(source)
    {
      // The handler is attached only after both lookups, so the initial matches do not write
      // RollWidth, MediaSizeId or FoldingProgramNumber back into the wrapped mapping. A null list
      // throws, while an empty list is accepted and simply yields no selection.
      _availableMediaSizes = mediaSizes ?? throw new ArgumentNullException(nameof(mediaSizes));
      CalculateCurrentMediaSize();


      _availableFoldingPrograms = foldingPrograms ?? throw new ArgumentNullException(nameof(foldingPrograms));
      CalculateCurrentFoldingProgram();

      PropertyChanged += This_PropertyChanged;
    }

    /// <summary>
    /// Ermittelt die aktuelle <see cref="T:LantavoRollSizeInfo"/> in Abhängigkeit der Rollengröße.
    /// </summary>
    private void CalculateCurrentMediaSize()
    {
      // A null list keeps the current MediaSize instead of clearing it.
      if (_availableMediaSizes != null)
      {
        // Yields null when no size has this width, which clears a previous selection. When several
        // sizes share a width, the first one in the list wins.
        MediaSize = _availableMediaSizes.FirstOrDefault(x => x.FeederMediaSizeWidth == RollWidth);
      }
    }

    /// <summary>
    /// Ermittelt das aktuelle <see cref="LantavoFoldingProgram"/> in Abhängigkeit
    /// der <see cref="LantavoRollWidthMapping.FoldingProgramNumber"/>.
    /// </summary>
    private void CalculateCurrentFoldingProgram()
    {
      if (_availableFoldingPrograms != null)
      {
        // Matched by Index against FoldingProgramNumber. No match gives null, and with duplicate
        // indexes the first one wins.
        FoldingProgram = _availableFoldingPrograms.FirstOrDefault(x => x.Index == FoldingProgramNumber);
      }
    }

    /// <summary>
    /// This handler keeps each pair in step in both directions: RollWidth with MediaSize, and
    /// FoldingProgramNumber with FoldingProgram. Writing RollWidth from a chosen size can run the
    /// lookup again, and the lookup may then pick an earlier size of the same width.
    /// </summary>
    private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Exceptions are traced and not passed back to the setter that raised the change.
      try
      {
        switch (e.PropertyName)
        {
          case nameof(RollWidth):
          case nameof(AvailableMediaSizes):
            CalculateCurrentMediaSize();
            break;

          case nameof(MediaSize):
            // A null selection leaves RollWidth and MediaSizeId as they are, so a width without a
            // matching size keeps its value.
            if (MediaSize != null)
            {
              RollWidth = MediaSize.FeederMediaSizeWidth;
              MediaSizeId = MediaSize.FeederMediaSizeId;
            }

            break;

          case nameof(FoldingProgramNumber):
          case nameof(AvailableFoldingPrograms):
            CalculateCurrentFoldingProgram();
            break;

          case nameof(FoldingProgram):
            // A null program leaves FoldingProgramNumber unchanged.
            if (FoldingProgram != null)
            {
              FoldingProgramNumber = FoldingProgram.Index;
            }
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }
  }
}
