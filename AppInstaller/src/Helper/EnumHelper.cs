using AppInstaller.Properties;

namespace AppInstaller.Helper
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class EnumHelper
    {
    }

    /// <summary>
    /// The installer's languages, each valued by its code (see Helper.CheckMachineLanguage).
    /// </summary>
    public enum AppLanguages
    {
        English = 1033,
        German = 1031,
        Spanish = 1034,
        French = 1036,
        Italian = 1040,
        Japanese = 1041,
        Dutch = 1043,
        Polish = 1045,
        Russian = 1049,
        Chinese = 2052,
    }
}
