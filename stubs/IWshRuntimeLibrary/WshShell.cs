// Stand-in for the Windows Script Host Object Model's shortcut object (COM, IWshRuntimeLibrary),
// which exists only on Windows. It holds only what the installer's Index calls, so the installer
// builds elsewhere. Save writes the shortcut's fields as text to the file at its path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public IWshShortcut CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string pathLink;

            public WshShortcut(string pathLink)
            {
                this.pathLink = pathLink;
            }

            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                File.WriteAllLines(pathLink, new[]
                {
                    "[Shortcut]",
                    "TargetPath=" + TargetPath,
                    "Arguments=" + Arguments,
                    "WorkingDirectory=" + WorkingDirectory,
                    "IconLocation=" + IconLocation,
                    "Description=" + Description,
                });
            }
        }
    }
}
