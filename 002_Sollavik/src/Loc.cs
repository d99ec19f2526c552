/*
 * Fixed Bulgarian texts for the licence window shown when printing: the window title, a notice
 * that the version has expired, and a request for a licence or trial.
 */
namespace Sollavik
{
    /// <summary>Текстове на прозореца за лиценза при печат.</summary>
    public static class Loc
    {
        public static string AppTitle => "Етикатор";
        public static string LicenseExpiredMessage => "Тази версия е изтекла и вече не печата. Инсталирайте новата версия.";
        public static string NeedLicenseMessage => "За печат е нужен валиден лиценз или пробен период.";
    }
}
