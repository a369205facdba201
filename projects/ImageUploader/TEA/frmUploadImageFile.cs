/*
 * Drives one target's upload session without any window. It owns the transfer manager, stores the
 * bank count queried at construction, and signals completion through an auto-reset event that
 * FinishUpload sets and WaitForEndSignal waits on. Before an upload, CheckUpFileInfo turns the
 * user's file list into the list that is actually sent. Padded images get a generated 64K master
 * header in front and zero padding at the end, while master-header images are expanded from that
 * header's file table and name list. It then reads title fields from the first named file and
 * prints them. Button, label and list methods are empty, and progress is reported on the console.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;

using System.Text;

namespace TEA
{
    public class frmUploadImageFile
    {
        // GAME header related constants
        private const int identificationCodeLen = 0x8;
        private const int titleKeyLen = 0x10;
        private const int DiskTotalNumLen = 0x1;
        private const int headerFlagLen = 0x2;
        private const int DiskMarkLen = 0x14;
        /// <summary>
        /// Byte count removed from the front of padded images; if the first file is shorter, the
        /// skip carries on into the files after it.
        /// </summary>
        private const int OldHeaderLen = 0x8000;

        private const int identificationCodeOffset = 0x0;
        private const int titleKeyOffset = 0x810;
        /// <summary>
        /// This offset holds a single byte, decoded below as two decimal digits.
        /// </summary>
        private const int DiskTotalNumOffset = 0x844;
        private const int headerFlagOffset = 0x845;
        private const int DiskMarkOffset = 0x854;

        // MASTER header related constants
        private const int MasterHeaderFileTableOffset = 0x1000; /* align: 0x1000 */
        /// <summary>
        /// Each table entry is 8 bytes: a little-endian 4-byte address in 2K units, then a
        /// little-endian 4-byte size in 32K units.
        /// </summary>
        private const int MasterHeaderMaxFileTables = 0x600; /* 0x3000/8 = 0x600 */
        private const int MasterHeaderFileNameListSize = 0xC000;
        private const int MasterHeaderFileEntrySize = 0x8;
        private const int MasterHeaderFileNamesOffset = 0x4000;
        private const int MasterHeaderSize = 0x10000;

        private const string MasterHeaderIdString = "Wii U";


        public string ipaddr; // registered ipaddr
        public bool closable; // form is closable
        UploadImageManager manager;
        AsyncUpdateBankInfo BankInfoCaller;
        bool IsBankInfoCallerRunning;

        public int curBankSize;
        public bool prmUpdated; // param updated?

        // variables for upload
        public UploadImageTransferManager HttpMan;
        /// <summary>
        /// Inclusive upper bound that the manager checks bank numbers against.
        /// </summary>
        public long MaxBankNum;

        // public upload control members
        private int UploadTimeoutMs = 240000;
        /// <summary>
        /// Starts at -1 so that the first 0% report is printed.
        /// </summary>
        private int lastProgress = -1;
        private byte[] startData = new byte[0];
        private byte[] endData = new byte[0];

        // This provides sync for a complete upload
        private System.Threading.EventWaitHandle UploadComplete = new System.Threading.EventWaitHandle(false, EventResetMode.AutoReset);
        private bool UploadAcknowledgedOk = false;

        public void SetUploadTimeoutSeconds(Int32 nSeconds)
        {
            // Multiplying seconds by 1000 overflows int above 2147483 seconds.
            this.UploadTimeoutMs = nSeconds * 1000;
        }

        public void InitUploadVars()
        {
            this.UploadAcknowledgedOk = false;
            // Clears any signal left from a previous upload so that WaitForEndSignal cannot return
            // early.
            this.UploadComplete.Reset();
        }
        public void FinishUpload(Boolean ackOk)
        {
            // The result flag is written before Set, so the waiting thread reads this upload's
            // outcome.
            this.UploadAcknowledgedOk = ackOk;
            this.UploadComplete.Set();
        }
        public Boolean WaitForEndSignal()
        {
            // On timeout this returns false regardless of any acknowledgement, and does not stop
            // the transfer itself.
            if (!this.UploadComplete.WaitOne(this.UploadTimeoutMs, false))
            {
                System.Console.WriteLine("ImageUploader: Timeout of {0}ms was exceeded, aborting upload", this.UploadTimeoutMs);
                return false;
            }
            return this.UploadAcknowledgedOk;
        }

        public frmUploadImageFile(UploadImageManager _manager, string _ipaddr)
        {

            manager = _manager;
            ipaddr = _ipaddr;
            closable = false;

            // Init bank info
            curBankSize = -1; // unknown
            prmUpdated = false;

            // create transfer manager
            System.Console.WriteLine("About to create transfer manager");
            // The transfer manager must exist before the max-bank query below, which goes through
            // it.
            HttpMan = new UploadImageTransferManager(this, ipaddr);

            // query about num of max bank
            System.Console.WriteLine("About to query max bank");
            long maxBankNum = HttpMan.getCurrentMaxBankNum(this);
            System.Console.WriteLine("MaxBankNum : {0}", maxBankNum);
            this.MaxBankNum = maxBankNum;
            BankInfoCaller = new AsyncUpdateBankInfo(manager.UpdateBankInfo);
            IsBankInfoCallerRunning = false;
        }
        ~frmUploadImageFile()
        {
        }
        public void StartUpload(string _bankno, UploadFileInfo[] _imageFiles, UploadImageManager.ImageType eImageType)
        {
            InitUploadVars();

            // If a bank info update is flagged as running, waits on it before handing the files to
            // the transfer manager.
            if (IsBankInfoCallerRunning == true)
            {
                System.Console.WriteLine("Bank Info Updating please wait.");
                BankInfoUpdateWait();
            }

            HttpMan.startUpload(_imageFiles, _bankno);
        }
        public void CancelUpload()
        {
            setUploadProgressBar(0);
            setUploadButtunText("Upload");
            restoreFrmButtun("Upload Canceled.");
        }
        public void setUploadProgressBar(int value)
        {
            if (value < 100)
            {
                // Prints about every 10 points. Example: with lastProgress at 40, a value of 45 is
                // skipped, while 52 is printed and becomes the new lastProgress. A 0 after any
                // other value prints again.
                if ((value == 0 && lastProgress != 0) || value - lastProgress >= 10)
                {
                    System.Console.WriteLine("Upload Progress: {0}%", value);
                    lastProgress = value;
                }
            }
            else if (lastProgress < 100)
            {
                // Values of 100 or more print DONE once, because lastProgress then stays at or
                // above 100.
                System.Console.WriteLine("Upload progress: DONE!");
                lastProgress = value;
            }
        }
        public void setUploadButtunText(string text)
        {
        }
        public void setActionBtAvailability(bool able)
        {
        }
        public void setSelectButtunAvailability(bool able)
        {
        }
        public void setUploadFrmInfoLabel(string s)
        {
        }
        public void restoreFrmButtun(string comment)
        {
            setUploadFrmInfoLabel(comment);
            setSelectButtunAvailability(true);
            setActionBtAvailability(true);
            closable = true;
        }

        public void ClearUploadedImageList()
        {
        }
        public void SetItemToUploadedImageList(string[] item)
        {
        }

        /// <summary>
        /// Collects bytes from startOffset up to the first zero or the end of the array, and
        /// decodes them with the system default encoding. A zero at startOffset gives an empty
        /// string.
        /// </summary>
        private static string GetZString(byte[] source, int startOffset)
        {
            int strLen = 0;
            int i = 0;

            for (i = startOffset; i < source.Length; i++)
            {
                if (source[i] == 0)
                {
                    break;
                }
            }
            strLen = i - startOffset;
            return Encoding.Default.GetString(source, startOffset, strLen);
        }

        /// <summary>
        /// Returns a new list: a 64K in-memory header, then the input entries that still have data
        /// after the skip, then a zero-filled entry that pads the data to a 32K multiple.
        /// </summary>
        public UploadFileInfo[] GenerateMasterHeader(UploadFileInfo[] _chkFiles, bool skipOldHeader)
        {
            long totalSize = 0;
            long pad = 0;
            uint address2k = 0;
            ArrayList chkList = new ArrayList();
            byte[] buff = new byte[MasterHeaderSize];

            // Writes the five ASCII bytes of the ID string; every other header byte stays zero
            // except the size written below.
            buff[0] = System.Text.Encoding.ASCII.GetBytes(MasterHeaderIdString)[0];
            buff[1] = System.Text.Encoding.ASCII.GetBytes(MasterHeaderIdString)[1];
            buff[2] = System.Text.Encoding.ASCII.GetBytes(MasterHeaderIdString)[2];
            buff[3] = System.Text.Encoding.ASCII.GetBytes(MasterHeaderIdString)[3];
            buff[4] = System.Text.Encoding.ASCII.GetBytes(MasterHeaderIdString)[4];

            if (skipOldHeader)
            {
                // Skips OldHeaderLen bytes across files in order. Example: with files of 0x3000
                // and 0x10000 bytes, the first is skipped entirely (0x5000 still to skip), then
                // the second skips 0x5000 and the loop stops.
                uint uiRemainingToSkip = OldHeaderLen;
                uint uiAmountToSkip;
                foreach (UploadFileInfo chkFile in _chkFiles)
                {
                    if (chkFile.Length < uiRemainingToSkip)
                    {
                        uiAmountToSkip = (uint)chkFile.Length;
                        chkFile.SetSkipBytes((uint)chkFile.Length);
                        uiRemainingToSkip -= uiAmountToSkip;
                    }
                    else
                    {
                        // this file is entirely longer than we need to skip
                        chkFile.SetSkipBytes(uiRemainingToSkip);
                        uiRemainingToSkip = 0;
                        break;
                    }
                }
                // Files totalling less than OldHeaderLen throw here. Files totalling exactly
                // OldHeaderLen are all fully skipped and throw at the empty-list check below.
                if (uiRemainingToSkip > 0)
                {
                    throw new ArgumentException("Header-prepended image is not longer than the header");
                }
            }
            totalSize = 0; // cumulative total of image sizes
            foreach (UploadFileInfo chkFile in _chkFiles)
            {
                /* first to be created is the 64k Master Header. FileSizes are
                 * padded out to 32k aligned values, so total Master Partition
                 * size must always be divisible by 32k.
                 */
                if (!chkFile.IsFullySkipped)
                {
                    chkList.Add(chkFile);
                    totalSize += chkFile.Length;
                }
            }
            if (chkList.Count < 1)
            {
                throw new ArgumentException("Header-prepended image is not longer than the header");
            }

            // Example: a totalSize of 0x9000 leaves a remainder of 0x1000, so 0x7000 zero bytes
            // are added and totalSize becomes 0x10000.
            pad = totalSize % (32 * 1024);
            if (pad != 0)
            {
                pad = 32 * 1024 - pad;
                totalSize = totalSize + pad;
            }

            /* align file sizes to 32k data */
            address2k = (uint)(totalSize / (32 * 1024));
            // Stores the 32K-unit count of data plus padding in the size half of the first table
            // entry, little-endian, while its address half stays zero. With a totalSize of
            // 0x10000, the value written is 2.
            buff[MasterHeaderFileTableOffset + 4] = (byte)(address2k & 0x000000FF);
            buff[(MasterHeaderFileTableOffset + 4) + 1] = (byte)((address2k & 0x0000FF00) >> 8);
            buff[(MasterHeaderFileTableOffset + 4) + 2] = (byte)((address2k & 0x00FF0000) >> 16);
            buff[(MasterHeaderFileTableOffset + 4) + 3] = (byte)((address2k & 0xFF000000) >> 24);
            // The header goes first and the padding last, so the array order is header, data,
            // padding.
            chkList.Insert(0, new UploadFileInfo(buff));
            if (pad > 0)
            {
                chkList.Add(new UploadFileInfo(new byte[pad]));
            }            

            return (UploadFileInfo[])chkList.ToArray(typeof(UploadFileInfo));
        }

        /// <summary>
        /// Checks the header's ID, then pairs each file table entry in order with the next name in
        /// the name list. Names are resolved against the header file's own directory, and each
        /// listed file's size is checked against its table entry.
        /// </summary>
        public UploadFileInfo[] ParseMasterHeader(UploadFileInfo masterInfo)
        {
            FileStream fs = null;
            string curDir;

            byte[] idCode = new byte[8];
            byte[] fileTable = new byte[MasterHeaderMaxFileTables * MasterHeaderFileEntrySize];
            byte[] fileNameList = new byte[MasterHeaderFileNameListSize];
            string strTmp;
            ArrayList chkList = new ArrayList();

            curDir = Path.GetFullPath(masterInfo.FileName);
            curDir = Path.GetDirectoryName(curDir);

            fs = new System.IO.FileStream(masterInfo.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read); // normal master header will be read
            try
            {
                int i;
                int j = 0;

                fs.Seek(0, System.IO.SeekOrigin.Begin); // seek IdCode
                if (fs.Read(idCode, 0, 8) != 8)
                {
                    throw new ArgumentException("Unable to read ID code from Master header");
                }
                strTmp = GetZString(idCode, 0);
                // The first 8 bytes, read up to their first zero, must equal the ID string
                // exactly.
                if (strTmp != MasterHeaderIdString)
                {
                    throw new ArgumentException("Bad Master Header Id: " + "[" + strTmp + "]");
                }

                fs.Seek(MasterHeaderFileTableOffset, System.IO.SeekOrigin.Begin); // seek file table
                if (fs.Read(fileTable, 0, fileTable.Length) != fileTable.Length)
                {
                    throw new ArgumentException("Unable to read File Table from Master Header");
                }
                fs.Seek(MasterHeaderFileNamesOffset, System.IO.SeekOrigin.Begin); // seek file name list
                if (fs.Read(fileNameList, 0, fileNameList.Length) != fileNameList.Length)
                {
                    throw new ArgumentException("Unable to read File Name List from Master Header");
                }

                // Reads 8-byte entries until one has both address and size zero. A table with no
                // such entry stops after 0x600 entries at the end of the array.
                for (i = 0; i <= fileTable.Length - 8; )
                {
                    UploadFileInfo chkFile = new UploadFileInfo();
                    // Little-endian decode: the bytes 01 02 00 00 give 0x0201.
                    chkFile.Address2kUnit = fileTable[i] + fileTable[i + 1] * 0x100u + fileTable[i + 2] * 0x100u * 0x100u + fileTable[i + 3] * 0x100u * 0x100u * 0x100u;
                    chkFile.Size32KUnit = fileTable[i + 0x04] + fileTable[i + 0x05] * 0x100u + fileTable[i + 0x06] * 0x100u * 0x100u + fileTable[i + 0x07] * 0x100u * 0x100u * 0x100u;
                    if (chkFile.Address2kUnit == 0 && chkFile.Size32KUnit == 0)
                    {
                        chkFile = null;
                        break;
                    }
                    i = i + 8;
                    chkList.Add(chkFile);
                    chkFile = null;
                }
                // Names are packed back to back, each followed by one zero byte, and an empty name
                // ends the list.
                for (i = 0; i < fileNameList.Length; )
                {
                    if (j >= chkList.Count)
                    {
                        // no room for this filename!
                        break;
                    }
                    UploadFileInfo chkFile = (UploadFileInfo)chkList[j];
                    // get string in ASCII Zero-ended format.
                    string filename = GetZString(fileNameList, i);

                    if (filename.Length == 0)
                    {
                        break;
                    }

                    // SetFileName throws FileNotFoundException for a listed file that is missing;
                    // CheckUpFileInfo reports this and exits.
                    chkFile.SetFileName(curDir + "\\" + filename);

                    // Example: a Size32KUnit of 3 requires the file to be exactly 0x18000 bytes
                    // long.
                    long sizeComp = chkFile.Size32KUnit * (32 * 1024);
                    if (chkFile.Length != sizeComp)
                    {
                        throw new ArgumentException("Error: size of file [" + chkFile.FileName + "](" + chkFile.Length + ") does not match its entry in the master header(" + chkFile.Size32KUnit + "*32k)");
                    }

                    j++;
                    i += filename.Length + 1;
                }
                // Every table entry must get a name, while names beyond the table's entries are
                // ignored.
                if (j < chkList.Count)
                {
                    throw new ArgumentException("Could not read enough filenames to match the file table");
                }
                // Sorted by address first, then the header file itself is placed at the front.
                chkList.Sort(new CompareUploadInfoByAddress());
                chkList.Insert(0, masterInfo);

            }
            finally
            {
                fs.Close();
                fs = null;
            }
            return (UploadFileInfo[])chkList.ToArray(typeof(UploadFileInfo));
        }

        /// <summary>
        /// Can replace the caller's array through ref. On a missing file or a header error it ends
        /// the process with exit code 1 instead of throwing.
        /// </summary>
        public void CheckUpFileInfo(ref UploadFileInfo[] _chkFiles, UploadImageManager.ImageType eImageType)
        {
            FileStream fs = null;
            string filename = null;
            long totalSize = 0;

            /*
             * This function checks the header of the first image file to see if it looks valid,
             * and displays the titlekey and disktotalnum.
             */

            if (eImageType == UploadImageManager.ImageType.PaddedImage)
            {
                _chkFiles = GenerateMasterHeader(_chkFiles, true); /* implies skip old header */
            }

            foreach (UploadFileInfo chkFile in _chkFiles)
            {
                // Picks the first entry that has a file name. In padded mode the generated header
                // has none, so this is the first input file.
                if (filename == null && chkFile.FileName != null)
                {
                    filename = chkFile.FileName;
                }
                // Summed from the list before ParseMasterHeader runs, so in master-header mode
                // this covers the entries as passed in, not the parsed files.
                totalSize += chkFile.Length;
            }
            if (filename == null)
            {
                System.Console.WriteLine("ERROR: unable to find first file to check header fields");
                System.Environment.Exit(1);
            }

            try
            {
                if (System.IO.File.Exists(filename) == true)
                {
                    /* Parse the master header to get the listed files */
                    if (eImageType == UploadImageManager.ImageType.MasterHeader)
                    {
                        // Takes the first entry as the master header file.
                        _chkFiles = ParseMasterHeader(_chkFiles[0]);
                    }

                    fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);

                    byte[] identificationCode = new byte[identificationCodeLen];
                    byte[] titleKeyData = new byte[titleKeyLen];
                    byte[] diskTotalNumData = new byte[DiskTotalNumLen];
                    byte[] headerFlag = new byte[headerFlagLen];
                    byte[] DiskMark = new byte[DiskMarkLen];

                    fs.Seek(0, System.IO.SeekOrigin.Begin); // seek IdCode
                    // Fields are read from the raw file, ignoring any skip count. If the file ends
                    // before a field's offset, that buffer stays zero-filled.
                    fs.Read(identificationCode, 0, 8);

                    fs.Seek(titleKeyOffset, System.IO.SeekOrigin.Begin); // seek Titlekey
                    fs.Read(titleKeyData, 0, titleKeyLen);

                    string titleKey = "";
                    for (int i = 0; i < titleKeyLen; i++)
                    {
                        titleKey += titleKeyData[i].ToString("X2");
                        titleKey += " ";
                    }

                    fs.Seek(DiskTotalNumOffset, System.IO.SeekOrigin.Begin); // seek count of disks
                    fs.Read(diskTotalNumData, 0, DiskTotalNumLen);
                    // Reads the byte as two decimal digits: 0x12 gives 1*10 + 2 = 12.
                    int count = (diskTotalNumData[0] & 0x0f) + ((diskTotalNumData[0] & 0xf0) >> 4) * 10;
                    fs.Seek(headerFlagOffset, System.IO.SeekOrigin.Begin); // seek headerFlag
                    fs.Read(headerFlag, 0, headerFlagLen);
                    fs.Seek(DiskMarkOffset, System.IO.SeekOrigin.Begin); // seek DiskMark
                    fs.Read(DiskMark, 0, DiskMarkLen);

                    // check size format
                    if (HttpMan.fileSizeCheck(totalSize) == true)
                    {
                        // A true result from fileSizeCheck selects the too-large message; the
                        // label setter is empty, so neither message is shown.
                        setUploadFrmInfoLabel("File size too large.");
                    }
                    else
                    {
                        setUploadFrmInfoLabel("ready to upload.");
                    }

                    string[] array = new string[] {
                    System.Text.Encoding.ASCII.GetString(identificationCode),
                    titleKey,
                    count.ToString(),
                    headerFlag[0].ToString("X") + headerFlag[1].ToString("X"),
                    System.Text.Encoding.ASCII.GetString(DiskMark)
                };

                    System.Console.WriteLine("<IdentificationCode> : <TitleKey> : <DiscTotalNum> : <HeaderFlag> : <DiscMark>");
                    System.Console.WriteLine(array[0] + " : " + array[1] + " : " + array[2] + " : " + array[3] + " : " + array[4]);
                }
                else
                {
                    System.Console.WriteLine("File not found.");
                    System.Environment.Exit(1);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // Covers files listed in a master header that are missing, as well as a first file
                // that disappears after the existence check.
                System.Console.WriteLine("File not found.");
                System.Environment.Exit(1);
            }
            catch (ArgumentException Ex)
            {
                System.Console.WriteLine(Ex.Message);
                System.Environment.Exit(1);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        public void BankInfoUpdate()
        {
            // Sets the running flag, then prints synchronously; UpdateBankInfo clears the flag at
            // its end through BankInfoUpdateEnd.
            IsBankInfoCallerRunning = true;
            manager.UpdateBankInfo(this);
        }
        public void BankInfoUpdateEnd()
        {
            IsBankInfoCallerRunning = false;
        }
        public void BankInfoUpdateWait()
        {
            // Only clears the flag and does not block.
            IsBankInfoCallerRunning = false;
        }

        // manage bank menu item
        #region Bank Menu Item Method
        public void deleteImageToolStripMenuItem_Click(int bankNum)
        {
            // The bank number is passed through unchanged; range checking happens in the manager
            // before this call.
            HttpMan.delImage(bankNum);
        }
        #endregion

        #region Delegate
        private delegate void SetProgressBarCallBack(int value);
        private delegate void SetButtunTextCallBack(string text);
        private delegate void SetButtunEnableCallBack(bool able);
        private delegate void SetUploadFrmInfoLabelCallBack(string s);
        private delegate void ClearUploadedImageListCallBack();
        private delegate void SetItemToUploadedImageListCallBack(string[] item);
        #endregion
    }
}
