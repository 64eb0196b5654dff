// Stand-in for the Windows pipe security of System.IO.Pipes, which Mono on Linux can't map to
// its users. The rules are accepted; nothing here enforces them.
using System.Security.AccessControl;

namespace System.IO.Pipes
{
    public sealed class PipeAccessRule
    {
        public PipeAccessRule(string identity, PipeAccessRights rights, AccessControlType type)
        {
        }
    }

    public class PipeSecurity
    {
        public void AddAccessRule(PipeAccessRule rule)
        {
        }
    }
}
