using System.Reflection;

namespace Sollavik.Services
{
    /// <summary>Версия программы и проверка обновлений.</summary>
    public static partial class UpdateService
    {
        public static string CurrentVersion => OnlineLicenseService.AppVersion;
    }
}
