/*
 * Declares the calls the host answers for the doctor window over IDispatch. The window-opening
 * calls take the old handle and return a new one through out, while ref parameters let the host
 * replace the title, case number and PDIST xml.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// COM callback interface implemented by the host
    /// </summary>
    [Guid("30cd2558-8f07-3051-af68-892e3d9cd75b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IPimsDoctorCallback
    {
        void OpenSolutionStatusWindow(uint handleOld, out uint handleNew);

        void OpenInfeasibilityWindow(uint handleOld, out uint handleNew);

        void GetPDIST(ref string modelPDISTXml);

        void SetWindowHandle(uint handle);

        void SetTitle(ref string title);

        void SetCurrentCase(ref uint nCurrentCase);

        void CloseMe();

        void UIReady();
    }
}
