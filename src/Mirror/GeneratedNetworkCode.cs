using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Mirror
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class GeneratedNetworkCode
    {
        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                // -1 marks a null array, distinct from an empty one written as length 0.
                writer.WritePackedInt32(-1);
                return;
            }
            int num = value.Length;
            writer.WritePackedInt32(num);
            for (int i = 0; i < value.Length; i++)
            {
                writer.WritePackedInt32(value[i]);
            }
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            int num = reader.ReadPackedInt32();
            // Any negative length reads back as null, matching the -1 written for null.
            if (num < 0)
            {
                return null;
            }
            // every packed int takes at least one byte
            if (num > reader.Length - reader.Position)
            {
                throw new EndOfStreamException("Int32 array length " + num + " exceeds remaining data");
            }

            int[] array = new int[num];
            for (int i = 0; i < num; i++)
            {
                array[i] = reader.ReadPackedInt32();
            }
            return array;
        }
    }
}
