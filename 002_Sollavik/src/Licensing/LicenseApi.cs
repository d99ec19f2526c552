namespace Sollavik.Licensing
{
    /// <summary>Answer of a licence-server call (activation, renewal).</summary>
    public sealed class LicenseApiResult
    {
        /// <summary>The server was reached at all.</summary>
        public bool Reached { get; set; }
        public bool Ok { get; set; }
        /// <summary>The signed licence file, when the server issued one.</summary>
        public string RawJson { get; set; }
        public string Error { get; set; }
        public string Hint { get; set; }
    }

    public sealed class DemoPingResult
    {
        public bool Reached { get; set; }
        /// <summary>Licence number the server has attached to this demo installation, if any.</summary>
        public string LicenseNo { get; set; }
    }

    /// <summary>The licence server's calls (stubs/LicenseApi.Server.cs) and what is told locally.</summary>
    public static partial class LicenseApi
    {
        /// <summary>Text for the user about a licence file that failed verification.</summary>
        public static string Explain(VerifyResult result)
        {
            switch (result)
            {
                case VerifyResult.Ok: return "Licencja jest poprawna.";
                case VerifyResult.BadJson: return "Plik licencji jest uszkodzony.";
                case VerifyResult.NoPayload: return "Plik licencji nie zawiera danych licencji.";
                case VerifyResult.NoSignature: return "Plik licencji nie jest podpisany.";
                case VerifyResult.NoKey: return "Ta wersja programu nie może sprawdzić podpisu licencji.";
                case VerifyResult.BadSignature: return "Podpis pliku licencji jest nieprawidłowy.";
                default: return "Nie udało się sprawdzić pliku licencji.";
            }
        }
    }
}
