using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Sollavik.Licensing
{
    /// <summary>The licence file the server hands out: a payload and the vendor's signature of it.</summary>
    public sealed class LicenseFileJson
    {
        [JsonProperty("payload")] public LicensePayloadJson Payload { get; set; }
        /// <summary>Base64 Ed25519 signature of the payload's compact JSON text.</summary>
        [JsonProperty("signature")] public string Signature { get; set; }
    }

    public sealed class LicensePayloadJson
    {
        [JsonProperty("licenseNo")] public string LicenseNo { get; set; }
        [JsonProperty("clientName")] public string ClientName { get; set; }
        [JsonProperty("plan")] public string Plan { get; set; }
        /// <summary>Last day of the term, yyyy-MM-dd; empty for a licence without end.</summary>
        [JsonProperty("validUntil")] public string ValidUntil { get; set; }
        /// <summary>Base64 key that this licence's offline vouchers are signed with.</summary>
        [JsonProperty("voucherKey")] public string VoucherKey { get; set; }
        /// <summary>The fingerprint parts the licence was issued to.</summary>
        [JsonProperty("fpBoard16")] public string FpBoard16 { get; set; }
        [JsonProperty("fpMachine16")] public string FpMachine16 { get; set; }
        [JsonProperty("fpInstall16")] public string FpInstall16 { get; set; }
    }

    public enum VerifyResult { Ok, BadJson, NoPayload, NoSignature, NoKey, BadSignature }

    public static class LicenseVerifier
    {
        /// <summary>
        /// Checks the vendor's signature with the Base64 Ed25519 public key. The file is handed out
        /// only when the result is Ok.
        /// </summary>
        public static VerifyResult VerifyLicense(string json, out LicenseFileJson file, string publicKey)
        {
            file = null;
            try
            {
                JObject root = JObject.Parse(json);
                if (!(root["payload"] is JObject payload)) return VerifyResult.NoPayload;
                byte[] signature = Base64((root["signature"] as JValue)?.Value as string);
                if (signature == null || signature.Length != Ed25519PrivateKeyParameters.SignatureSize) return VerifyResult.NoSignature;
                Ed25519PublicKeyParameters key = PublicKey(publicKey);
                if (key == null) return VerifyResult.NoKey;

                byte[] signed = System.Text.Encoding.UTF8.GetBytes(payload.ToString(Formatting.None));
                var verifier = new Ed25519Signer();
                verifier.Init(false, key);
                verifier.BlockUpdate(signed, 0, signed.Length);
                if (!verifier.VerifySignature(signature)) return VerifyResult.BadSignature;

                file = root.ToObject<LicenseFileJson>();
                return VerifyResult.Ok;
            }
            catch (JsonException) { return VerifyResult.BadJson; }
        }

        private static Ed25519PublicKeyParameters PublicKey(string text)
        {
            byte[] key = Base64(text);
            if (key == null || key.Length != Ed25519PublicKeyParameters.KeySize) return null;
            try { return new Ed25519PublicKeyParameters(key, 0); }
            catch (ArgumentException) { return null; }
        }

        private static byte[] Base64(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try { return Convert.FromBase64String(text); }
            catch (FormatException) { return null; }
        }
    }

    public static class SigningContract
    {
        /// <summary>The licence's voucher key as bytes; null when it is missing, not Base64 or too
        /// short to be a key.</summary>
        public static byte[] DecodeVoucherKey(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                byte[] key = Convert.FromBase64String(text);
                return key.Length >= 16 ? key : null;
            }
            catch (FormatException) { return null; }
        }
    }

    public static class LicenseDates
    {
        /// <summary>ISO-8601 UTC to the second, e.g. 2025-03-01T08:30:00Z.</summary>
        public static string Iso(DateTime value) =>
            value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Reads Iso's text back as UTC; null for empty or unreadable text.</summary>
        internal static DateTime? Parse(string text) =>
            DateTime.TryParseExact(text, "yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime parsed)
                ? parsed : (DateTime?)null;
    }
}
