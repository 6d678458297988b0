/*
 * Declares the COM contract through which a host opens a contact source, walks its entries one at
 * a time, reads the last error and closes the source, together with the result codes those calls
 * return. The three interfaces build on one another, and each redeclares base members with new.
 * NfonContactSrv implements all three through a single set of public methods.
 */
using System.Runtime.InteropServices;

namespace CyviTor
{
    [Guid("70A58638-AEF1-4570-9E05-7BF47773C6BA")]
    [ComImport]
    public interface IContactSrv
    {
        /// <summary>
        /// Dispatch IDs run consecutively from this value, one per member in declaration order.
        /// </summary>
        [DispId(1610743808)]
        E_RESULT_CODES OpenSourceDatabase(
            [In, MarshalAs(UnmanagedType.BStr)] string sConfiguration,
            [In, MarshalAs(UnmanagedType.BStr)] string sExtra
        );

        [DispId(1610743809)]
        E_RESULT_CODES CloseSourceDatabase();

        [DispId(1610743810)]
        E_RESULT_CODES GetContactFirst(
            [Out, MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact
        );

        [DispId(1610743811)]
        E_RESULT_CODES GetContactNext(
            [Out, MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact
        );

        [DispId(1610743812)]
        E_RESULT_CODES GetContactAt(
            [In] int nIndex,
            [Out, MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact
        );

        [DispId(1610743813)]
        void GetLastError(
            [Out, MarshalAs(UnmanagedType.BStr)]out string strError
        );

        /// <summary>
        /// The callback arrives as IUnknown and is typed only as object on the managed side.
        /// </summary>
        [DispId(1610743814)]
        void RegisterProgressCallback(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pCallBack
        );
    }

    [Guid("3A0412CC-A98A-4ED1-9407-15EFADDCA10A")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IContactSrv2 : IContactSrv
    {
        /// <summary>
        /// Redeclared with new so this interface gets its own slot for the method, because
        /// inherited members give a ComImport interface no vtable slots of its own.
        /// </summary>
        new E_RESULT_CODES OpenSourceDatabase(
            [In, MarshalAs(UnmanagedType.BStr)] string sConfiguration,
            [In, MarshalAs(UnmanagedType.BStr)] string sExtra
        );
    }

    [Guid("70A58638-AEF1-4570-9E05-7BF47773C6BA")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IContactSrv3 : IContactSrv2
    {



        /// <summary>
        /// Every base member is redeclared here in the base's order, so this interface's own vtable
        /// carries the full set.
        /// </summary>
        new E_RESULT_CODES OpenSourceDatabase(
            [In, MarshalAs(UnmanagedType.BStr)] string sConfiguration,
            [In, MarshalAs(UnmanagedType.BStr)] string sExtra
        );

        new E_RESULT_CODES CloseSourceDatabase();

        new E_RESULT_CODES GetContactFirst(
            [Out, MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact
        );

        new E_RESULT_CODES GetContactNext(
            [Out, MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact
        );

        new E_RESULT_CODES GetContactAt(
            [In] int nIndex,
            [Out, MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact
        );

 
        new void GetLastError(
            [Out, MarshalAs(UnmanagedType.BStr)]out string strError
        );

        new void RegisterProgressCallback(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pCallBack
        );
    }

    [Guid("5428D110-9987-4CE8-B03A-8DBC3A91B29E")]
    public enum E_RESULT_CODES
    {
        eOK = 0,
        eFAILED = -1,
        eWAITTIMEOUT = -2,
        eFILENOTEXISTS = -3,
        /// <summary>
        /// 0x80004005 exceeds int.MaxValue, so unchecked is needed to store it as the negative int
        /// with the same bits. NfonContactSrv returns this code when it has no contact to hand out.
        /// </summary>
        eFALSE = unchecked((int)0x80004005),
        eINDEXOUTOFRANGE = -3,
    }
}
