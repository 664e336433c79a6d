// Stand-in for Windows accounts (WindowsIdentity, WindowsPrincipal, WindowsBuiltInRole), which
// these machines lack. The administrator is root: only an effective user id of 0 is in the role.
using System.Runtime.InteropServices;

namespace System.Security.Principal
{
    public enum WindowsBuiltInRole
    {
        Administrator = 544
    }

    public class WindowsIdentity
    {
        [DllImport("libc")]
        private static extern uint geteuid();

        private readonly uint userId;

        private WindowsIdentity(uint userId)
        {
            this.userId = userId;
        }

        public static WindowsIdentity GetCurrent()
        {
            return new WindowsIdentity(geteuid());
        }

        internal bool IsRoot
        {
            get { return userId == 0; }
        }
    }

    public class WindowsPrincipal
    {
        private readonly WindowsIdentity identity;

        public WindowsPrincipal(WindowsIdentity ntIdentity)
        {
            identity = ntIdentity;
        }

        public bool IsInRole(WindowsBuiltInRole role)
        {
            return role == WindowsBuiltInRole.Administrator && identity.IsRoot;
        }
    }
}
