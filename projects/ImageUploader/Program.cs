/*
 * Parses the command line into action flags, a target address, a bank number and a list of files,
 * then drives an UploadImageManager to upload, delete or list bank images on that target. Before
 * an upload, the last file given is classified by its leading bytes. A compressed archive is
 * extracted into a temporary directory and replaced by the master header found inside it. A master
 * header is sent as it is, and anything else is sent as a padded image. After a successful upload,
 * the OS type read from the archive is written to the bank through a separate Run call. Most
 * argument and file errors print a message and end the process through Environment.Exit with a
 * nonzero code.
 */
using System;
using System.Net;
using System.IO;

using TEA;

namespace ImageUploader
{
    class Program
    {
        /// <summary>
        /// Result of signature sniffing. None covers unknown, too-short or missing files, which
        /// Main treats as padded images. WUMAD marks a compressed archive that must be extracted,
        /// and WUM marks a master header.
        /// </summary>
        enum ImageFileType
        {
            None,
            WUMAD,
            WUM
        }
        /// <summary>
        /// Printed when no arguments are given, after which the tool exits with code 1.
        /// </summary>
        static void Usage()
        {
            Console.WriteLine("Image Uploader by MION CALVEVO ver.0.0.8.6");
            Console.WriteLine(" -ip xx.xx.xx.xx             :Target IP address");
            Console.WriteLine(" -upload <1> [[-m|-w] | [-h:<2>]] <3> :Upload Image");
            Console.WriteLine("                                 <1>bank number");
            Console.WriteLine("                                 <2>optional header file path");
            Console.WriteLine("                                 <3>image file path");
            Console.WriteLine("                                 -m Process <3> as ATFS master header");
            Console.WriteLine("                                 -w Process <3> as WUMAD image");
            Console.WriteLine(" -delete <1>                 :Delete Image");
            Console.WriteLine("                              <1>bank number");
            Console.WriteLine(" -bankinfo                   :Bank Information");
            Console.WriteLine(" -timeout <n>                :Specify upload timeout, in seconds");
            Console.WriteLine(" -tmp <dir>                  :Specify temporary directory to use");
        }

        /// <summary>
        /// Compares only the first length bytes. An array shorter than length gives false instead
        /// of throwing, so a file shorter than a signature can never match it.
        /// </summary>
        static bool CompareBytes(byte[] a, byte[] b, int length)
        {
            if (a.Length < length || b.Length < length)
            {
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests the signatures in order, the two-byte archive signature first, so the first match
        /// wins; the three header signatures all map to WUM. Only FileNotFoundException is caught
        /// and reported, giving None; other I/O errors propagate to the caller.
        /// </summary>
        static ImageFileType DetermineImageFileType(string filepath)
        {
            byte[] ZIP_SIGNATURE = new byte[] { 0x50, 0x4b };
            byte[] WUM_SIGNATURE = new byte[] { 0x57, 0x69, 0x69, 0x20, 0x55, 0x00, 0x00, 0x00 };
            byte[] WUMAD_SIGNATURE = new byte[] { 0x57, 0x69, 0x69, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] WUM_H_SIGNATURE = new byte[] { 0x43, 0x41, 0x46, 0x45, 0x00, 0x00, 0x00, 0x00 };

            ImageFileType filetype = ImageFileType.None;

            try
            {
                using (FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (BinaryReader br = new BinaryReader(fileStream))
                {
                    // Reads at most eight bytes, the longest signature length, and ReadBytes
                    // returns fewer at end of file. Example: a one-byte file matches nothing,
                    // while a two-byte file can still match the archive signature.
                    byte[] signature = br.ReadBytes(WUM_SIGNATURE.Length);
                    if (CompareBytes(signature, ZIP_SIGNATURE, ZIP_SIGNATURE.Length))
                    {
                        filetype = ImageFileType.WUMAD;
                    }
                    else if (CompareBytes(signature, WUM_SIGNATURE, WUM_SIGNATURE.Length))
                    {
                        filetype = ImageFileType.WUM;
                    }
                    else if (CompareBytes(signature, WUMAD_SIGNATURE, WUMAD_SIGNATURE.Length))
                    {
                        filetype = ImageFileType.WUM;
                    }
                    else if (CompareBytes(signature, WUM_H_SIGNATURE, WUM_H_SIGNATURE.Length))
                    {
                        filetype = ImageFileType.WUM;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("{0} not found!", filepath);
            }

            return filetype;
        }

        /// <summary>
        /// Runs in three phases: parse every argument, then resolve the image type and extract
        /// archives, then perform the requested action. The upload branch always exits, so delete
        /// and bank info only run when no upload was requested, and both run if both flags are
        /// given.
        /// </summary>
        static void Main(string[] args)
        {
            bool isUpload = false;
            bool isDeleteUpload = false;
            bool isBankInfo = false;
            bool isMastering = false;
            string strIp = null;
            string bankNum = null;
            string tmpDir = null;

            bool deleteTmpDir = false;
            UploadFileInfo[] iData = null;
            // Replaced by the type detection below whenever an upload is requested; delete and
            // bank info keep this default when the manager is created.
            UploadImageManager.ImageType uploadType = UploadImageManager.ImageType.PaddedImage;
            // A negative value means no -timeout was given, so SetUploadTimeoutSeconds is never
            // called.
            int timeoutSeconds = -1;
            // Stays 255 unless an extracted archive holds a readable app descriptor, and this
            // value is still written to the bank after an upload.
            int osType = 255;

            if (args.Length == 0)
            {
                Usage();
                Environment.Exit(1);
            }

            // Each option consumes its own values by advancing i. Tokens that match no option are
            // skipped without any error.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-ip"))
                {
                    if (args.Length > i + 1)
                    {
                        string stringToTest = args[++i];
                        IPAddress ipAddress;
                        if (false == IPAddress.TryParse(stringToTest, out ipAddress))
                        {
                            Console.WriteLine("Error: A numeric value should be specified for the target IP address -ip xx.xx.xx.xx");
                            Environment.Exit(1);
                        }
                        strIp = stringToTest;

                        // Comparing the normalized text means any input that parses to the
                        // all-zero address enables mastering, which extracts an archive and exits
                        // before contacting a target.
                        if (ipAddress.ToString() == "0.0.0.0")
                        {
                            isMastering = true;
                        }
                    }
                    else
                    {
                        Console.WriteLine("Error: A numeric value should be specified for the target IP address -ip xx.xx.xx.xx");
                        Environment.Exit(1);
                    }
                }
                else if (args[i].Equals("-timeout"))
                {
                    // The value comes from the next token. A missing or non-integer value exits
                    // with code 1, while a negative integer is accepted and later treated as no
                    // timeout.
                    ++i;
                    if (args.Length <= i)
                    {
                        Console.WriteLine("Error: A numeric value should be specified for the timeout setting");
                        Environment.Exit(1);
                    }

                    bool conversionOk = Int32.TryParse(args[i], out timeoutSeconds);
                    if (!conversionOk)
                    {
                        Console.WriteLine("Error: Unable to convert {0} into a timeout in seconds value", args[i]);
                        Environment.Exit(1);
                    }
                }
                else if (args[i].Equals("-tmp"))
                {
                    ++i;
                    if (args.Length <= i)
                    {
                        Console.WriteLine("Error: A directory name must be specified with the -tmp setting");
                        Environment.Exit(1);
                    }

                    // Used only when an archive has to be extracted; a working subfolder is
                    // created beneath it.
                    tmpDir = args[i];
                }
                else if (args[i].Equals("-upload"))
                {
                    // Every failure inside lands in the catch below and exits with code 1. This
                    // includes running past the end of args through ++i, a non-numeric bank, or a
                    // path that File.GetAttributes cannot find.
                    try
                    {
                        string tmpDir2 = "-h:";
                        string tmpString = "";
                        string hFilePath = "";
                        bankNum = args[++i];
                        // Parsed only to validate; bankNum stays a string and is passed on exactly
                        // as typed.
                        Int32.Parse(bankNum);

                        bool hasArg = false;
                        // Consumes option tokens until the first one that is not -h:, -m or -w,
                        // and that token is taken as the image path. Example: -upload 3 -h:hdr.bin
                        // img.bin gives bankNum 3, hFilePath hdr.bin and tmpString img.bin.
                        do
                        {
                            hasArg = false;
                            tmpString = args[++i];

                            if (tmpString.StartsWith(tmpDir2))   //HASH書き込み
                            {
                                hasArg = true;
                                // A repeated -h: keeps only the last path given.
                                hFilePath = tmpString.Substring(tmpDir2.Length);
                            }
                            else if (tmpString == "-m")
                            {
                                // -m and -w set nothing; the type is decided later from the file
                                // contents.
                                Console.WriteLine("Warning: '-m' flag deprecated, will auto-detect mastering.");
                                hasArg = true;
                            }
                            else if (tmpString == "-w")
                            {
                                Console.WriteLine("Warning: '-w' flag deprecated, will auto-detect compressed archives.");
                                hasArg = true;
                            }
                        }
                        while (hasArg);

                        if (hFilePath.Length > 0)
                        {
                            if (uploadType != UploadImageManager.ImageType.PaddedImage)
                            {
                                throw new Exception("Warning: Syntax Error: When using -h option, Neither -m nor -w can be used");
                            }

                            // With a folder, the header path is not used and only the folder's
                            // masterheader.bin is uploaded. With a file, the header is placed
                            // first so that the image stays last, which is the element type
                            // detection examines.
                            if ((File.GetAttributes(tmpString) & FileAttributes.Directory) == FileAttributes.Directory)
                            {
                                if (!Path.IsPathRooted(tmpString))
                                {
                                    tmpString = Path.Combine(Environment.CurrentDirectory, tmpString);
                                }
                                Console.WriteLine("Uploading image files from folder \'{0}\'.", tmpString);
                                tmpString = Path.Combine(tmpString, "masterheader.bin");

                                // If masterheader.bin is missing, DetermineImageFileType reports
                                // it and returns None, so this check exits with code -2.
                                if (ImageFileType.WUM != Program.DetermineImageFileType(tmpString))
                                {
                                    Console.WriteLine("Error: {0} file has an incorrect master header!", tmpString);
                                    Environment.Exit(-2);
                                }

                                iData = new UploadFileInfo[] { new UploadFileInfo(tmpString) };
                            }
                            else
                            {
                                // Example: hdr.bin with img.bin gives the list [hdr.bin, img.bin].
                                iData = new UploadFileInfo[] { new UploadFileInfo(hFilePath), new UploadFileInfo(tmpString) };
                            }
                        }
                        else if ((File.GetAttributes(tmpString) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            if (!Path.IsPathRooted(tmpString))
                            {
                                tmpString = Path.Combine(Environment.CurrentDirectory, tmpString);
                            }

                            Console.WriteLine("Uploading image files from folder \'{0}\'.", tmpString);
                            // Relative folders were made absolute above, so the printed folder and
                            // the header path are both full paths.
                            tmpString = Path.Combine(tmpString, "masterheader.bin");

                            if (ImageFileType.WUM != Program.DetermineImageFileType(tmpString))
                            {
                                Console.WriteLine("Error: {0} file has an incorrect master header!", tmpString);
                                Environment.Exit(-2);
                            }

                            iData = new UploadFileInfo[] { new UploadFileInfo(tmpString) };
                        }
                        else
                        {
                            // A plain file passes through unchecked here; its type is resolved
                            // after all arguments are parsed.
                            iData = new UploadFileInfo[] { new UploadFileInfo(tmpString) };
                        }

                        isUpload = true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        Console.WriteLine("Syntax error or file not found.");
                        Console.WriteLine("Please check usage and verify that the files specified exist.");
                        Environment.Exit(1);
                    }
                }
                else if (args[i].Equals("-delete"))
                {
                    try
                    {
                        bankNum = args[++i];
                        Int32.Parse(bankNum);
                        isDeleteUpload = true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        Console.WriteLine(" -delete <1>                 :Delete Image");
                        Console.WriteLine("                              <1>bank number");
                        Environment.Exit(1);
                    }
                }
                else if (args[i].Equals("-bankinfo"))
                {
                    // Needs no value. Bank info runs after any delete and is skipped when an
                    // upload was requested, because the upload branch exits first.
                    isBankInfo = true;
                    continue;
                }
            }

            // An address given on the command line wins over the environment variable. If neither
            // gives one, the run stops only after any extraction has finished.
            if (strIp == null)
            {
                strIp = System.Environment.GetEnvironmentVariable("MION_IP_ADDRESS");
            }

            if (isUpload)
            {
                if (iData == null || iData.Length == 0)
                {
                    Console.WriteLine("Missing required image file name or folder on the command line!");
                    System.Environment.Exit(1);
                }

                // Only the last entry is classified, so with -h the header file never affects the
                // chosen type.
                ImageFileType filetype = DetermineImageFileType(iData[iData.Length - 1].FileName);

                switch (filetype)
                {
                    case ImageFileType.WUMAD:
                        Console.WriteLine("File {0} is a compressed archive file.", iData[iData.Length - 1].FileName);
                        uploadType = UploadImageManager.ImageType.MasterHeader;
                        // Collapses the list to the archive alone and drops any -h header. After
                        // extraction the list is replaced again by the extracted masterheader.bin.
                        iData = new UploadFileInfo[] { new UploadFileInfo(iData[iData.Length - 1].FileName) };
                        // Set only for archives, and it triggers the temporary-directory and
                        // extraction block below.
                        deleteTmpDir = true;
                        break;

                    case ImageFileType.WUM:
                        Console.WriteLine("File {0} is a master image header file.", iData[iData.Length - 1].FileName);
                        uploadType = UploadImageManager.ImageType.MasterHeader;
                        break;

                    default:
                        Console.WriteLine("File {0} is a padded image file", iData[iData.Length - 1].FileName);
                        uploadType = UploadImageManager.ImageType.PaddedImage;
                        break;
                }
            }

            // The temporary root comes from -tmp, then TEMP, then TMP; if none is set, the run
            // exits with code -1.
            if (deleteTmpDir)
            {
                if (tmpDir == null)
                {
                    tmpDir = System.Environment.GetEnvironmentVariable("TEMP");
                    if (tmpDir == null)
                    {
                        tmpDir = System.Environment.GetEnvironmentVariable("TMP");
                        if (tmpDir == null)
                        {
                            System.Console.WriteLine("Syntax Error: no temporary path specified and no TEMP or TMP variable defined in the system!");
                            Environment.Exit(-1);
                        }
                    }
                }

                // Forward slashes become backslashes so the path built below uses one separator
                // style. Example: -tmp C:/work with a prefix of s1_ gives
                // C:\work\s1_NHBImageUploader.
                tmpDir = tmpDir.Replace('/', '\\');

                try
                {
                    // Get session path prefix to help differentiate unique /tmp/ targets for multisession dev environments that are 
                    // each impersonating the same underlying user login.
                    string SESSION_PATH_PREFIX = System.Environment.GetEnvironmentVariable("SESSION_PATH_PREFIX");
                    if (SESSION_PATH_PREFIX == null)
                        SESSION_PATH_PREFIX = String.Empty;

                    tmpDir = String.Format(@"{0}\{1}NHBImageUploader", tmpDir, SESSION_PATH_PREFIX);
                    // CreateDirectory leaves an existing folder in place, so files from earlier
                    // extractions remain and matching entries overwrite them.
                    Directory.CreateDirectory(tmpDir);

                    bool foundMasterHeaderFile = false;

                    Console.WriteLine("Decompressing master archive into directory {0}", tmpDir);
                    if (Directory.Exists(tmpDir))
                    {
                        // Only leftover .tmp files are removed, and other files from previous runs
                        // stay. The read-only flag is cleared first so that File.Delete can remove
                        // each file, and a failed delete is reported without stopping.
                        string[] fileListTemp = Directory.GetFiles(tmpDir, "*.tmp");

                        foreach (string fileDelete in fileListTemp)
                        {
                            string filePath = Path.Combine(tmpDir, fileDelete);

                            FileInfo file = new FileInfo(filePath);
                            file.Attributes &= (~FileAttributes.ReadOnly);
                            try
                            {
                                File.Delete(filePath);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Unable to delete {0}!\n  {1}", filePath, e.Message);
                            }
                        }
                    }

                    // Every entry is extracted into the same folder, and entries are checked by
                    // file name only, with any directory part removed.
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(iData[0].FileName))
                    {
                        foreach (Ionic.Zip.ZipEntry e in zip)
                        {
                            string targetName = Path.GetFileName(e.FileName);

                            Console.WriteLine("Decompressing file {0}...", targetName);
                            e.Extract(tmpDir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                            // A bad master header stops the run at once with code -2, even if
                            // later entries remain.
                            if (targetName == "masterheader.bin")
                            {
                                if (ImageFileType.WUM != Program.DetermineImageFileType(Path.Combine(tmpDir, targetName)))
                                {
                                    Console.WriteLine("Error: {0} file has an incorrect master header!", targetName);
                                    Environment.Exit(-2);
                                }
                                foundMasterHeaderFile = true;
                            }

                            // Reads the first 2048 characters of the descriptor and takes the
                            // single character four positions before the closing os_version tag.
                            // Example: text ending in 4abc</os_version> gives 4, so osType becomes
                            // 1, and 8 gives 2. Any other character leaves osType unchanged, and
                            // if several descriptors exist the last decisive one wins.
                            if (targetName.EndsWith("res.appxml.bin"))
                            {
                                char[] bytes = new char[2048];

                                try
                                {
                                    FileStream fs = new FileStream(Path.Combine(tmpDir, targetName), FileMode.Open); //open file to read app.xml
                                    StreamReader sr = new StreamReader(fs);

                                    sr.Read(bytes, 0, bytes.Length);

                                    string byteString = new string(bytes);
                                    // Without the tag, IndexOf returns -1 and Substring throws;
                                    // the catch below reports that and extraction goes on.
                                    string os = byteString.Substring(byteString.IndexOf("</os_version>") - 4, 1);
                                    if (os == "4")
                                    {
                                        osType = 1; //ndebug
                                        Console.WriteLine("App built with NDEBUG OS.");
                                    }
                                    else if (os == "8")
                                    {
                                        osType = 2; //debug
                                        Console.WriteLine("App built with DEBUG OS.");
                                    }
                                    else
                                    {
                                        Console.WriteLine("Unable to determine the OS used in the image!");
                                        continue;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure here only prints a message; extraction continues
                                    // with osType unchanged.
                                    Console.WriteLine("Exception occured when trying to read app.xml file for OS tracking in MION");
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }
                    }

                    // Checked after all entries are extracted; an archive without masterheader.bin
                    // exits with code -1.
                    if (foundMasterHeaderFile == false)
                    {
                        Console.WriteLine("Error: WUMAD file does not contain master header");
                        Environment.Exit(-1);
                    }

                    // Mastering ends here with code 0, leaving the extracted files in the
                    // temporary folder and never contacting a target.
                    if (isMastering)
                    {
                        Console.WriteLine("WUMAD file extraction complete.");
                        Environment.Exit(0);
                    }

                    // From here on, the upload sends only the extracted header, using the
                    // MasterHeader type set during detection.
                    iData = new UploadFileInfo[] { new UploadFileInfo(tmpDir + "\\masterheader.bin") };
                }
                catch (Exception e)
                {
                    // This catch covers the whole block, not only directory creation, so zip and
                    // extraction errors also print this message and exit with code -1.
                    Console.WriteLine("Error: can not create directory: " + e.Message);
                    Environment.Exit(-1);
                }
            }

            if (strIp == null)
            {
                System.Console.WriteLine("Please specify target IP address.");
                Environment.Exit(-1);
            }

            // Created for every action; for delete and bank info, uploadType keeps its PaddedImage
            // default.
            UploadImageManager manager = UploadImageManager.getInstance(uploadType);

            if (isUpload)
            {
                Console.WriteLine("Target Address : {0}", strIp);
                Console.WriteLine("Target Bank : {0}", bankNum);
                if (iData != null)
                {
                    foreach (UploadFileInfo fileInfo in iData)
                    {
                        Console.WriteLine("Target ImageFile : {0}", fileInfo.FileName);
                    }
                }

                manager.ShowUploadImageForm("up", strIp, bankNum, iData);

                // The timeout is applied after ShowUploadImageForm and before WaitForUpload, and a
                // value of zero is still applied.
                if (timeoutSeconds >= 0)
                {
                    manager.SetUploadTimeoutSeconds(timeoutSeconds);
                    Console.WriteLine("Upload Timeout seconds : {0}", timeoutSeconds);
                }

                // Success and failure both exit inside this branch, so delete and bank info below
                // never run in the same invocation as an upload.
                if (manager.WaitForUpload())
                {
                    Console.WriteLine("");
                    Console.WriteLine("ImageUplaoder: Done.");
                    Console.WriteLine("ImageUploader Return: 0");

                    //Set OS version to MION bank information.
                    int offset = 100 + Convert.ToInt32(bankNum);
                    int result = MionPS.Run(strIp + " " + offset + " -s " + osType);
                    if (result == 0)
                    {
                        Console.WriteLine("Wrote " + osType + " to MION. At offset " + offset);
                    }
                    else
                    {
                        // A failure here only warns, and the process still exits with 0 because
                        // the image itself was uploaded.
                        Console.WriteLine("Couldn't write the OS version to MION.  The file was uploaded, but you may experience difficulty when launching the title using cafex discrun.");
                    }
                    Environment.Exit(0);
                }
                else
                {
                    Console.WriteLine("");
                    Console.WriteLine("ImageUploader: ERROR Uploading.");
                    Console.WriteLine("ImageUploader Return: 1");

                    Environment.Exit(1);
                }
            }

            if (isDeleteUpload)
            {
                Console.WriteLine("Target Address : {0}", strIp);
                Console.WriteLine("Target Bank : {0}", bankNum);

                // Delete passes no file list, and bank info below passes an empty bank number.
                manager.ShowUploadImageForm("del", strIp, bankNum, null);
                Console.WriteLine("Done.");
            }

            if (isBankInfo)
            {
                Console.WriteLine("Target Address : {0}", strIp);

                manager.ShowUploadImageForm("info", strIp, "", null);
                Console.WriteLine("Done.");
            }

            // Reached after delete, bank info, or when no action flag was given, and it reports
            // success in every case.
            Console.WriteLine("ImageUploader Return: 0");
            Environment.Exit(0);
        }
    }
}
