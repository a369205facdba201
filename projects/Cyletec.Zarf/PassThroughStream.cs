// Added: the stream that 024 WholeFileValidator.VerifyBinPieces names. SetupWriter starts the
// writer action on its own thread; the bytes it writes into this stream are handed to the reader
// through a bounded buffer, so a large entry is hashed without being held in memory.
using System;
using System.IO;
using System.Threading;

namespace Cyletec.Zarf.v1
{
    internal sealed class PassThroughStream : Stream
    {
        /// <summary>
        /// The buffer is a ring of 1,048,576 bytes: _start indexes the oldest unread byte, _count
        /// is how many are held, and the free space is Capacity minus _count.
        /// </summary>
        private const int Capacity = 1 << 20;
        private readonly byte[] _buffer = new byte[Capacity];
        private readonly object _lock = new object();
        private int _start, _count;
        private bool _writerDone, _readerGone;
        /// <summary>
        /// Set without the lock, but Read only looks at it after seeing _writerDone, which is set
        /// under the lock afterwards, so the value is visible there.
        /// </summary>
        private Exception _writerError;

        public void SetupWriter(Action writer)
        {
            // A background thread does not keep the process alive if the writer is still blocked
            // when the program ends.
            var thread = new Thread(() =>
            {
                // The finally marks the writer done whether it succeeded or threw, which wakes a
                // Read waiting on an empty buffer.
                try { writer(); }
                catch (Exception ex) { _writerError = ex; }
                finally { lock (_lock) { _writerDone = true; Monitor.PulseAll(_lock); } }
            }) { IsBackground = true, Name = "PassThroughStream writer" };
            thread.Start();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_lock)
            {
                while (count > 0)
                {
                    while (_count == Capacity && !_readerGone) Monitor.Wait(_lock);
                    // After Dispose a writer blocked on a full buffer fails instead of waiting
                    // forever; the thread's catch records the exception.
                    if (_readerGone) throw new IOException("The reader of the pass-through stream is gone.");
                    int end = (_start + _count) % Capacity;
                    // Each copy stops at the array end. With _start 1,048,000 and _count 500, end
                    // is 1,048,500, so n is at most 76 and the loop carries on at index 0.
                    int n = Math.Min(count, Math.Min(Capacity - _count, Capacity - end));
                    Buffer.BlockCopy(buffer, offset, _buffer, end, n);
                    _count += n; offset += n; count -= n;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_lock)
            {
                while (_count == 0 && !_writerDone) Monitor.Wait(_lock);
                // Empty with the writer finished means end of stream, or the writer's exception
                // wrapped in an IOException.
                if (_count == 0)
                {
                    if (_writerError != null) throw new IOException("The writer of the pass-through stream failed.", _writerError);
                    return 0;
                }
                // A read may return fewer bytes than asked, ending at the array end; the rest
                // comes on the next call.
                int n = Math.Min(count, Math.Min(_count, Capacity - _start));
                Buffer.BlockCopy(_buffer, _start, buffer, offset, n);
                _start = (_start + n) % Capacity; _count -= n;
                // Frees space, so this wakes a writer waiting on a full buffer.
                Monitor.PulseAll(_lock);
                return n;
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (_lock) { _readerGone = true; Monitor.PulseAll(_lock); }
            base.Dispose(disposing);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
