using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Sollavik.Licensing
{
    /// <summary>An offline voucher applied to the licence.</summary>
    public sealed class AppliedVoucher
    {
        /// <summary>The normalised code.</summary>
        public string Code { get; set; }
        public int Index { get; set; }
        public int Days { get; set; }
        /// <summary>Day the voucher's days run from (the International.GB format).</summary>
        public string From { get; set; }
        public string AppliedUtc { get; set; }
    }

    /// <summary>
    /// What this machine remembers about the online licence: when it last ran under it, the last
    /// renewal attempt and the applied vouchers. The voucher list is sealed with an HMAC under the
    /// licence's voucher key, so a list edited by hand or carried over from another licence is
    /// dropped on load.
    /// </summary>
    public sealed class LicenseLocalState
    {
        public string LastSeenUtc { get; set; }
        public string LastRenewUtc { get; set; }
        public bool LastRenewOk { get; set; }
        public string LastRenewMessage { get; set; }
        public List<AppliedVoucher> Vouchers { get; set; } = new List<AppliedVoucher>();
        /// <summary>Base64 HMAC-SHA256 of the voucher list.</summary>
        public string VouchersMac { get; set; }

        [JsonIgnore] public DateTime? LastSeen => LicenseDates.Parse(LastSeenUtc);
        [JsonIgnore] public DateTime? LastRenew => LicenseDates.Parse(LastRenewUtc);

        /// <summary>A voucher counts as used when its index or its code was applied before.</summary>
        public bool IsVoucherUsed(int index, string normalizedCode) =>
            Vouchers.Any(v => v.Index == index || string.Equals(v.Code, normalizedCode, StringComparison.Ordinal));

        /// <summary>Never throws: a missing or damaged file gives an empty state.</summary>
        public static LicenseLocalState Load(string path, byte[] voucherKey)
        {
            LicenseLocalState state = null;
            try
            {
                if (File.Exists(path))
                    state = JsonConvert.DeserializeObject<LicenseLocalState>(File.ReadAllText(path, System.Text.Encoding.UTF8));
            }
            catch { }
            state = state ?? new LicenseLocalState();
            state.Vouchers = state.Vouchers ?? new List<AppliedVoucher>();
            string mac = voucherKey == null ? null : state.Mac(voucherKey);
            if (state.Vouchers.Count > 0 && (mac == null || state.VouchersMac != mac))
                state.Vouchers.Clear();
            return state;
        }

        /// <summary>
        /// Without a key the voucher list is stored unsealed, and so is not trusted again. A write
        /// failure is swallowed: Refresh, which saves LastSeen, must not throw.
        /// </summary>
        public void Save(string path, byte[] key)
        {
            VouchersMac = key == null ? null : Mac(key);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented), new System.Text.UTF8Encoding(false));
            }
            catch { }
        }

        private string Mac(byte[] key)
        {
            if (key.Length == 0) return null;
            string text = string.Join("\n", Vouchers.Select(v => v.Code + "|" + v.Index + "|" + v.Days + "|" + v.From + "|" + v.AppliedUtc));
            using (var hmac = new HMACSHA256(key))
                return Convert.ToBase64String(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)));
        }
    }
}
