/*
 * Declares a COM event callback delegate and a UID kind enum, each matched to a type library type
 * by the TypeIdentifier GUID and name.
 */
namespace rzdcxLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The GUID and name let the runtime treat this copy as the library's own type.
    /// </summary>
    [TypeIdentifier("17065994-85b5-4d8d-adc5-8402d27ee5c8", "rzdcxLib.IDCXREQEvents_OnQueryResponseRecievedEventHandler")]
    public delegate void IDCXREQEvents_OnQueryResponseRecievedEventHandler([MarshalAs(UnmanagedType.Interface)] DCXOBJ obj);

    [TypeIdentifier("17065994-85b5-4d8d-adc5-8402d27ee5c8", "rzdcxLib.UID_TYPE")]
    public enum UID_TYPE
    {
        /// <summary>
        /// These integers cross the COM boundary, so each value must stay as numbered.
        /// </summary>
        UID_TYPE_OTHER = 0,
        UID_TYPE_STUDY = 1,
        UID_TYPE_SERIES = 2,
        UID_TYPE_INSTANCE = 3,
        UID_TYPE_SCM_TRANSACTION = 4,
        UID_TYPE_MPPS = 5,
    }
}
