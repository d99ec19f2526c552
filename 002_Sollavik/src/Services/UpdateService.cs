using System.Reflection;

namespace Sollavik.Services
{
    /// <summary>Версия программы и проверка обновлений.</summary>
    public static class UpdateService
    {
        public static string CurrentVersion => OnlineLicenseService.AppVersion;
    }
}
