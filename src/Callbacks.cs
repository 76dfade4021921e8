namespace Belnelia.SupplyChain.PIMS.PimsDoctor
{
    /// <summary>
    /// Callback to close the window
    /// </summary>
    public delegate void CloseMeCallback();

    /// <summary>
    /// Callback to get the model PDIST xml
    /// </summary>
    /// <param name="modelPDISTXml">the model PDIST xml</param>
    public delegate void GetPDISTCallback(ref string modelPDISTXml);

    /// <summary>
    /// Callback to open the infeasibility window
    /// </summary>
    /// <param name="handleOld">the old window handle</param>
    /// <param name="handleNew">the new window handle</param>
    public delegate void OpenInfeasibilityWindowCallback(uint handleOld, out uint handleNew);

    /// <summary>
    /// Callback to open the solution status window
    /// </summary>
    /// <param name="handleOld">the old window handle</param>
    /// <param name="handleNew">the new window handle</param>
    public delegate void OpenSolutionStatusWindowCallback(uint handleOld, out uint handleNew);

    /// <summary>
    /// Callback to set the current case
    /// </summary>
    /// <param name="nCurrentCase">the current case</param>
    public delegate void SetCurrentCaseCallback(ref uint nCurrentCase);

    /// <summary>
    /// Callback to set the window title
    /// </summary>
    /// <param name="title">the title</param>
    public delegate void SetTitleCallback(ref string title);

    /// <summary>
    /// Callback to set the window handle
    /// </summary>
    /// <param name="handle">the window handle</param>
    public delegate void SetWindowHandleCallback(uint handle);

    /// <summary>
    /// Callback to notify that the UI is ready
    /// </summary>
    public delegate void UIReadyCallback();

    /// <summary>
    /// Notifies that the window maximized state has changed
    /// </summary>
    /// <param name="maximized">whether the window is maximized</param>
    public delegate void WindowMaximizeChanged(bool maximized);
}
