/*
 * Emits the shortest IL instruction that loads an int constant or a method argument, using a
 * dedicated opcode for small values and an opcode with an operand for the rest.
 */
using System.Reflection.Emit;

namespace LANNEVEL.Common.Reflection
{
    public static class CompilerHelper
    {
        public static void LoadConstant(ILGenerator il, int value)
        {
			switch (value)
			{
				case 0:
					il.Emit(OpCodes.Ldc_I4_0);
					return;

				case 1:
					il.Emit(OpCodes.Ldc_I4_1);
					return;

				case 2:
					il.Emit(OpCodes.Ldc_I4_2);
					return;

				case 3:
					il.Emit(OpCodes.Ldc_I4_3);
					return;

				case 4:
					il.Emit(OpCodes.Ldc_I4_4);
					return;

				case 5:
					il.Emit(OpCodes.Ldc_I4_5);
					return;

				case 6:
					il.Emit(OpCodes.Ldc_I4_6);
					return;

				case 7:
					il.Emit(OpCodes.Ldc_I4_7);
					return;

				case 8:
					il.Emit(OpCodes.Ldc_I4_8);
					return;

				// Values outside 0–8, negatives included, use ldc.i4 with a four-byte operand.
				default:
					il.Emit(OpCodes.Ldc_I4, value);
					return;
			}
        }

        public static void LoadParameter(ILGenerator il, int argIndex)
        {
			switch(argIndex)
			{
				case 0:
					il.Emit(OpCodes.Ldarg_0);
					break;

				case 1:
					il.Emit(OpCodes.Ldarg_1);
					break;

				case 2:
					il.Emit(OpCodes.Ldarg_2);
					break;

				case 3:
					il.Emit(OpCodes.Ldarg_3);
					break;

				// Indexes 4 to 255 fit the one-byte ldarg.s operand; larger ones, such as 300, use
				// ldarg with a two-byte operand.
				default:
					if (argIndex < 256)
					{
						il.Emit(OpCodes.Ldarg_S, (byte)argIndex);
					}
					else
					{
						il.Emit(OpCodes.Ldarg, (short)argIndex);
					}

					break;
			}
        }
    }
}
