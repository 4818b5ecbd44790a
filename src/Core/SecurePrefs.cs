/*
 * Wraps PlayerPrefs so that each logical key is stored under an HMAC-SHA256-derived name, and each
 * value is kept as Base64 text plus a truncated HMAC signature. Writes go through WriteString and
 * reads through TryReadString, which checks prefix, separator and signature and deletes entries
 * that fail the signature or Base64 decoding. The typed getters and setters build on this by
 * converting ints and bools to invariant-culture strings. The HMAC key and the
 * application-identifier salt are computed lazily and cached in static fields. The Migrate methods
 * move values from plain PlayerPrefs keys into this signed format.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace LordaTix.Core
{
    public static class SecurePrefs
    {
        // --- HMAC / per-key hashing secret ---------------------------------
        private static readonly byte[] SecretScrambled = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        private static readonly byte[] SecretMask = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// A stored value has the form prefix, data Base64, separator, signature; TryReadString
        /// rejects any entry without this prefix.
        /// </summary>
        private const string ValuePrefix = "v1$";
        private const string Separator = "|";

        private static byte[] keyCache;
        private static string bundleSaltCache;

        private static byte[] Secret
        {
            get
            {
                // The key is the byte-wise XOR of the two arrays, built on first use and then
                // reused for every HMAC.
                if (keyCache != null) return keyCache;
                byte[] s = new byte[SecretScrambled.Length];
                for (int i = 0; i < s.Length; i++)
                {
                    s[i] = (byte)(SecretScrambled[i] ^ SecretMask[i]);
                }
                keyCache = s;
                return keyCache;
            }
        }

        private static string BundleSalt
        {
            get
            {
                if (bundleSaltCache != null) return bundleSaltCache;
                try
                {
                    // The application identifier is folded into both key hashing and signing, so
                    // entries made under one identifier don't match under another; if reading it
                    // throws, an empty salt is cached instead.
                    bundleSaltCache = Application.identifier ?? string.Empty;
                }
                catch
                {
                    bundleSaltCache = string.Empty;
                }
                return bundleSaltCache;
            }
        }

        // --- Public API ----------------------------------------------------
        public static bool HasKey(string key)
        {
            // Checks only that the hashed name exists, so an entry that would fail verification
            // still counts as present until a read deletes it.
            return PlayerPrefs.HasKey(HashKey(key));
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(HashKey(key));
        }

        /// <summary>
        /// None of the setters flush, so writes persist only after this call or a migration.
        /// </summary>
        public static void Save()
        {
            PlayerPrefs.Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string raw;
            // Missing, malformed or rejected entries and text that isn't an integer all return the
            // default.
            if (!TryReadString(key, out raw)) return defaultValue;
            int parsed;
            if (!int.TryParse(raw,
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture,
                out parsed))
            {
                return defaultValue;
            }
            return parsed;
        }

        public static void SetInt(string key, int value)
        {
            WriteString(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string raw;
            if (!TryReadString(key, out raw)) return defaultValue;
            return raw;
        }

        public static void SetString(string key, string value)
        {
            WriteString(key, value ?? string.Empty);
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            // Any stored nonzero integer reads as true, and the bool default is passed through as
            // 1 or 0.
            return GetInt(key, defaultValue ? 1 : 0) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        /// <summary>
        /// One-time legacy migration: if the secure key is empty AND the legacy
        /// plain key has a value, copies it into the secure store and deletes
        /// the legacy entry.
        /// </summary>
        public static int MigrateIntFromPlain(string legacyPlainKey, string newKey, int defaultValue = 0)
        {
            // When neither key exists, the default is written to the signed store, so the next
            // call takes this first branch.
            if (HasKey(newKey)) return GetInt(newKey, defaultValue);
            if (!PlayerPrefs.HasKey(legacyPlainKey))
            {
                SetInt(newKey, defaultValue);
                return defaultValue;
            }
            // The legacy value is copied, then the plain key is deleted and saved straight away.
            int legacy = PlayerPrefs.GetInt(legacyPlainKey, defaultValue);
            SetInt(newKey, legacy);
            PlayerPrefs.DeleteKey(legacyPlainKey);
            PlayerPrefs.Save();
            return legacy;
        }

        public static string MigrateStringFromPlain(string legacyPlainKey, string newKey, string defaultValue = "")
        {
            if (HasKey(newKey)) return GetString(newKey, defaultValue);
            if (!PlayerPrefs.HasKey(legacyPlainKey))
            {
                SetString(newKey, defaultValue);
                return defaultValue;
            }
            string legacy = PlayerPrefs.GetString(legacyPlainKey, defaultValue);
            SetString(newKey, legacy);
            PlayerPrefs.DeleteKey(legacyPlainKey);
            PlayerPrefs.Save();
            return legacy;
        }

        // --- Internal read / write -----------------------------------------
        private static bool TryReadString(string key, out string value)
        {
            value = null;
            string hashed = HashKey(key);
            // A missing key yields null, and an empty string is treated the same as missing.
            string stored = PlayerPrefs.GetString(hashed, null);
            if (string.IsNullOrEmpty(stored)) return false;
            if (!stored.StartsWith(ValuePrefix, StringComparison.Ordinal)) return false;

            string body = stored.Substring(ValuePrefix.Length);
            int sep = body.IndexOf(Separator, StringComparison.Ordinal);
            // Rejects an empty data part (sep 0) and an empty signature (separator last). A value
            // written by SetString as empty encodes to empty Base64 and so reads back as the
            // default.
            if (sep <= 0 || sep >= body.Length - 1) return false;
            string dataB64 = body.Substring(0, sep);
            string sigB64 = body.Substring(sep + 1);

            // The signature covers the hashed key and the data, so a value copied under another
            // key fails verification and is deleted.
            string expectedSig = Sign(hashed + "$" + dataB64);
            if (!ConstantTimeEquals(sigB64, expectedSig))
            {
                PlayerPrefs.DeleteKey(hashed);
                return false;
            }

            try
            {
                byte[] dataBytes = Convert.FromBase64String(dataB64);
                value = Encoding.UTF8.GetString(dataBytes);
                return true;
            }
            catch
            {
                PlayerPrefs.DeleteKey(hashed);
                return false;
            }
        }

        private static void WriteString(string key, string value)
        {
            string hashed = HashKey(key);
            string dataB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            // This input must match what TryReadString recomputes, or every stored value fails
            // verification.
            string sigB64 = Sign(hashed + "$" + dataB64);
            PlayerPrefs.SetString(hashed, ValuePrefix + dataB64 + Separator + sigB64);
        }

        private static string HashKey(string logicalKey)
        {
            using (var h = new HMACSHA256(Secret))
            {
                // The "k$" and "s$" prefixes keep key hashing and value signing apart although
                // both use the same HMAC key.
                byte[] mac = h.ComputeHash(Encoding.UTF8.GetBytes("k$" + BundleSalt + "$" + logicalKey));
                // 12 MAC bytes encode to exactly 16 Base64 characters, with no padding.
                return ToBase64Url(mac, 12);
            }
        }

        private static string Sign(string data)
        {
            using (var h = new HMACSHA256(Secret))
            {
                byte[] mac = h.ComputeHash(Encoding.UTF8.GetBytes("s$" + BundleSalt + "$" + data));
                // 16 MAC bytes give 24 Base64 characters, and trimming the two '=' leaves 22.
                return ToBase64Url(mac, 16);
            }
        }

        private static string ToBase64Url(byte[] bytes, int length)
        {
            int take = Math.Min(length, bytes.Length);
            string b64 = Convert.ToBase64String(bytes, 0, take);
            // Uses the URL-safe alphabet without padding, so no output contains '+', '/' or '='.
            return b64.Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        private static bool ConstantTimeEquals(string a, string b)
        {
            if (a == null || b == null) return false;
            if (a.Length != b.Length) return false;
            int diff = 0;
            // Differences are ORed over every character with no early exit, so the loop time
            // depends only on the length.
            for (int i = 0; i < a.Length; i++) diff |= a[i] ^ b[i];
            return diff == 0;
        }
    }
}
