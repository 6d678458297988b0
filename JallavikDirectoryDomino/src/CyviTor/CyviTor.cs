/*
 * Declares the COM contract a host uses to pull contacts from a source, together with the result
 * codes its calls return. A caller opens the source with a configuration string and an extra
 * string. It then walks the contacts with GetContactFirst and GetContactNext, or jumps to one with
 * GetContactAt. Error text comes from GetLastError, and CloseSourceDatabase ends the session.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace CyviTor
{
    /// <summary>
    /// ComImport together with TypeIdentifier marks this as an embedded interop type, so the
    /// runtime matches it to the COM interface by its Guid rather than by the assembly that
    /// declares it.
    /// </summary>
    [ComImport]
    [TypeIdentifier, Guid("70A58638-AEF1-4570-9E05-7BF47773C6BA")]
    public interface IContactSrv
    {
        [
            DispId(1610743808),MethodImpl(MethodImplOptions.InternalCall)
        ]
        E_RESULT_CODES OpenSourceDatabase([In, MarshalAs(UnmanagedType.BStr)] string sConfiguration, [In, MarshalAs(UnmanagedType.BStr)] string sExtra);
        [
            MethodImpl(MethodImplOptions.InternalCall),
            DispId(1610743809)
        ]
        E_RESULT_CODES CloseSourceDatabase();
        [
            DispId(1610743810),
            MethodImpl(MethodImplOptions.InternalCall)
        ]
        E_RESULT_CODES GetContactFirst([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [
            MethodImpl(MethodImplOptions.InternalCall),
            DispId(1610743811)
        ]
        E_RESULT_CODES GetContactNext([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [
            MethodImpl(MethodImplOptions.InternalCall),
            DispId(1610743812)
        ]
        E_RESULT_CODES GetContactAt([In] int nIndex, [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [
            DispId(1610743813),MethodImpl(MethodImplOptions.InternalCall)
        ]
        void GetLastError([MarshalAs(UnmanagedType.BStr)] out string strError);
        [
            DispId(1610743814),
            MethodImpl(MethodImplOptions.InternalCall)
        ]
        void RegisterProgressCallback([In, MarshalAs(UnmanagedType.IUnknown)] object pCallBack);
    }

}
namespace CyviTor
{
    [TypeIdentifier("830A4A89-816B-42B4-AA83-7E6ED62A2C02", "CyviTor.E_RESULT_CODES"), Guid("5428D110-9987-4CE8-B03A-8DBC3A91B29E")]
    public enum E_RESULT_CODES
    {
        /// <summary>
        /// eFILENOTEXISTS and eINDEXOUTOFRANGE below both equal -3, so a caller cannot tell them
        /// apart by value.
        /// </summary>
        eOK,
        eFALSE = -2147467259,
        eFAILED = -1,
        eWAITTIMEOUT = -2,
        eFILENOTEXISTS = -3,
        eINDEXOUTOFRANGE = -3
    }
}
