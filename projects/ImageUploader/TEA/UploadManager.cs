/*
 * Declares a callback type that receives a frmUploadImageFile form.
 */
using System.Windows.Forms;

namespace TEA
{
    public delegate void AsyncUpdateBankInfo(frmUploadImageFile frm);
}
