/*
 * Exposes a COM contact collection to .NET. Items are read by index or counted, and it can be
 * iterated with foreach: the enumerator at DispId -4 (the standard new-enum dispatch id) is
 * marshaled from IEnumVARIANT to an IEnumerator.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable

namespace CyviTor
{
    /// <summary>
    /// TypeIdentifier with this Guid lets the runtime treat this embedded interface as equivalent
    /// to other declarations with the same GUID.
    /// </summary>
    [TypeIdentifier]
    [Guid("56E96CB4-F4DD-4740-B26D-943E4D93F6B2")]
    [ComImport]
    public interface IECOMContacts : System.Collections.IEnumerable
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        new System.Collections.IEnumerator GetEnumerator();

        // Properties
        [DispId(0)]
        object this[[In] int Index]
        {
            // Each item comes back as a raw IUnknown, so callers must cast it to a concrete
            // interface themselves.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
        }
        [DispId(1)]
        int Count
        {
            // InternalCall means no managed body exists; the runtime forwards the call to the COM
            // object.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }
    }
}
