using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Sollavik.Services
{
    public static partial class UpdateService
    {
        /// <summary>
        /// Читает манифест обновлений по адресу из настроек. Ошибка (нет адреса, сервер не отвечает,
        /// манифест не читается) возвращается в Error, а не бросается.
        /// </summary>
        public static UpdateCheck Check(string manifestUrl)
        {
            try
            {
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                    return new UpdateCheck { Manifest = JsonConvert.DeserializeObject<UpdateManifest>(web.DownloadString(manifestUrl)) };
            }
            catch (Exception ex)
            {
                return new UpdateCheck { Error = ex.Message };
            }
        }
    }

    /// <summary>Манифест обновлений: последняя выпущенная версия.</summary>
    public class UpdateManifest
    {
        public string Version { get; set; }
        /// <summary>Дата выпуска; строки сравниваются порядково.</summary>
        public string Published { get; set; }
        public bool Mandatory { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>Итог проверки обновлений.</summary>
    public class UpdateCheck
    {
        public string Error { get; set; }
        public UpdateManifest Manifest { get; set; }
        public string Version => Manifest?.Version;
        public bool Mandatory => Manifest?.Mandatory == true;
        public string Notes => Manifest?.Notes;

        /// <summary>Версия в манифесте новее запущенной.</summary>
        public bool HasUpdate => System.Version.TryParse(Version, out var offered)
            && System.Version.TryParse(UpdateService.CurrentVersion, out var running) && offered > running;
    }
}
