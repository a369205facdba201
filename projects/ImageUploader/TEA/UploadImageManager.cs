/*
 * Serves one command-line request against a target identified by IP address. A process-wide
 * singleton keeps one frmUploadImageFile per IP address and creates it on first use. Depending on
 * the mode string, it then uploads images to a bank, deletes a bank, or prints bank information.
 * The image type given to the first getInstance call is used for every later request.
 * UpdateBankInfo is the routine the form calls to print each loaded bank's fields, as returned by
 * the form's transfer manager.
 */
using System;
using System.Collections.Generic;


namespace TEA
{
    public class UploadImageManager
    {
        public enum ImageType
        {
            PaddedImage,  /* img.bdt and img.hdr generated with CreateFSTTitleIOSUImage.pl */
            MasterHeader  /* Master Partition created with CreateMasterPartition.pl */
        };
        private ImageType m_eImageType;

        private static UploadImageManager _instance = null;
        private static List<frmUploadImageFile> m_lstFrmUploadImage = new List<frmUploadImageFile>();
        public frmUploadImageFile frm;

        /// <summary>
        /// Only the first call's eImageType takes effect; later calls return the existing instance
        /// unchanged.
        /// </summary>
        public static UploadImageManager getInstance(ImageType eImageType)
        {
            if (_instance == null)
            {
                _instance = new UploadImageManager(eImageType);
            }
            return _instance;
        }

        private UploadImageManager(ImageType eImageType)
        {
            m_eImageType = eImageType;
        }
        ~UploadImageManager()
        {

        }
        /// <summary>
        /// Blocks until the current form signals that the upload finished or its timeout lapses.
        /// ShowUploadImageForm must have set frm first.
        /// </summary>
        public Boolean WaitForUpload()
        {
            return frm.WaitForEndSignal();
        }
        public void SetUploadTimeoutSeconds(Int32 nTimeoutSeconds)
        {
            this.frm.SetUploadTimeoutSeconds(nTimeoutSeconds);
        }
        public void ShowUploadImageForm(string _mode, string _ipaddr, string _bankno, UploadFileInfo[] _imageFiles)
        {
            int i;
            bool frmAlreadyExist = false;

            // Exact string match on the IP address. When nothing matches, i ends equal to Count,
            // so the separate flag decides whether an existing form is reused.
            for (i = 0; i < m_lstFrmUploadImage.Count; i++)
            {
                if (m_lstFrmUploadImage[i].ipaddr == _ipaddr)
                {
                    frmAlreadyExist = true;
                    break;
                }
            }
            if (frmAlreadyExist == true)
            {
                frm = m_lstFrmUploadImage[i];
            }
            else
            {
                System.Console.WriteLine("ImageUploader: about to create image uploader");
                // The form's constructor creates its transfer manager and queries the maximum bank
                // number before returning.
                frm = new frmUploadImageFile(this, _ipaddr);

                System.Console.WriteLine("ImageUploader: about to add unit to upload");
                m_lstFrmUploadImage.Add(frm);
            }

            if (_mode == "up")
            {
                // Convert.ToInt32 throws FormatException on non-numeric text. Valid banks run from
                // 0 to MaxBankNum inclusive; anything else ends the process with exit code 1.
                int uploadBankTarget = Convert.ToInt32(_bankno);
                if (uploadBankTarget < 0 || uploadBankTarget > frm.MaxBankNum)
                {
                    System.Console.WriteLine("BankNum is out of range.");
                    System.Environment.Exit(1);
                }
                System.Console.WriteLine("ImageUploader: passed bank max check");

                // Replaces _imageFiles through ref. For padded images it becomes a generated
                // header, data and padding; for master-header images it becomes the parsed file
                // list. StartUpload receives that replaced array, with the bank still passed as
                // the original string.
                frm.CheckUpFileInfo(ref _imageFiles, m_eImageType);
                System.Console.WriteLine("ImageUploader: passed file info check");

                frm.StartUpload(_bankno, _imageFiles, m_eImageType);
                System.Console.WriteLine("ImageUploader: upload started");
            }

            else if (_mode == "del")
            {
                int bankInt = Convert.ToInt32(_bankno);
                if (bankInt < 0 || bankInt > frm.MaxBankNum)
                {
                    System.Console.WriteLine("BankNum is out of range.");
                    System.Environment.Exit(1);
                }
                frm.deleteImageToolStripMenuItem_Click(bankInt);
            }

            else if (_mode == "info")
            {
                // BankInfoUpdate prints synchronously through UpdateBankInfo, and the wait call
                // afterwards only clears the running flag.
                frm.BankInfoUpdate();
                frm.BankInfoUpdateWait();
            }
        }
        public void CloseUploadImageForm(frmUploadImageFile frm)
        {
            m_lstFrmUploadImage.Remove(frm);
        }
        public void UpdateBankInfo(frmUploadImageFile frm)
        {
            List<int> bank_num_ary = new List<int>();
            string[] buf = new string[0];

            System.Console.WriteLine("<BankNo.> : <IdentificationCode> : <TitleKey> : <DiscTotalNum> : <HeaderFlag> : <DiscMark>");

            bank_num_ary = frm.HttpMan.GetLoadedBankNum();
            foreach (int each_num in bank_num_ary)
            {
                buf = frm.HttpMan.GetLoadedBankInfoList(each_num);
                // Uses the first six entries of each bank's info list, in the same order as the
                // six columns of the heading printed above.
                string[] array = new string[] { 
                  buf[0],
                  " : ",
                  buf[1],
                  " : ",
                  buf[2],
                  " : ",
                  buf[3],
                  " : ",
                  buf[4],
                  " : ",
                  buf[5]
                };

                System.Console.WriteLine(array[0] + array[1] + array[2] + array[3] + array[4] + array[5] + array[6] + array[7] + array[8] + array[9] + array[10]);
            }

            // Clears the form's running flag, so a later StartUpload does not wait on a bank info
            // update.
            frm.BankInfoUpdateEnd();
        }
    }
}
