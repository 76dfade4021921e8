/*
 * Exposes the doctor window to COM clients through late-bound IDispatch calls: write-only
 * properties hand over the connection, model path, log text and solver flags, and methods show,
 * embed, refresh and dispose the window.
 */
using System;
using System.Runtime.InteropServices;

namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// COM interface of the doctor window
    /// </summary>
    [Guid("8b6aa6d9-7097-3ddc-bfd6-111af4d34e04")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IPimsDoctor
    {
        string ConnectionString { set; }

        string ModelPath { set; }

        string LpOptimizerLog { set; }

        string XslpControlLog { set; }

        string WarnLog { set; }

        bool UseXNLP { set; }

        bool UseXSLP { set; }

        void Show();

        void ShowInFrame(uint parent);

        void RefreshUI();

        void Dispose();
    }
}
