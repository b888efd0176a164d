/*
 * Loads a graphics engine assembly at run time and builds its factory through reflection.
 * CreateGraphicsEngineFactory tries the given engine name first, falls back to the default
 * assembly in the application base directory, and throws if neither yields a factory.
 * DoCreateGraphicsEngineFactory instantiates the first type in the assembly that can be assigned
 * to the factory interface. ClientProcessPath is separate and builds the client executable path
 * from the settable GraphicsEngineFolder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using De.Lantavo.Common;

namespace De.Lantavo.GraphicsEngine {
    /// <summary>Creates an instance of <see cref="ILantavoGraphicsEngineAbstractFactory" />.</summary>
    public static class LantavoGraphicsEngineFactoryFactory {
        #region Fields

        private const string DEFAULT_GENGINE_DLL = "LantavoManagedCore.dll";
        private const string GENGINE_CLIENT_EXE = "LantavoGraphicsEngineClient.exe";

        #endregion

        #region Properties

        /// <summary>Gets or sets the graphics engine folder.</summary>
        public static string GraphicsEngineFolder { get; set; } = string.Empty;

        #endregion

        #region Methods

        /// <summary>Gets the client process path.</summary>
        /// <returns>The client process path.</returns>
        public static string ClientProcessPath() {
            // A null folder counts as empty, so the result is then only the executable name and
            // resolves against the current directory.
            var clientProcessPath = Path.Combine(GraphicsEngineFolder ?? string.Empty, GENGINE_CLIENT_EXE);
            LantavoTracer.TraceInfo("Returned the graphics engine path {0}.", clientProcessPath);
            return clientProcessPath;
        }

        /// <summary>Creates the graphics engine factory.</summary>
        /// <param name="graphicsEngineName">Name of the graphics engine.</param>
        /// <param name="verbose">if set to <c>true</c> [verbose].</param>
        /// <returns>
        /// An instance implementing <see cref="ILantavoGraphicsEngineAbstractFactory" />.
        /// </returns>
        public static ILantavoGraphicsEngineAbstractFactory CreateGraphicsEngineFactory(string graphicsEngineName, bool verbose) {
            ILantavoGraphicsEngineAbstractFactory result = null;
            if (!string.IsNullOrEmpty(graphicsEngineName)) {
                result = DoCreateGraphicsEngineFactory(graphicsEngineName, verbose);
            }
            // The fallback runs only when the first attempt returns null; if loading the named
            // assembly throws, the exception propagates and no fallback is tried.
            if (result == null) {
                // This path is already rooted, so the second Path.Combine inside
                // DoCreateGraphicsEngineFactory keeps it unchanged.
                result = DoCreateGraphicsEngineFactory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DEFAULT_GENGINE_DLL), verbose);
            }
            if (result == null) {
                throw new InvalidOperationException("FATAL: Unable to create Graphics Engine Factory.");
            }
            return result;
        }

        private static ILantavoGraphicsEngineAbstractFactory DoCreateGraphicsEngineFactory(string graphicsEngineName, bool verbose) {
            if (string.IsNullOrEmpty(graphicsEngineName)) {
                throw new ArgumentException("Invalid graphics engine path.");
            }

            ILantavoGraphicsEngineAbstractFactory result = null;
            LantavoTracer.TraceInfo("Trying to load Graphics Engine from {0}...", graphicsEngineName);
            // Find all types that implement the interface ILantavoGraphicsEngineAbstractFactory
            var factoryTypes = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, graphicsEngineName)).GetTypes().Where(x => typeof(ILantavoGraphicsEngineAbstractFactory).IsAssignableFrom(x));
            if (factoryTypes.Any()) {
                // The chosen type needs a public constructor taking a string and a bool, otherwise
                // Activator.CreateInstance throws.
                result = (ILantavoGraphicsEngineAbstractFactory)Activator.CreateInstance(factoryTypes.First(), AppDomain.CurrentDomain.BaseDirectory, verbose);
            }

            return result;
        }

        #endregion
    }
}
