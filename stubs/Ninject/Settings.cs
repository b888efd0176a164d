// Stand-in for Ninject's INinjectSettings (Ninject is not served here): only the flag the client sets.
namespace Ninject
{
    public interface INinjectSettings
    {
        /// <summary>When false, a binding that yields null fails the activation.</summary>
        bool AllowNullInjection { get; set; }
    }

    public class NinjectSettings : INinjectSettings
    {
        public bool AllowNullInjection { get; set; }
    }
}
