using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Text;

namespace LANNEVEL.Common.Encoding
{
	/// <summary>
	/// X-Face header values: a 48x48 black and white face. The picture is turned into prediction
	/// errors (each pixel XOR the pixel above it), the errors are coded as a quadtree of 16x16 blocks
	/// into one large integer, and the integer is written in base 94 with the characters '!' to '~'.
	/// Each tree node is one symbol of a mixed-radix number: 0 all white, 1 all black, 2 mixed, and a
	/// mixed 2x2 leaf is one of the 14 patterns that are neither all white nor all black.
	/// </summary>
	public static class XFaceEncoder
	{
		private const int SIZE = 48;
		private const int BLOCK = 16;
		private const int DIGITS = 94;
		private const char FIRST_DIGIT = '!';

		/// <summary>
		/// Scales the picture to 48x48 on white and makes every pixel darker than middle grey black.
		/// </summary>
		public static string EncodeXFace(Bitmap bitmap)
		{
			bool[,] face = new bool[SIZE, SIZE];
			using (Bitmap scaled = new Bitmap(SIZE, SIZE))
			{
				using (Graphics graphics = Graphics.FromImage(scaled))
				{
					graphics.Clear(Color.White);
					graphics.DrawImage(bitmap, 0, 0, SIZE, SIZE);
				}
				for (int y = 0; y < SIZE; y++)
				{
					for (int x = 0; x < SIZE; x++)
					{
						face[x, y] = scaled.GetPixel(x, y).GetBrightness() < 0.5f;
					}
				}
			}

			// Symbols in the order the decoder reads them, each with its radix.
			List<int[]> symbols = new List<int[]>();
			bool[,] errors = Predict(face);
			for (int y = 0; y < SIZE; y += BLOCK)
			{
				for (int x = 0; x < SIZE; x += BLOCK)
				{
					EncodeBlock(errors, x, y, BLOCK, symbols);
				}
			}

			BigInteger number = BigInteger.Zero;
			for (int i = symbols.Count - 1; i >= 0; i--)
			{
				number = number * symbols[i][1] + symbols[i][0];
			}
			StringBuilder text = new StringBuilder();
			do
			{
				text.Insert(0, (char)(FIRST_DIGIT + (int)(number % DIGITS)));
				number /= DIGITS;
			}
			while (!number.IsZero);
			return text.ToString();
		}

		/// <summary>
		/// Gives the 48x48 face, black on white, or null when the value holds no base-94 digit or
		/// carries more than one face's worth of data. White space (header folding) is skipped.
		/// </summary>
		public static Bitmap DecodeXFace(string value)
		{
			BigInteger number = BigInteger.Zero;
			bool digits = false;
			foreach (char c in value)
			{
				if (c >= FIRST_DIGIT && c < FIRST_DIGIT + DIGITS)
				{
					number = number * DIGITS + (c - FIRST_DIGIT);
					digits = true;
				}
				else if (!char.IsWhiteSpace(c))
				{
					return null;
				}
			}
			if (!digits)
			{
				return null;
			}

			bool[,] errors = new bool[SIZE, SIZE];
			for (int y = 0; y < SIZE; y += BLOCK)
			{
				for (int x = 0; x < SIZE; x += BLOCK)
				{
					DecodeBlock(errors, x, y, BLOCK, ref number);
				}
			}
			if (!number.IsZero)
			{
				return null;
			}

			// Undoes the prediction row by row: each row's errors XOR the row above, already restored.
			Bitmap bitmap = new Bitmap(SIZE, SIZE);
			bool[] above = new bool[SIZE];
			for (int y = 0; y < SIZE; y++)
			{
				for (int x = 0; x < SIZE; x++)
				{
					above[x] = errors[x, y] ^ above[x];
					bitmap.SetPixel(x, y, above[x] ? Color.Black : Color.White);
				}
			}
			return bitmap;
		}

		private static bool[,] Predict(bool[,] face)
		{
			bool[,] errors = new bool[SIZE, SIZE];
			for (int y = 0; y < SIZE; y++)
			{
				for (int x = 0; x < SIZE; x++)
				{
					errors[x, y] = face[x, y] ^ (y > 0 && face[x, y - 1]);
				}
			}
			return errors;
		}

		private static void EncodeBlock(bool[,] errors, int x, int y, int size, List<int[]> symbols)
		{
			int black = 0;
			for (int j = y; j < y + size; j++)
			{
				for (int i = x; i < x + size; i++)
				{
					if (errors[i, j])
					{
						black++;
					}
				}
			}
			if (black == 0 || black == size * size)
			{
				symbols.Add(new int[] { black == 0 ? 0 : 1, 3 });
			}
			else if (size == 2)
			{
				symbols.Add(new int[] { 2, 3 });
				int pattern = (errors[x, y] ? 1 : 0) | (errors[x + 1, y] ? 2 : 0) | (errors[x, y + 1] ? 4 : 0) | (errors[x + 1, y + 1] ? 8 : 0);
				// Patterns 1..14: all white (0) and all black (15) were coded above.
				symbols.Add(new int[] { pattern - 1, 14 });
			}
			else
			{
				symbols.Add(new int[] { 2, 3 });
				int half = size / 2;
				EncodeBlock(errors, x, y, half, symbols);
				EncodeBlock(errors, x + half, y, half, symbols);
				EncodeBlock(errors, x, y + half, half, symbols);
				EncodeBlock(errors, x + half, y + half, half, symbols);
			}
		}

		private static int Pop(ref BigInteger number, int radix)
		{
			int symbol = (int)(number % radix);
			number /= radix;
			return symbol;
		}

		private static void DecodeBlock(bool[,] errors, int x, int y, int size, ref BigInteger number)
		{
			int kind = Pop(ref number, 3);
			if (kind < 2)
			{
				for (int j = y; j < y + size; j++)
				{
					for (int i = x; i < x + size; i++)
					{
						errors[i, j] = kind == 1;
					}
				}
			}
			else if (size == 2)
			{
				int pattern = Pop(ref number, 14) + 1;
				errors[x, y] = (pattern & 1) != 0;
				errors[x + 1, y] = (pattern & 2) != 0;
				errors[x, y + 1] = (pattern & 4) != 0;
				errors[x + 1, y + 1] = (pattern & 8) != 0;
			}
			else
			{
				int half = size / 2;
				DecodeBlock(errors, x, y, half, ref number);
				DecodeBlock(errors, x + half, y, half, ref number);
				DecodeBlock(errors, x, y + half, half, ref number);
				DecodeBlock(errors, x + half, y + half, half, ref number);
			}
		}
	}
}
