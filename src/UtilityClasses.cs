/*
 * Declares entry points into the native Ucs32.dll colour-matching library, together with integer
 * constants and fixed-layout structs for marshaling its arguments, and separately a plain mutable
 * record of preview state. The native functions pass uint handles: profile and transform handles
 * come back through ref parameters and are handed by value to the later cache, match, dispose and
 * close calls. Nothing here enforces the order of those calls.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WeldaVia
{
  /// <summary>
  /// Only static constants, extern declarations and nested structs, with no instance state.
  /// </summary>
  internal class UCS
  {
    public const int UCS_OK = 0;
    public const int UCCMS_ENGINE_VERSION = 33619968;
    public const int UCS_PTRMEM = 4;
    public const int PROFILE_DESCRIPTOR_VERSION = 33554432;
    public const int UCS_BIG_ENDIAN = 0;
    public const int UCS_ONDISK = 0;
    public const int UCS_READ = 1;
    public const int UCS_DEFAULT_OPTIMIZATION_HINTS = 0;
    public const int UCS_PERCEPTUAL = 1;
    public const int UCS_DEFAULT_CACHE = 2;
    public const int UCS_PIXMAP_VERSION = 1;

    /// <summary>
    /// No CharSet is given, so strings in these structs marshal as ANSI, one byte per character.
    /// </summary>
    [DllImport("Ucs32.dll")]
    public static extern uint UCSInitialize(ref UCS.ucsInitInfo myInitInfo);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSOpenProfile(
      ref UCS.ucsProfileDescriptor profile,
      ref uint profHdl,
      int access);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSCreateColorMatchingXform(
      ref UCS.ucsProfileDescriptor srcprofile,
      ref UCS.ucsProfileDescriptor destprofile,
      int a,
      ref uint hXform,
      int b,
      int c,
      int hints,
      int perceptual);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSEnableCache(uint form, uint cache);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSMatchPixmap(
      uint form,
      ref UCS.ucsPixmap srcPixmap,
      ref UCS.ucsPixmap destPixmapuint,
      IntPtr a,
      uint b);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSDisableCache(uint form);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSDisposeXform(uint form);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSCloseProfile(uint hHandle);

    [DllImport("Ucs32.dll")]
    public static extern uint UCSTerminate();

    /// <summary>
    /// The marshaled size is fixed by SizeConst, so 128 ints always follow reqVersion natively,
    /// whatever array the caller assigns.
    /// </summary>
    public struct ucsInitInfo
    {
      public uint reqVersion;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
      public int[] reserved;
    }

    public struct ucsProfileDescriptor
    {
      public uint version;
      public uint type;
      public uint byteOrder;
      public uint openMode;
      /// <summary>
      /// Marshals as an inline buffer of 256 characters, and longer names are truncated to leave
      /// room for the terminating null.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string filename;
      public uint reqVersion;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 19)]
      public int[] reserved;
    }

    public struct ucsPixmap
    {
      public ushort version;
      public ushort numComps;
      /// <summary>
      /// Each four-element array holds one slot per colour component, and numComps says how many
      /// are in use.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      public IntPtr[] baseAddr;
      public uint numPixels;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      public ushort[] bits;
      public ushort pixelDist;
      public ushort isBounded;
      public uint rowBytes;
      /// <summary>
      /// System.Drawing.Rectangle marshals as four consecutive ints: X, Y, Width, Height.
      /// </summary>
      public Rectangle boundsRect;
      public ushort notByteAligned;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
      public ushort[] bitOffsets;
      public uint hasAlphaChannel;
    }
  }

  /// <summary>
  /// Holds fields only, with no logic, so unset fields stay null, false or zero.
  /// </summary>
  public class PreviewData
  {
    public string fullPath;
    public PreviewForm hPreview;
    public bool hasVerifyData;
    public bool hasEncData;
    public bool isDecrypted;
    public bool isVerified;
    public uint verifyResult;
    public int bufferSize;
  }
}
