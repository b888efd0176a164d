/*
 * Lists the computers of the network through NetServerEnum and the disk shares of one computer
 * through NetShareEnum. Each call fills an unmanaged buffer, which is read entry by entry with
 * Marshal.PtrToStructure and then freed in a finally block. A non-zero status, or a missing
 * netapi32 library or entry point, becomes a result with Error Failed instead of an exception. Any
 * other exception still propagates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace De.Lantavo.Client.XamlTools
{
    /// <summary>Result of the search of computers in the network.</summary>
    public enum LantavoNetworkDiscoveryError
    {
        None,
        Failed,
    }

    /// <summary>A computer found in the network.</summary>
    public sealed class LantavoNetworkComputer
    {
        public LantavoNetworkComputer(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The computers found in the network, or why none were.</summary>
    public sealed class LantavoNetworkDiscoveryResult
    {
        public LantavoNetworkDiscoveryResult(LantavoNetworkDiscoveryError error, IReadOnlyList<LantavoNetworkComputer> computers)
        {
            Error = error;
            Computers = computers;
        }

        public LantavoNetworkDiscoveryError Error { get; }
        public IReadOnlyList<LantavoNetworkComputer> Computers { get; }
    }

    /// <summary>Lists the computers of the network (the Windows browse list of the domain or workgroup).</summary>
    public static class LantavoNetworkDiscovery
    {
        /// <summary>
        /// With -1 (MAX_PREFERRED_LENGTH) the API allocates as much as it needs. Together with the
        /// zero resume handle, every entry arrives in one call and no paging is done.
        /// </summary>
        private const int MaxPreferredLength = -1;
        /// <summary>
        /// Server type filter that matches every server type (SV_TYPE_ALL).
        /// </summary>
        private const uint SvTypeAll = 0xFFFFFFFF;

        public static LantavoNetworkDiscoveryResult GetNetworkComputers()
        {
            // Starts at zero so the finally block can tell whether the API allocated anything.
            var buffer = IntPtr.Zero;
            try
            {
                // Level 100 must match SERVER_INFO_100. A null server name means the local
                // computer, and a null domain means its primary domain. The total count is
                // discarded because all entries are read at once.
                var status = NativeMethods.NetServerEnum(null, 100, out buffer, MaxPreferredLength, out var read, out _, SvTypeAll, null, IntPtr.Zero);
                // Computers stays null here, unlike Shares in LantavoNetworkSharesResult, so
                // callers must check Error first.
                if (status != 0)
                    return new LantavoNetworkDiscoveryResult(LantavoNetworkDiscoveryError.Failed, null);

                var computers = new List<LantavoNetworkComputer>();
                // Entries lie back to back, so entry i starts at buffer + i * size. For example,
                // on 64-bit the int padded to 8 bytes plus an 8-byte pointer gives 16, so entry 2
                // starts at offset 32.
                var size = Marshal.SizeOf<NativeMethods.SERVER_INFO_100>();
                for (var i = 0; i < read; i++)
                {
                    var info = Marshal.PtrToStructure<NativeMethods.SERVER_INFO_100>(buffer + i * size);
                    // Marshalling copies the name into a managed string, so it stays valid after
                    // the buffer is freed.
                    computers.Add(new LantavoNetworkComputer(info.sv100_name));
                }
                return new LantavoNetworkDiscoveryResult(LantavoNetworkDiscoveryError.None, computers);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return new LantavoNetworkDiscoveryResult(LantavoNetworkDiscoveryError.Failed, null);
            }
            finally
            {
                // Frees the buffer whenever the API set it, including after a failed status or a
                // later exception.
                if (buffer != IntPtr.Zero)
                    NativeMethods.NetApiBufferFree(buffer);
            }
        }
    }

    /// <summary>A disk share of a computer: its root directory \\host\share.</summary>
    public sealed class LantavoNetworkShareInfo
    {
        public LantavoNetworkShareInfo(DirectoryInfo root)
        {
            Root = root;
        }

        public DirectoryInfo Root { get; }
    }

    /// <summary>The disk shares of a computer, or why they could not be listed.</summary>
    public sealed class LantavoNetworkSharesResult
    {
        public LantavoNetworkSharesResult(LantavoNetworkShareError error, IReadOnlyList<LantavoNetworkShareInfo> shares)
        {
            Error = error;
            // Shares is never null; a failure gives an empty list.
            Shares = shares ?? Array.Empty<LantavoNetworkShareInfo>();
        }

        public LantavoNetworkShareError Error { get; }
        public IReadOnlyList<LantavoNetworkShareInfo> Shares { get; }
    }

    /// <summary>Lists the disk shares of a computer in the network.</summary>
    public static class LantavoNetworkShare
    {
        private const int MaxPreferredLength = -1;
        /// <summary>
        /// The share type is kept in the low byte. Flags above it, such as the special-share bit,
        /// are masked off, so hidden administrative shares like C$ still count as disk shares.
        /// </summary>
        private const uint StypeMask = 0x000000FF;
        /// <summary>
        /// Type 0 is a disk tree; printer, device and IPC shares are skipped.
        /// </summary>
        private const uint StypeDiskTree = 0;

        public static LantavoNetworkSharesResult GetNetworkShares(string hostName)
        {
            var buffer = IntPtr.Zero;
            try
            {
                // Level 1 must match SHARE_INFO_1.
                var status = NativeMethods.NetShareEnum(hostName, 1, out buffer, MaxPreferredLength, out var read, out _, IntPtr.Zero);
                if (status != 0)
                    return new LantavoNetworkSharesResult(LantavoNetworkShareError.Failed, null);

                var shares = new List<LantavoNetworkShareInfo>();
                var size = Marshal.SizeOf<NativeMethods.SHARE_INFO_1>();
                for (var i = 0; i < read; i++)
                {
                    var info = Marshal.PtrToStructure<NativeMethods.SHARE_INFO_1>(buffer + i * size);
                    if ((info.shi1_type & StypeMask) == StypeDiskTree)
                        shares.Add(new LantavoNetworkShareInfo(new DirectoryInfo(@"\\" + hostName + @"\" + info.shi1_netname)));
                }
                return new LantavoNetworkSharesResult(LantavoNetworkShareError.NoError, shares);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return new LantavoNetworkSharesResult(LantavoNetworkShareError.Failed, null);
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                    NativeMethods.NetApiBufferFree(buffer);
            }
        }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Field order and the Unicode charset must match the Win32 layout; each string field is a
        /// pointer to UTF-16 text.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SERVER_INFO_100
        {
            public int sv100_platform_id;
            public string sv100_name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHARE_INFO_1
        {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int NetServerEnum(string serverName, int level, out IntPtr buffer, int preferredMaxLength,
            out int entriesRead, out int totalEntries, uint serverType, string domain, IntPtr resumeHandle);

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int NetShareEnum(string serverName, int level, out IntPtr buffer, int preferredMaxLength,
            out int entriesRead, out int totalEntries, IntPtr resumeHandle);

        /// <summary>
        /// Releases buffers allocated by NetServerEnum and NetShareEnum.
        /// </summary>
        [DllImport("netapi32.dll")]
        internal static extern int NetApiBufferFree(IntPtr buffer);
    }
}
