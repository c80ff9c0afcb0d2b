// Stand-in for Managed DirectX's Microsoft.DirectX.GraphicsStream: the stream a locked buffer
// hands out. Here it is a MemoryStream over the buffer's own bytes, so writes land in the buffer.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
    public class GraphicsStream : MemoryStream
    {
        // The locked bytes: Data[Offset] is where the lock starts.
        internal readonly byte[] Data;
        internal readonly int Offset;

        internal GraphicsStream(byte[] data, int offset, int count)
            : base(data, offset, count, true, true)
        {
            Data = data;
            Offset = offset;
        }

        /// <summary>Writes a struct, or an array of structs, as its raw bytes.</summary>
        public void Write(object value)
        {
            byte[] bytes = ToBytes(value);
            Write(bytes, 0, bytes.Length);
        }

        static byte[] ToBytes(object value)
        {
            Array array = value as Array;
            if (array != null)
            {
                int size = Marshal.SizeOf(array.GetType().GetElementType()) * array.Length;
                byte[] bytes = new byte[size];
                GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
                try
                {
                    Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, size);
                }
                finally
                {
                    handle.Free();
                }
                return bytes;
            }
            if (value is ValueType)
            {
                int size = Marshal.SizeOf(value);
                byte[] bytes = new byte[size];
                IntPtr memory = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.StructureToPtr(value, memory, false);
                    Marshal.Copy(memory, bytes, 0, size);
                }
                finally
                {
                    Marshal.FreeHGlobal(memory);
                }
                return bytes;
            }
            throw new ArgumentException("Only a struct or an array of structs can be written.", "value");
        }
    }
}
