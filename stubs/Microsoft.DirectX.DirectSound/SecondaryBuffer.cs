// Stand-in for Managed DirectX's DirectSound SecondaryBuffer: made from a WAV file, whose RIFF
// header gives the format and the data length; the samples themselves are never read.
using System;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.DirectSound
{
    public class SecondaryBuffer : Buffer
    {
        public SecondaryBuffer(string fileName, Device device)
            : this(fileName, new BufferDescription(), device)
        {
        }

        /// <summary>
        /// Fills desc.Format with the file's format. A missing file throws FileNotFoundException
        /// and a file that is not a RIFF WAVE throws InvalidDataException.
        /// </summary>
        public SecondaryBuffer(string fileName, BufferDescription desc, Device device)
        {
            // Neither the device nor the description's flags are used, so a null device is
            // accepted. Volume or frequency can be changed whether or not ControlVolume or
            // ControlFrequency was set, whereas DirectSound creates the buffer through the device
            // and refuses a control the description did not request.
            if (fileName == null) throw new ArgumentNullException("fileName");
            if (desc == null) throw new ArgumentNullException("desc");
            WaveFormat format;
            int dataLength;
            ReadWave(LocalPath(fileName), out format, out dataLength);
            desc.Format = format;
            SetData(format, dataLength);
        }

        /// <summary>
        /// The game writes Windows paths ("data\\sound\\x.wav").
        /// </summary>
        private static string LocalPath(string fileName)
        {
            if (Path.DirectorySeparatorChar == '\\') return fileName;
            return fileName.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static void ReadWave(string path, out WaveFormat format, out int dataLength)
        {
            format = new WaveFormat();
            dataLength = 0;
            bool haveFormat = false;
            bool haveData = false;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                Stream stream = reader.BaseStream;
                if (stream.Length < 12 || ReadId(reader) != "RIFF") throw new InvalidDataException(path + " is not a RIFF file.");
                reader.ReadUInt32();
                if (ReadId(reader) != "WAVE") throw new InvalidDataException(path + " is not a WAVE file.");
                while (!(haveFormat && haveData) && stream.Position + 8 <= stream.Length)
                {
                    string id = ReadId(reader);
                    long size = reader.ReadUInt32();
                    long next = stream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        if (size < 16) throw new InvalidDataException(path + " has a short 'fmt ' chunk.");
                        format.FormatTag = (WaveFormatTags)reader.ReadUInt16();
                        format.Channels = reader.ReadInt16();
                        format.SamplesPerSecond = reader.ReadInt32();
                        format.AverageBytesPerSecond = reader.ReadInt32();
                        format.BlockAlign = reader.ReadInt16();
                        format.BitsPerSample = reader.ReadInt16();
                        haveFormat = true;
                    }
                    else if (id == "data")
                    {
                        dataLength = (int)Math.Min(size, stream.Length - stream.Position);
                        haveData = true;
                    }
                    if (next > stream.Length) break;
                    stream.Position = next;
                }
            }
            if (!haveFormat) throw new InvalidDataException(path + " has no 'fmt ' chunk.");
            if (!haveData) throw new InvalidDataException(path + " has no 'data' chunk.");
        }

        private static string ReadId(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }
}
