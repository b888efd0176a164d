using System;
using System.Xml.Serialization;

namespace De.Lantavo.Common.Components
{
    #region Documentation
    /// <summary>
    /// Defines the <see cref="ILantavoOfflineServerMarshal" />
    /// <br/>
    /// This interface provides public functions and properties to start, stop and query an offline server.
    /// </summary>
    #endregion Documentation
    public interface ILantavoOfflineServerMarshal : IDisposable
    {

        #region Properties

        #region Documentation
        /// <summary>
        /// The offline server indicator
        /// <br/>
        /// True means the server is started otherwise false.
        /// </summary>
        #endregion Documentation
        bool IsOfflineServerRunning { get; }

        #endregion Properties

        #region Methods

        #region Documentation
        /// <summary>
        /// Starts the offline server.
        /// </summary>
        /// <param name="serverType">Type of the server.</param>
        /// <param name="fileNameAppendage">The file name appendage.</param>
        #endregion Documentation
        void StartOfflineServer(LantavoServerType serverType, string fileNameAppendage);

        #region Documentation
        /// <summary>
        /// Stops the offline server
        /// </summary>
        #endregion Documentation
        void StopOfflineServer();

        #region Documentation
        /// <summary>
        /// Gets the server static data.
        /// </summary>
        /// <param name="isOfflineServer">if set to <c>true</c> the static data of the offline server is requested.</param>
        #endregion Documentation
        ILantavoServerStaticData GetStaticData(bool isOfflineServer);
        #endregion Methods


    }
}
