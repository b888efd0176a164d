// Stand-in for NSspi (Windows SSPI wrapper, not served): a credential handle for a security
// package. The callers only hold it.
namespace NSspi.Credentials
{
    public class Credential
    {
        public Credential(string packageName)
        {
            PackageName = packageName;
        }

        public string PackageName { get; }
    }
}
