using AppInstaller.Properties;

namespace AppInstaller.Helper
{
    /// <summary>
    /// Holds no members.
    /// </summary>
    public class EnumHelper
    {
    }
}
