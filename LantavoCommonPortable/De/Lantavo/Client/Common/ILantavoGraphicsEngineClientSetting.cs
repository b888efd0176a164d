/*
 * Graphics engine options added to the client setting: verbose mode, idle engine handling, thread
 * count, data and debug paths, maximum text render size and a gamut check switch.
 */
namespace De.Lantavo.Client.Common
{
    public interface ILantavoGraphicsEngineClientSetting : ILantavoClientSetting
    {
        bool GffVerboseMode { get; set; }
        bool GffKillIdleGraphicsEngines { get; set; }
        int NumberOfGffThreads { get; set; }
        string GraphicsEngineDataPath { get; set; }
        string GraphicsEngineDebugPath { get; set; }
        int MaximumTextRenderSize { get; set; }
        bool UseCheckGamutEx { get; set; }
    }
}
