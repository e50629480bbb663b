/*
 * Declares opaque, fixed-size value types that give managed code a correctly sized and aligned
 * slot for native C++ objects without exposing their contents. Each struct's byte count comes from
 * its StructLayout Size, and its one private field only sets the alignment, so C# code can hold,
 * copy or pass these values but cannot read their members. The delegate receives the completion
 * percentage, and it takes its cancel flag by reference, so a callback that sets the flag passes
 * the request back to the caller that invoked it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size pads the struct to 48 bytes, although the long field covers only the first 8, and the long
/// makes the whole block 8-byte aligned; UnsafeValueType flags it as holding an unmanaged buffer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48), NativeCppClass, UnsafeValueType]
internal struct _stat64i32
{
    private long m_Alignment;
}

/// <summary>
/// An int field gives only 4-byte alignment, so this 8-byte block can start on any 4-byte boundary,
/// unlike the long-based types.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
internal struct _Mbstatet
{
    private int m_Alignment;
}

////////////////////////////////////////////////////////////////////////////////
namespace ElroTia
{
    /// <summary>
    /// At 232 bytes this is the largest block here, and the size is a whole multiple of 8 (29 × 8),
    /// which matches the alignment the long field imposes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 232), NativeCppClass, UnsafeValueType]
    internal struct DelegateLog
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct CriticalSectionScope
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct NativeRegistrarDelegates
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct ReadLockScope
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct WriteLockScope
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32), NativeCppClass]
    internal struct FSA
    {
        private long m_Alignment;
    }
}

namespace ElroTia.ElroTiaReg
{
    /// <summary>
    /// The nested HttpArg declaration takes no space inside Http, so Http stays 48 bytes and
    /// HttpArg is a separate 16-byte type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 48), NativeCppClass, UnsafeValueType]
    internal struct Http
    {
        private long m_Alignment;

        /// <summary>
        /// CLSCompliant(false) marks this public nested type as not guaranteed usable from every
        /// .NET language.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass, CLSCompliant(false)]
        public struct HttpArg
        {
            private long m_Alignment;
        }
    }
}

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct _Container_base12
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
    internal struct _Container_proxy
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16), NativeCppClass]
    internal struct _Iterator_base12
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct _Atomic_address
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
    internal struct _Atomic_ulong
    {
        private int m_Alignment;
    }

    /// <summary>
    /// The two-byte types use a short field, so their alignment matches their 2-byte size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 2), NativeCppClass]
    internal struct _Atomic_ushort
    {
        private short m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 2), NativeCppClass]
    internal struct _Atomic_short
    {
        private short m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
    internal struct _Atomic_int
    {
        private int m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
    internal struct _Atomic_uint
    {
        private int m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
    internal struct _Atomic_long
    {
        private int m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct _Atomic_llong
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8), NativeCppClass]
    internal struct _Atomic_ullong
    {
        private long m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 2), NativeCppClass]
    internal struct _Atomic_wchar_t
    {
        private short m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 2), NativeCppClass]
    internal struct _Atomic_char16_t
    {
        private short m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
    internal struct _Atomic_char32_t
    {
        private int m_Alignment;
    }

    [StructLayout(LayoutKind.Sequential, Size = 4), NativeCppClass]
    internal struct atomic_flag
    {
        /// <summary>
        /// The int field alone decides the 4-byte alignment, since the struct has no other members.
        /// </summary>
        private int m_Alignment;
    }
}

////////////////////////////////////////////////////////////////////////////////
namespace ElroTia.AlraDex
{
    /// <summary>Called as a download goes on; setting cancel stops it.</summary>
    /// <param name="percent_complete">The percentage completed.</param>
    public delegate void DownloadFileProgressDelegate(float percent_complete, ref bool cancel);
}
