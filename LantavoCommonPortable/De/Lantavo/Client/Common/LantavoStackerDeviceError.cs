namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The errors of the stacker a finishing device reports, each shown with its own text.
    /// </summary>
    public enum LantavoStackerDeviceError
    {
        HighSensorError,
        LowSensorError,
        MotorError,
        PusherMotorError,
        PusherHomeSensorError
    }
}
