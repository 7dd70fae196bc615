/*
 * Serializes int arrays for Mirror's NetworkWriter and NetworkReader as a packed length followed
 * by each element packed in turn, with a length of -1 standing for a null array. The reader
 * consumes fields in exactly the writer's order, so a change to one method must be matched in the
 * other.
 */
using System.IO;
using UnityEngine;

namespace Mirror
{
    public class GeneratedNetworkCode
    {
        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            if (value == null)
            {
                writer.WritePackedInt32(-1);
                return;
            }
            writer.WritePackedInt32(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                writer.WritePackedInt32(value[i]);
            }
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            int length = reader.ReadPackedInt32();
            // Any negative length is read as a null array, not only the -1 the writer emits.
            if (length < 0)
            {
                return null;
            }
            // every packed int takes at least one byte
            if (length > reader.Length - reader.Position)
            {
                throw new EndOfStreamException("Int32 array length " + length + " exceeds remaining data");
            }

            // The length is checked before this allocation, so a length larger than the remaining
            // bytes throws. For example, a length of 3 with 2 bytes left throws instead of
            // allocating.
            int[] array = new int[length];
            for (int i = 0; i < length; i++)
            {
                array[i] = reader.ReadPackedInt32();
            }
            return array;
        }
    }
}
