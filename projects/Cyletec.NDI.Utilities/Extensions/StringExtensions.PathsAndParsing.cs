/*
 * String helpers for parsing text and comparing paths. IsSubPathOf relies on WithEnding to add a
 * trailing separator, and WithEnding in turn uses Right to append only the missing tail of an
 * ending.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Cyletec.NDI.Utilities.Extensions {
	public static partial class StringExtensions {
		public static string RemoveLeadingNumbers(this string str) {
			if (string.IsNullOrEmpty(str)) {
				return string.Empty;
			}

			var parts = str.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// Example: "12 Foo Bar" gives "Foo Bar", while "12" has no space and gives an empty
			// string. If the first word has any non-digit, the input is returned unchanged.
			if (parts.Any() && parts[0].All(char.IsDigit)) {
				var spaceIndex = str.IndexOf(' ');
				return spaceIndex < 0 ? string.Empty : str.Substring(spaceIndex).TrimStart();
			}
			return str;
		}

		public static bool IsSubPathOf(this string path, string baseDirPath) {
			// Both paths get a trailing backslash so that "C:\ab" is not treated as inside "C:\a".
			// A path equal to the base returns true.
			var normalizedPath = Path.GetFullPath(path.Replace('/', '\\').WithEnding("\\"));
			var normalizedBaseDirPath = Path.GetFullPath(baseDirPath.Replace('/', '\\').WithEnding("\\"));

			return normalizedPath.StartsWith(normalizedBaseDirPath, StringComparison.OrdinalIgnoreCase);
		}

		public static string WithEnding(this string str, string ending) {
			if (str == null) {
				return ending;
			}
			var result = str;
			// Add missing endings
			for (var i = 0; i <= ending.Length; i++) {
				var tmp = result + Right(ending, i);
				if (tmp.EndsWith(ending)) {
					return tmp;
				}
			}
			return result;
		}

		public static string Right(this string value, int length) {
			if (value == null) {
				throw new ArgumentNullException("value");
			}
			if (length < 0) {
				throw new ArgumentOutOfRangeException("length", length, "Length is less than zero");
			}
			// A length at or above the string length returns the whole string.
			return (length >= value.Length) ? value : value.Substring(value.Length - length);
		}

		public static bool AsBool(this string val) {
			// Empty, null, "0", and case-insensitive "false" or "no" are false. Every other value,
			// such as "off", is true.
			if (string.IsNullOrEmpty(val) || val == "0" || val.ToLowerInvariant().Equals("false") ||
				val.ToLowerInvariant().Equals("no")) {
				return false;
			}
			return true;
		}

		public static byte[] AsBytes(this string val) {
			int loop = 0;
			// Parses pairs of hex digits, so "0aFF" gives {0x0A, 0xFF}. An odd length makes the
			// final Substring throw, and null throws before that.
			var array = new byte[val.Length / 2];
			while (val.Length > (loop * 2)) {
				int parsed = Convert.ToInt32(val.Substring(loop * 2, 2), 16);
				array[loop++] = Convert.ToByte(parsed);
			}
			return array;
		}

		/// <summary>
		/// Determines whether the path is an absolute UNC network path.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool IsNetworkPath(this string path) {
			Uri uriResult;
			// Only absolute UNC URIs match, such as "\\server\share". Relative paths and
			// drive-letter paths return false.
			return (Uri.TryCreate(path, UriKind.Absolute, out uriResult) && uriResult.IsUnc);
		}
	}
}
