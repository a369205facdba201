/*
 * Describes one piece of an upload image. It is backed either by a file on disk, whose size is
 * read once, or by an in-memory byte array that ReadMemBuf reads in sequence. A front skip count
 * reduces the reported Length so that a leading header can be left out. Address2kUnit and
 * Size32KUnit hold placement values filled in when a master header is parsed.
 * CompareUploadInfoByAddress orders these objects by Address2kUnit.
 */
using System;
using System.IO;
using System.Collections;


namespace TEA
{
    public class UploadFileInfo
    {
        private void DefaultInit()
        {
            m_uiFrontBytesSkipped = 0;
            Size32KUnit = 0;
            Address2kUnit = 0;
            m_fileName = null;
            m_lFileSize = 0;
            m_memBufReadOffset = 0;
            m_RawBytes = null;
        }

        /// <summary>
        /// Keeps the array reference and uses its length as the size. FileName stays null, which
        /// CheckUpFileInfo relies on to pass over memory-backed entries when it looks for the first
        /// real file.
        /// </summary>
        public UploadFileInfo(byte[] pRawBytes)
        {
            DefaultInit();
            m_RawBytes = pRawBytes;
            m_lFileSize = pRawBytes.Length;
        }

        public UploadFileInfo()
        {
            DefaultInit();
        }

        public UploadFileInfo(string filename)
        {
            DefaultInit();
            SetFileName(filename);
        }

        /// <summary>
        /// Converts slashes to backslashes, then throws FileNotFoundException if the file is
        /// absent. The size is captured now and is not refreshed later.
        /// </summary>
        public void SetFileName(string filename)
        {
            m_fileName = filename.Replace('/', '\\');

            if (!File.Exists(m_fileName))
            {
                throw new FileNotFoundException("File " + m_fileName + " can't be opened");
            }
            FileInfo fi = new FileInfo(m_fileName);
            m_lFileSize = fi.Length;
        }

        public string FileName
        {
            get { return m_fileName; }
        }

        public long Length
        {
            // Example: a 0x9000-byte file with 0x8000 bytes skipped reports 0x1000.
            get { return m_lFileSize - m_uiFrontBytesSkipped; }
        }

        // for reading from memory
        public void ResetMemBufRead()
        {
            m_memBufReadOffset = 0;
        }
        /// <summary>
        /// Copies from the current offset and advances it, returning fewer bytes near the end and 0
        /// once exhausted. It needs the byte-array constructor, because m_RawBytes is null
        /// otherwise. The skip count is not applied here.
        /// </summary>
        public int ReadMemBuf(Byte[] ReadData)
        {
            // return size that was read (0 if end)

            int nLocalReadLength = 0;

            for (; nLocalReadLength < ReadData.Length; nLocalReadLength++)
            {
                if (m_memBufReadOffset >= m_RawBytes.Length)
                {
                    break;
                }
                ReadData[nLocalReadLength] = m_RawBytes[m_memBufReadOffset];
                m_memBufReadOffset++;
            }
            return nLocalReadLength;
        }

        public void SetSkipBytes(uint uiFrontBytesSkipped)
        {
            // skip n bytes of begining of the file
            m_uiFrontBytesSkipped = uiFrontBytesSkipped;
        }
        public bool IsFullySkipped
        {
            // True when the skip covers the whole file, for example 0x8000 skipped on a
            // 0x2000-byte file. Such entries are dropped when a master header is generated.
            get { return m_uiFrontBytesSkipped >= m_lFileSize; }
        }
        public uint SkippedBytes
        {
            get { return m_uiFrontBytesSkipped; }
        }

        public uint Address2kUnit; // address (valid after master header parsing)
        public uint Size32KUnit; // size (valid after master header parsing)
        // private vars
        private string m_fileName;
        private long m_lFileSize;
        private uint m_uiFrontBytesSkipped; // mainly for skip old header when present?
        // for reading from memory
        private byte[] m_RawBytes;
        private int m_memBufReadOffset;
    }

    // compare file information
    public class CompareUploadInfoByAddress : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            // Equal addresses compare as 0, so entries with the same address get no defined
            // relative order from ArrayList.Sort.
            if (((UploadFileInfo)x).Address2kUnit < ((UploadFileInfo)y).Address2kUnit)
                return -1;
            if (((UploadFileInfo)x).Address2kUnit > ((UploadFileInfo)y).Address2kUnit)
                return 1;
            return 0;
        }
    }
}
