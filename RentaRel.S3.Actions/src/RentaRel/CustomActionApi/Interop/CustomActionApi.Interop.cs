/*
 * Declares the COM interfaces through which an action reaches the host's data. A validate context
 * exposes a property store. The store returns single property objects by name or reads and writes
 * typed values by name. List-valued properties come back as an indexed strings object. No member
 * has a managed body: each call is dispatched through COM to the host's object, matched by the
 * interface GUID and the member's DispId. The S3 actions in this document use the store's boolean
 * and strings getters, and they walk a strings object from index 0 to Count − 1.
 */
namespace RentaRel.CustomActionApi.Interop
{
    /// <summary>
    /// COM interface of the host, declared once for the host and the packages; the GUID and DispIds must match the host's type
    /// library exactly, or calls bind to the wrong member or fail at run time.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("7FD264E4-34B3-4B67-B7F5-490124E8B9C3")]
    public partial interface ICustomActionValidateContext
    {
        /// <summary>
        /// Property store seen during validation; the S3 actions call get_PropertyAsStrings on it
        /// to count the keys to delete before the action runs.
        /// </summary>
        [System.Runtime.InteropServices.DispId(302)]
        RentaRel.CustomActionApi.Interop.IPropertyStore Properties
        {
            [System.Runtime.InteropServices.DispId(302)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }
    }

    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("A8C6129E-923C-4B8D-B9D2-4901C2C86FD4")]
    public partial interface IProperty
    {
        /// <summary>
        /// Boolean value of one property object; the getter and setter share DispId 205, as the get
        /// and put halves of one COM property do, so the host tells them apart by call kind rather
        /// than by id.
        /// </summary>
        [System.Runtime.InteropServices.DispId(205)]
        bool AsBoolean
        {
            [System.Runtime.InteropServices.DispId(205)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            [System.Runtime.InteropServices.DispId(205)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
    }

    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("AEF39A7D-3246-4B4B-8C79-7382B24E2067")]
    public partial interface IPropertyStore
    {
        /// <summary>
        /// Looks up a property object by name; IndexerName gives the indexer the metadata name
        /// PropertiesByName instead of Item, while binding still goes by DispId 203.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("PropertiesByName")]
        [System.Runtime.InteropServices.DispId(203)]
        RentaRel.CustomActionApi.Interop.IProperty this[
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string AName]
        {
            [System.Runtime.InteropServices.DispId(203)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Typed accessors that take a name are declared as SpecialName get_/set_ method pairs
        /// because C# cannot declare a named property with a parameter; callers therefore invoke
        /// them as methods, for example get_PropertyAsBoolean(name).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.CompilerServices.SpecialName()]
        [System.Runtime.InteropServices.DispId(205)]
        int get_PropertyAsInteger(
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);

        /// <summary>
        /// Writes an integer under the given name; the shared DispId 205 ties it to
        /// get_PropertyAsInteger above as one COM property.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.CompilerServices.SpecialName()]
        [System.Runtime.InteropServices.DispId(205)]
        void set_PropertyAsInteger(
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name,
            [System.Runtime.InteropServices.In()] int Value);

        /// <summary>
        /// Reads a named property as a boolean; S3BucketDownloadDirectory reads its
        /// concurrent-download flag this way. DispId 207 pairs this getter with
        /// set_PropertyAsBoolean below.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.CompilerServices.SpecialName()]
        [System.Runtime.InteropServices.DispId(207)]
        bool get_PropertyAsBoolean(
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);

        /// <summary>
        /// Writes a boolean under the given name through the put half of DispId 207.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.CompilerServices.SpecialName()]
        [System.Runtime.InteropServices.DispId(207)]
        void set_PropertyAsBoolean(
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name,
            [System.Runtime.InteropServices.In()] bool Value);

        /// <summary>
        /// Returns a list-valued property as an IStringsObject rather than a managed array, so
        /// every Count or item read is a further COM call; only a getter is declared, so a whole
        /// list cannot be replaced through this interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.CompilerServices.SpecialName()]
        [System.Runtime.InteropServices.DispId(211)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        RentaRel.CustomActionApi.Interop.IStringsObject get_PropertyAsStrings(
            [System.Runtime.InteropServices.In()]
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name);
    }

    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("744A67B8-42FD-4D8D-B251-078EA288810A")]
    public partial interface IStringsObject
    {
        /// <summary>
        /// Number of strings held; callers loop while the index is below this value, and validation
        /// compares it against 0 and 1000.
        /// </summary>
        [System.Runtime.InteropServices.DispId(201)]
        int Count
        {
            [System.Runtime.InteropServices.DispId(201)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Reads or writes one string by position, marshalled as a BSTR in both directions; callers
        /// here use indexes 0 to Count − 1.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Strings")]
        [System.Runtime.InteropServices.DispId(203)]
        string this[
            [System.Runtime.InteropServices.In()] int Index]
        {
            [System.Runtime.InteropServices.DispId(203)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            get;
            // The setter takes the index and the new string, both passed in only.
            [System.Runtime.InteropServices.DispId(203)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType = System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
}
