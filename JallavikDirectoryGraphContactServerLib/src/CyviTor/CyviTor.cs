/*
 * Declares the managed form of a COM contact-server contract: a result-code enum and three
 * interface versions, each deriving from the one before and adding one member (SetNLogName, then
 * SetProxy). All three are ComImport interfaces with no managed bodies, so every call is forwarded
 * to the COM object that implements them. TypeIdentifier lets the runtime treat these types as
 * equivalent to same-GUID types declared in other assemblies.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyviTor
{
    /// <summary>
    /// Used as the result type of the interface methods below. eFALSE holds the same number as
    /// E_FAIL (0x80004005 read as a signed int), so a comparison against either name matches the
    /// same result.
    /// </summary>
    [Guid("5428D110-9987-4CE8-B03A-8DBC3A91B29E")]
    [TypeIdentifier("830A4A89-816B-42B4-AA83-7E6ED62A2C02", "CyviTor.E_RESULT_CODES")]
    public enum E_RESULT_CODES
    {
        eOK = 0,
        eFALSE = -2147467259,
        eFAILED = -1,
        eWAITTIMEOUT = -2,
        eFILENOTEXISTS = -3,
        eINDEXOUTOFRANGE = -3,
        // HRESULT names of the same contract
        S_OK = 0,
        /// <summary>
        /// The unchecked cast is needed because 0x80004005 exceeds int.MaxValue; it keeps the bit
        /// pattern, which gives -2147467259.
        /// </summary>
        E_FAIL = unchecked((int)0x80004005),
        E_ACCESSDENIED = unchecked((int)0x80070005),
    }

    /// <summary>
    /// Base version of the interface; the GUID must equal the COM interface ID, because the runtime
    /// asks the object for the interface by this value.
    /// </summary>
    [Guid("70A58638-AEF1-4570-9E05-7BF47773C6BA")]
    [TypeIdentifier]
    [ComImport]
    public interface IContactSrv
    {
        /// <summary>
        /// InternalCall together with ComImport means there is no managed body: the call goes to
        /// the COM object, and the DispId identifies the member for late-bound dispatch. Both
        /// strings are marshalled as COM BSTRs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743808)]
        E_RESULT_CODES OpenSourceDatabase([In] [MarshalAs(UnmanagedType.BStr)] string sConfiguration, [In] [MarshalAs(UnmanagedType.BStr)] string sExtra);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743809)]
        E_RESULT_CODES CloseSourceDatabase();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743810)]
        E_RESULT_CODES GetContactFirst([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743811)]
        E_RESULT_CODES GetContactNext([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743812)]
        E_RESULT_CODES GetContactAt([In] int nIndex, [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743813)]
        void GetLastError([MarshalAs(UnmanagedType.BStr)] out string strError);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743814)]
        void RegisterProgressCallback([In] [MarshalAs(UnmanagedType.IUnknown)] object pCallBack);
    }

    /// <summary>
    /// A ComImport interface's vtable holds only the members it declares itself, so every inherited
    /// method is redeclared with new, in the base order and with the base DispId; dropping or
    /// reordering one would shift the slots and call the wrong native method.
    /// </summary>
    [Guid("1624CB30-BA95-4377-AC17-F06499C3C63F")]
    [TypeIdentifier()]
    [ComImport]
    public interface IContactSrv2 : IContactSrv
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743808)]
        new E_RESULT_CODES OpenSourceDatabase([In] [MarshalAs(UnmanagedType.BStr)] string sConfiguration, [In] [MarshalAs(UnmanagedType.BStr)] string sExtra);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743809)]
        new E_RESULT_CODES CloseSourceDatabase();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743810)]
        new E_RESULT_CODES GetContactFirst([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743811)]
        new E_RESULT_CODES GetContactNext([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743812)]
        new E_RESULT_CODES GetContactAt([In] int nIndex, [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743813)]
        new void GetLastError([MarshalAs(UnmanagedType.BStr)] out string strError);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743814)]
        new void RegisterProgressCallback([In] [MarshalAs(UnmanagedType.IUnknown)] object pCallBack);
        /// <summary>
        /// SetNLogName takes the slot after the seven inherited methods and has a DispId of its
        /// own.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809344)]
        void SetNLogName([In] [MarshalAs(UnmanagedType.BStr)] string sBaseName);
    }

    /// <summary>
    /// Repeats all eight members of IContactSrv2 in the same order, for the same vtable reason, and
    /// then appends SetProxy.
    /// </summary>
    [Guid("0F58FCB5-CDA9-40EF-A691-962167A2DA7E")]
    [TypeIdentifier()]
    [ComImport]
    public interface IContactSrv3 : IContactSrv2
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743808)]
        new E_RESULT_CODES OpenSourceDatabase([In] [MarshalAs(UnmanagedType.BStr)] string sConfiguration, [In] [MarshalAs(UnmanagedType.BStr)] string sExtra);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743809)]
        new E_RESULT_CODES CloseSourceDatabase();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743810)]
        new E_RESULT_CODES GetContactFirst([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743811)]
        new E_RESULT_CODES GetContactNext([MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743812)]
        new E_RESULT_CODES GetContactAt([In] int nIndex, [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743813)]
        new void GetLastError([MarshalAs(UnmanagedType.BStr)] out string strError);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610743814)]
        new void RegisterProgressCallback([In] [MarshalAs(UnmanagedType.IUnknown)] object pCallBack);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809344)]
        new void SetNLogName([In] [MarshalAs(UnmanagedType.BStr)] string sBaseName);
        /// <summary>
        /// The use flag is passed as an int rather than a bool, followed by four BSTR strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610874880)]
        void SetProxy([In] int bUse, [In] [MarshalAs(UnmanagedType.BStr)] string sSrv, [In] [MarshalAs(UnmanagedType.BStr)] string sByP, [In] [MarshalAs(UnmanagedType.BStr)] string sUsr, [In] [MarshalAs(UnmanagedType.BStr)] string sPwd);
    }
}
