using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IpPbx.CLMgrLib
{
    /// <summary>
    /// IClientLineMgrDisp
    /// </summary>
    [ComImport, Guid("F8E5536B-4C00-11D3-80BC-00105A653379"), TypeIdentifier]
    public interface IClientLineMgrDisp
    {
        /// Name of currently used server 
        [DispId(46)]
        string DispGetCurrentServer
        {
            // The DispId must match the COM server's dispatch ID, and the returned BSTR is
            // converted to a managed string by interop.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(46)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// Name of currently used user 
        [DispId(47)]
        string DispGetCurrentUser
        {
            // Marshalled the same way as the server name, and DispId 47 must match.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(47)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// returns the user id and the access tokens for the current user 
        [MethodImpl(MethodImplOptions.InternalCall), DispId(198)]
        void GetAccessTokens(out int piUserId, [MarshalAs(UnmanagedType.BStr)] out string pszCurrentAccessToken, 
                             [MarshalAs(UnmanagedType.BStr)] out string pszVelvodexWareAccessToken);
    }

}
