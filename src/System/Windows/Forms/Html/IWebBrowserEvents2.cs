/*
 * Declares a dispatch-only COM interface through which the browser calls back an implementing
 * object on navigation, document load, window closing and navigation errors. Calls are matched by
 * each method's DispId, not by method name or order.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using System.Xml.XPath;



namespace System.Windows.Forms.Html
{
    /// <summary>
    /// This interface is used to receive events from the browser.
    /// </summary>
    [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowserEvents2
    {
        /// <summary>
        /// Both postData and cancel are passed by reference, so the handler can hand values back to
        /// the browser.
        /// </summary>
        [DispId(0xfa)]
        void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel);
        [DispId(0xfc)]
        void NavigateComplete2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, string url);
        [DispId(0x103)]
        void DocumentComplete([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, string url);
        [DispId(0x107)]
        void WindowClosing(bool isChildWindow, ref bool cancel);
        /// <summary>
        /// statusCode arrives as an integer.
        /// </summary>
        [DispId(0x10f)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, string url, string targetFrameName, int statusCode, ref bool cancel);

    } // end IWebBrowserEvents2

} // end namespace.
