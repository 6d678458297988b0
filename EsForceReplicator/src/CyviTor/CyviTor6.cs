/*
 * Declares two versions of a COM interface, bound to native objects by Guid, for opening a source
 * database, reading contact objects, and reporting errors and progress; the newer version adds a
 * proxy setting. Each derived interface repeats its base's members in the same order, because .NET
 * COM interop does not merge inherited members into a derived interface's vtable. Slot order
 * therefore comes only from the order of declaration. Calls go straight through the runtime to the
 * native object, and no managed code runs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CyviTor
{
    /// <summary>
    /// ComImport with TypeIdentifier lets this local definition match any other definition that has
    /// the same Guid. The Guid alone picks the interface, so changing it makes the cast fail.
    /// </summary>
    [ComImport]
    [Guid("1624CB30-BA95-4377-AC17-F06499C3C63F")]
    [TypeIdentifier]
    public interface IContactSrv2 : IContactSrv
    {
        /// <summary>
        /// These members must keep the native interface's order and DispIds; inserting or
        /// reordering a member shifts every later vtable slot.
        /// </summary>
        [DispId(1610743808)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES OpenSourceDatabase(
            [In, MarshalAs(UnmanagedType.BStr)] string sConfiguration,
            [In, MarshalAs(UnmanagedType.BStr)] string sExtra);

        [DispId(1610743809)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES CloseSourceDatabase();

        /// <summary>
        /// The contact comes back as a runtime callable wrapper, and success is reported through
        /// the returned E_RESULT_CODES value.
        /// </summary>
        [DispId(1610743810)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES GetContactFirst(
            [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        [DispId(1610743811)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES GetContactNext(
            [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        [DispId(1610743812)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES GetContactAt(
            [In] int nIndex,
            [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        /// <summary>
        /// The message arrives as a BSTR, which is converted to a managed string.
        /// </summary>
        [DispId(1610743813)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetLastError(
            [MarshalAs(UnmanagedType.BStr)] out string strError);

        /// <summary>
        /// Any object may be passed; it is marshaled as its IUnknown pointer.
        /// </summary>
        [DispId(1610743814)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterProgressCallback(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pCallBack);

        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetNLogName([In, MarshalAs(UnmanagedType.BStr)] string sBaseName);
    }

    /// <summary>
    /// This version repeats all of IContactSrv2's members before adding SetProxy, which keeps the
    /// earlier slot order intact.
    /// </summary>
    [ComImport]
    [Guid("0F58FCB5-CDA9-40EF-A691-962167A2DA7E")]
    [TypeIdentifier]
    public interface IContactSrv3 : IContactSrv2
    {
        [DispId(1610743808)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES OpenSourceDatabase(
            [In, MarshalAs(UnmanagedType.BStr)] string sConfiguration,
            [In, MarshalAs(UnmanagedType.BStr)] string sExtra);

        [DispId(1610743809)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES CloseSourceDatabase();

        [DispId(1610743810)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES GetContactFirst(
            [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        [DispId(1610743811)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES GetContactNext(
            [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        [DispId(1610743812)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        E_RESULT_CODES GetContactAt(
            [In] int nIndex,
            [MarshalAs(UnmanagedType.Interface)] out IECOMContact ppContact);

        [DispId(1610743813)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetLastError(
            [MarshalAs(UnmanagedType.BStr)] out string strError);

        [DispId(1610743814)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RegisterProgressCallback(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pCallBack);

        [DispId(1610809344)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetNLogName([In, MarshalAs(UnmanagedType.BStr)] string sBaseName);

        /// <summary>
        /// bUse is marshaled as a plain 32-bit integer rather than a bool. The four strings,
        /// including the password, are passed as BSTRs.
        /// </summary>
        [DispId(1610874880)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetProxy(
            [In] int bUse,
            [In, MarshalAs(UnmanagedType.BStr)] string sSrv,
            [In, MarshalAs(UnmanagedType.BStr)] string sByP,
            [In, MarshalAs(UnmanagedType.BStr)] string sUsr,
            [In, MarshalAs(UnmanagedType.BStr)] string sPwd);
    }
}
