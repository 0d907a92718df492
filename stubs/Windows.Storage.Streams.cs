// Stands in for the Windows Phone platform: WinRT's streams, buffers, DataReader and DataWriter over System.IO streams.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// Has no Length or Capacity here, unlike WinRT's IBuffer, so code that reads them cannot run
    /// against this stub.
    /// </summary>
    public interface IBuffer
    {
    }

    public interface IInputStream : IDisposable
    {
    }

    public interface IOutputStream : IDisposable
    {
        Task<uint> WriteAsync(IBuffer buffer);
        Task FlushAsync();
    }

    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
    }

    public enum InputStreamOptions
    {
        None,
        Partial,
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; private set; }
    }

    /// <summary>A WinRT stream over a System.IO stream: a socket's or a file's.</summary>
    internal sealed class StreamAdapter : IRandomAccessStream
    {
        internal StreamAdapter(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; private set; }

        public async Task<uint> WriteAsync(IBuffer buffer)
        {
            byte[] bytes = ((ByteBuffer)buffer).Bytes;
            await Stream.WriteAsync(bytes, 0, bytes.Length);
            return (uint)bytes.Length;
        }

        public Task FlushAsync()
        {
            return Stream.FlushAsync();
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    /// <summary>
    /// Unlike the platform's DataReader, this one has no Dispose, so it never closes its stream,
    /// and DetachStream changes nothing.
    /// </summary>
    public sealed class DataReader
    {
        private readonly IInputStream inputStream;
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        private byte[] loaded = new byte[0];

        public DataReader(IInputStream inputStream)
        {
            this.inputStream = inputStream;
        }

        public InputStreamOptions InputStreamOptions { get; set; }

        /// <summary>
        /// Loads up to count bytes; with Partial, as soon as some have come. 0 at the end of the stream.
        /// </summary>
        public async Task<uint> LoadAsync(uint count)
        {
            // Only streams this stub makes can be read; any other IInputStream fails the cast,
            // where the platform accepts any.
            Stream stream = ((StreamAdapter)inputStream).Stream;
            byte[] chunk = new byte[count];
            int total = 0;
            int read;
            do
            {
                read = await stream.ReadAsync(chunk, total, chunk.Length - total);
                total += read;
            }
            while (read > 0 && total < chunk.Length && InputStreamOptions != InputStreamOptions.Partial);

            if (total == 0)
            {
                // The phone's operations complete on another thread; a closed stream answers at once.
                await Task.Yield();
            }

            int start = loaded.Length;
            Array.Resize(ref loaded, start + total);
            Array.Copy(chunk, 0, loaded, start, total);
            return (uint)total;
        }

        /// <summary>Reads that many loaded bytes as UTF-8.</summary>
        public string ReadString(uint codeUnitCount)
        {
            int count = (int)codeUnitCount;
            char[] chars = new char[decoder.GetCharCount(loaded, 0, count)];
            int length = decoder.GetChars(loaded, 0, count, chars, 0);
            loaded = loaded.AsSpan(count).ToArray();
            return new string(chars, 0, length);
        }

        public IInputStream DetachStream()
        {
            return inputStream;
        }
    }

    public sealed class DataWriter : IDisposable
    {
        private IOutputStream outputStream;
        private readonly MemoryStream stored = new MemoryStream();

        public DataWriter(IOutputStream outputStream)
        {
            this.outputStream = outputStream;
        }

        public void WriteBytes(byte[] value)
        {
            stored.Write(value, 0, value.Length);
        }

        public uint WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteBytes(bytes);
            return (uint)bytes.Length;
        }

        /// <summary>Writes what was stored to the stream, as one piece.</summary>
        public Task<uint> StoreAsync()
        {
            byte[] bytes = stored.ToArray();
            stored.SetLength(0);
            return outputStream.WriteAsync(new ByteBuffer(bytes));
        }

        public Task FlushAsync()
        {
            return outputStream.FlushAsync();
        }

        public IOutputStream DetachStream()
        {
            IOutputStream detached = outputStream;
            outputStream = null;
            return detached;
        }

        public void Dispose()
        {
            if (outputStream != null)
            {
                outputStream.Dispose();
            }
        }
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream, int bufferSize)
        {
            // A bufferSize of 0 makes BufferedStream throw here, while the platform takes 0 to
            // mean no buffering.
            return new BufferedStream(((StreamAdapter)windowsRuntimeStream).Stream, bufferSize);
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new ByteBuffer(source);
        }
    }
}
