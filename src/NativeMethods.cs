/*
 * Declares the Win32 GetWindowRect import from user32 and the Rect struct it fills with a window's
 * edge coordinates.
 */
using System;
using System.Runtime.InteropServices;

namespace TELRAVIK.VLM.DatabaseMigrationTool
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Sequential layout keeps the four ints in the field order that the native RECT uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect lpRect);
    }
}
