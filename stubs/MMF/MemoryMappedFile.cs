// Stand-in for the outside code MMF (MemoryMappedFile, MapAccess, MapViewStream), written from its
// callers in BraviRa on System.IO.MemoryMappedFiles: opens a named map and a view of it.
using System.IO;
using System.IO.MemoryMappedFiles;

namespace MMF
{
    public enum MapAccess
    {
        FileMapAllAccess = 0xF001F
    }

    public class MemoryMappedFile
    {
        private System.IO.MemoryMappedFiles.MemoryMappedFile m_map;

        /// <summary>Opens the existing map of that name.</summary>
        public void Open(string name)
        {
            m_map = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(name);
        }

        public MapViewStream MapView(MapAccess access, long offset, long size)
        {
            return new MapViewStream(m_map.CreateViewStream(offset, size, MemoryMappedFileAccess.ReadWrite));
        }
    }

    /// <summary>A view of the map as a stream, position 0 at the view's offset.</summary>
    public class MapViewStream : Stream
    {
        private MemoryMappedViewStream m_view;

        internal MapViewStream(MemoryMappedViewStream view) { m_view = view; }

        public override bool CanRead { get { return m_view.CanRead; } }
        public override bool CanSeek { get { return m_view.CanSeek; } }
        public override bool CanWrite { get { return m_view.CanWrite; } }
        public override long Length { get { return m_view.Length; } }
        public override long Position { get { return m_view.Position; } set { m_view.Position = value; } }
        public override void Flush() { m_view.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return m_view.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return m_view.Seek(offset, origin); }
        public override void SetLength(long value) { m_view.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { m_view.Write(buffer, offset, count); }
        protected override void Dispose(bool disposing) { if (disposing) { m_view.Dispose(); } base.Dispose(disposing); }
    }
}
