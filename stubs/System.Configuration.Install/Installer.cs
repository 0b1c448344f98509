// Stand-in for System.Configuration.Install's Installer: the base of a setup step that an
// installer host runs with its parameters in Context. The base Install and Commit steps have no
// work of their own.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace System.Configuration.Install
{
    public class Installer : Component
    {
        public InstallContext Context { get; } = new InstallContext();

        public virtual void Install(IDictionary stateSaver)
        {
        }

        public virtual void Commit(IDictionary savedState)
        {
        }
    }

    /// <summary>The parameters the installer host passes (targetdir, culture...).</summary>
    public class InstallContext
    {
        public StringDictionary Parameters { get; } = new StringDictionary();
    }
}
