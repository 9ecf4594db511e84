/*
 * Treats a character as half-width when it takes one byte in Shift_JIS. The number and alphabet
 * checks run IsHalf first and then test every character. An empty string passes both of them but
 * fails IsHalfKatakana, because that pattern needs at least one character.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace PelriMex.util
{
	public static class StringExtension
	{
		public static int ByteSize(this string value)
		{
			var encoding = Encoding.GetEncoding("Shift_JIS");
			return encoding.GetByteCount(value);
		}

		public static bool IsHalf(this String value)
		{
			// "ab1" is 3 bytes for 3 characters, so true; "あ" is 2 bytes for 1 character, so
			// false.
			return value.Length == value.ByteSize();
		}

		public static bool IsHalfNumber(this string value)
		{
			if (!value.IsHalf()) {
				return false;
			}

			int len = value.Length;
			for (int i = 0; i < len; i++) {
				// Full-width digits also satisfy IsDigit, but they take two bytes in Shift_JIS, so
				// IsHalf has already rejected them.
				if (Char.IsDigit(value[i]) == false) {
					return false;
				}
			}
			return true;
		}

		public static bool IsHalfAlphabet(this string value)
		{
			if (!value.IsHalf()) {
				return false;
			}

			int len = value.Length;
			for (int i = 0; i < len; i++) {
				// Half-width katakana are single-byte letters too, so only A-Z and a-z count.
				if ((value[i] >= 'A' && value[i] <= 'Z' || value[i] >= 'a' && value[i] <= 'z') == false) {
					return false;
				}
			}
			return true;
		}

		public static bool IsHalfKatakana(this string value)
		{
			return Regex.IsMatch(value, @"^[ｦ-ﾟ]+$");
		}
	}
}
