/*
 * These tests check that the licensing code refuses input it cannot verify and stores nothing when
 * it does. UserRegistry snapshots the value names under HKCU before and after an activation
 * attempt, so a refusal can be shown to write nothing there. Other tests call LicenseNumber,
 * OfflineVoucher, LicenseEvaluator, LicenseVerifier, LicenseInfo and BuildLifetime directly and
 * compare their results with expected values. The online service test goes through Refresh and
 * Activate with no licence file present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Sollavik.Licensing;
using Sollavik.Models;
using Sollavik.Services;
using Xunit;

namespace Sollavik.Tests
{
    // Everything here starts behind the licence checks: no key, code, voucher or licence file
    // made here can pass them. The program's hidden keys are absent from this build, so every
    // check refuses whatever it is given.
    public class LicensingTests
    {
        /// <summary>Every key and value name under HKCU, where LicenseService stores the licence.</summary>
        private static List<string> UserRegistry()
        {
            // Entries have the form "HKCU\sub\key=valueName". Only names are recorded, not value
            // data.
            var names = new List<string>();
            void Walk(RegistryKey key, string path)
            {
                // GetValueNames includes the default value as an empty name, so a key with a
                // default value appears as "path=".
                names.AddRange(key.GetValueNames().Select(v => path + "=" + v));
                // A subkey that cannot be opened comes back as null from OpenSubKey and is skipped
                // along with its branch.
                foreach (string sub in key.GetSubKeyNames())
                    using (RegistryKey child = key.OpenSubKey(sub))
                        if (child != null) Walk(child, path + "\\" + sub);
            }
            // The walk covers all of HKCU, so it takes as long as the user's registry is large.
            Walk(Registry.CurrentUser, "HKCU");
            return names;
        }

        [Fact]
        public void ActivateLicenseRefusesTextThatDoesNotDecodeAndStoresNothing()
        {
            Assert.NotNull(AppFolders.Data);
            // The snapshot is taken before the service is created, so anything its constructor or
            // activation writes shows up as a difference.
            var before = UserRegistry();
            var service = new LicenseService();
            // Not a code at all; then code-shaped text whose tag cannot match.
            Assert.False(service.ActivateLicense("not a key!"));
            Assert.False(service.ActivateLicense("0123456789ABCDEFGHJKMNPQRSTVWXYZ0123456789ABCDEF"));
            // The before and after lists must match in order and content, so neither refusal added
            // a key or value name.
            Assert.Equal(before, UserRegistry());
        }

        [Fact]
        public void OnlineLicenceWithoutFileIsRefusedEverything()
        {
            Assert.NotNull(AppFolders.Data);
            // The service is created with no licence file present, so every result below comes
            // from the no-file state.
            var online = new OnlineLicenseService();
            // The activation dialog opens with the fingerprint text.
            Assert.NotNull(online.FingerprintText());

            // With no file, Refresh reports NoLicense, the service does not govern, and printing
            // is denied.
            LicenseStatus status = online.Refresh();
            Assert.Equal(LicenseLevel.NoLicense, status.Level);
            Assert.False(online.Governs);
            Assert.False(online.HasLicenseFile);
            Assert.False(status.CanPrint);

            // "1234-5678" has only 8 digits. Activate returns the exact text
            // LicenseNumber.Describe gives, so the format check answers first.
            var (ok, message) = online.Activate("1234-5678");
            Assert.False(ok);
            Assert.Equal(LicenseNumber.Describe("1234-5678"), message);

            // Well formed: refused by the fingerprint rule or by the server.
            (ok, _) = online.Activate("1234-5678-9015");
            // "1234-5678-9015" passes the format check (Describe gives null for it below), yet
            // activation still fails and Governs stays false.
            Assert.False(ok);
            Assert.False(online.Governs);

            (ok, _) = online.ApplyVoucher("0000-0000-0000-0000-0000-0");
            // A voucher-shaped code is refused as well.
            Assert.False(ok);
        }

        [Fact]
        public void LicenseNumberNormalizesAndDescribesProblems()
        {
            // Normalize keeps only digits: spaces, dashes and the trailing "x" go, leaving 12
            // digits. Null becomes the empty string.
            Assert.Equal("123456789015", LicenseNumber.Normalize(" 1234-5678 9015x"));
            Assert.Equal("", LicenseNumber.Normalize(null));

            // Describe gives null for an acceptable number and a message otherwise. Surrounding
            // spaces do not count against the number.
            Assert.Null(LicenseNumber.Describe("1234-5678-9015"));
            Assert.Null(LicenseNumber.Describe(" 123456789015 "));
            Assert.NotNull(LicenseNumber.Describe(" "));
            Assert.NotNull(LicenseNumber.Describe("1234-5678-901O"));   // a letter
            Assert.NotNull(LicenseNumber.Describe("1234-5678-901"));    // 11 digits
            Assert.NotNull(LicenseNumber.Describe("1234-5678-90155"));  // 13 digits
            // Changing only the last digit, or swapping the last two, is caught. This shows the
            // last digit checks the others in a way that depends on their order.
            Assert.NotNull(LicenseNumber.Describe("1234-5678-9016"));   // check digit
            Assert.NotNull(LicenseNumber.Describe("1234-5678-9051"));   // swapped digits
        }

        [Fact]
        public void VoucherVerifyRefusesLengthCharacterAndCheckDigit()
        {
            var key = new byte[32];
            // The machine value is derived from three strings, and the same inputs are reused for
            // every Verify call.
            int machine = OfflineVoucher.Machine24("A", "B", "C");
            // The local function fixes everything but the code. The callback passed in returns
            // false for any input.
            VoucherResult Verify(string code) => OfflineVoucher.Verify(code, key, OnlineLicenseService.ProductCode, machine, _ => false, out _);

            // Without dashes the codes are 22 and 24 characters long, and both are refused for
            // length. Every other code here has 25 characters.
            Assert.Equal(VoucherResult.BadLength, Verify("ABCDE-FGHJK-MNPQR-STVWX-YZ"));
            Assert.Equal(VoucherResult.BadLength, Verify("ABCDE-FGHJK-MNPQR-STVWX-YZ01"));
            // This 25-character code has the right length, but "O" is not in the alphabet.
            Assert.Equal(VoucherResult.BadCharacter, Verify("ABCDE-FGHJK-MNPQR-STVWX-YZ0O1"));   // O is not in the alphabet
            // Lower case and spaces are accepted after normalisation, but "*" is refused as a bad
            // character.
            Assert.Equal(VoucherResult.BadCharacter, Verify("abcde fghjk mnpqr stvwx yz0*1"));

            // Of the 32 possible last characters exactly one is the check character; the other 31
            // are refused before the payload or the key are looked at.
            var results = Base32Alphabet.Select(c => Verify("7K2QM-XD4RT-9PW3H-NB6CV-JF8G" + c)).ToList();
            // Trying all 32 alphabet characters as the 25th character gives BadCheckDigit for 31
            // of them. The one remaining result is still not Ok.
            Assert.Equal(31, results.Count(r => r == VoucherResult.BadCheckDigit));
            Assert.DoesNotContain(VoucherResult.Ok, results);

            // Normalisation: case, spaces and dashes do not matter.
            Assert.Equal(Verify("7K2QM-XD4RT-9PW3H-NB6CV-JF8GA"), Verify(" 7k2qm xd4rt9pw3h-nb6cv jf8ga "));
        }

        /// <summary>
        /// 32 characters: the digits and the letters except I, L, O and U.
        /// </summary>
        private const string Base32Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

        [Fact]
        public void EvaluatorWithoutVerifiedFileGivesNoLicence()
        {
            // The callback supplies the install identifier that the fingerprint is collected with.
            var fp = MachineFingerprint.Collect(() => "install");
            var state = new LicenseLocalState();
            DateTime now = DateTime.UtcNow;

            // With no file and no error text, the status is NoLicense with no Detail.
            LicenseStatus none = LicenseEvaluator.Evaluate(null, null, fp, state, now, BuildLifetime.PublishedUtc);
            Assert.Equal(LicenseLevel.NoLicense, none.Level);
            Assert.Null(none.Detail);

            // The error text passed in comes back unchanged as Detail. The status shows a banner
            // and every capability is off.
            LicenseStatus bad = LicenseEvaluator.Evaluate(new LicenseFileJson(), "podpis nie pasuje", fp, state, now, BuildLifetime.PublishedUtc);
            Assert.Equal(LicenseLevel.NoLicense, bad.Level);
            Assert.Equal("podpis nie pasuje", bad.Detail);
            Assert.True(bad.ShowBanner);
            Assert.False(bad.HasUsableLicense || bad.CanPrint || bad.CanExport || bad.CanEditDesign);
        }

        [Fact]
        public void VerifierRefusesFilesItCannotCheck()
        {
            // These 64 bytes decode as valid Base64, so the signature passes decoding and the
            // later checks are reached.
            string sig = Convert.ToBase64String(new byte[64]);
            // The checks run in order: JSON parse, payload present, signature decodable, then key.
            // Each input fails at one step, and the out file stays null.
            Assert.Equal(VerifyResult.BadJson, LicenseVerifier.VerifyLicense("{\"payload\":", out var file, ""));
            Assert.Null(file);
            Assert.Equal(VerifyResult.NoPayload, LicenseVerifier.VerifyLicense("{\"signature\":\"" + sig + "\"}", out _, ""));
            // "x" is not valid Base64, so this payload is refused at the signature step.
            Assert.Equal(VerifyResult.NoSignature, LicenseVerifier.VerifyLicense("{\"payload\":{\"licenseNo\":\"1\"},\"signature\":\"x\"}", out _, ""));
            // An empty key string ends verification at NoKey, before any signature is checked.
            Assert.Equal(VerifyResult.NoKey, LicenseVerifier.VerifyLicense("{\"payload\":{\"licenseNo\":\"1\"},\"signature\":\"" + sig + "\"}", out file, ""));
            Assert.Null(file);
        }

        [Fact]
        public void LicenseInfoPrintsOnlyInTrialOrActiveOnALiveBuild()
        {
            foreach (BuildPhase phase in Enum.GetValues(typeof(BuildPhase)))
            {
                // Only the Dead and TrialExpiredBuild phases stop a Trial or Active licence from
                // printing. Expired and Blocked licences never print, whatever the phase.
                bool live = phase != BuildPhase.Dead && phase != BuildPhase.TrialExpiredBuild;
                Assert.Equal(live, new LicenseInfo { State = LicenseState.Trial, Build = phase }.CanPrint);
                Assert.Equal(live, new LicenseInfo { State = LicenseState.Active, Build = phase }.CanPrint);
                Assert.False(new LicenseInfo { State = LicenseState.Expired, Build = phase }.CanPrint);
                Assert.False(new LicenseInfo { State = LicenseState.Blocked, Build = phase }.CanPrint);
            }
        }

        [Fact]
        public void BuildLifetimeMovesThroughItsPhases()
        {
            // Every offset in the table below is in days from ExpiryUtc.
            DateTime end = BuildLifetime.ExpiryUtc;
            Assert.True(end > BuildLifetime.PublishedUtc);
            // Warning starts 30 days before expiry, Grace runs from expiry to 14 days after,
            // Expired from 14 to 74, Dead from 74 to 439, and TrialExpiredBuild from 439 on. Each
            // boundary belongs to the later phase, as the pairs like −30.01 and −30 show.
            var expected = new (double days, BuildPhase phase)[]
            {
                (-365, BuildPhase.Normal), (-30.01, BuildPhase.Normal), (-30, BuildPhase.Warning), (-0.01, BuildPhase.Warning),
                (0, BuildPhase.Grace), (13.99, BuildPhase.Grace), (14, BuildPhase.Expired), (73.99, BuildPhase.Expired),
                (74, BuildPhase.Dead), (438.99, BuildPhase.Dead), (439, BuildPhase.TrialExpiredBuild), (5000, BuildPhase.TrialExpiredBuild),
            };
            // BuildLifetime.Evaluate is pure in the moment it is given, so the table can probe
            // each boundary directly.
            foreach (var (days, phase) in expected)
                Assert.Equal(phase, BuildLifetime.Evaluate(end.AddDays(days)));
        }
    }
}
