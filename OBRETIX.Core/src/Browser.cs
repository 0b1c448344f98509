/*
 * Plain data holder with four settable string properties and a parameterless constructor.
 */
namespace OBRETIX.Core.TO
{
    public class Browser
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string IconPath { get; set; }
        public string Version { get; set; }

        public Browser() { }
    }
}
