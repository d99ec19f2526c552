using System;
using System.IO;

namespace Sollavik.Services
{
    /// <summary>Шаблоны этикеток и их картинки в папке данных программы.</summary>
    public class TemplateService
    {
        private static readonly string DataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), LOC.FOLDER_APP);

        /// <summary>Картинки, добавленные в шаблоны.</summary>
        public static string ImagesDir => Path.Combine(DataDir, "Images");

        /// <summary>Снимки товаров по коду (из Сметалото); папка по умолчанию для полей-картинок.</summary>
        public static string GoodsImagesDir => Path.Combine(DataDir, "GoodsImages");
    }
}
