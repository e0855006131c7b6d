/*
 * Declares a holder pairing a file path with an array of names, and a managed view of a COM
 * message-filter interface whose methods hand back raw integer results instead of throwing.
 */
namespace zipVerifier
{
    public class zipfileinfo
    {
        public string FileFullPath { get; set; }
        public string[] refNames { get; set; }
    };    
    /// <summary>
    /// Member order must match the COM vtable slots that follow IUnknown, so reordering these
    /// methods would send calls to the wrong slot.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("00000016-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessageFilter
    {
        /// <summary>
        /// PreserveSig returns the integer result to the caller as is, rather than turning failure
        /// codes into exceptions.
        /// </summary>
        [System.Runtime.InteropServices.PreserveSig()]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        int HandleInComingCall(int dwCallType, System.IntPtr hTaskCaller, int dwTickCount, System.IntPtr lpInterfaceInfo);

        [System.Runtime.InteropServices.PreserveSig()]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        int RetryRejectedCall(System.IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

        [System.Runtime.InteropServices.PreserveSig()]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        int MessagePending(System.IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
    }
}
