// Native types of the VEC console runtime that the code names, with only the fields it uses.
using System;
using System.Runtime.InteropServices;

// Text modes of a console page; 0 is no mode.
internal enum VECMODE
{
    TEXT_8X16 = 1,
    TEXT_8X8 = 2
}

// Colour mode of a console page; 0 draws in grey levels.
internal enum VECCONSOLECOLOR
{
    COLOR = 1
}

// The runtime's licence block, at the byte offsets VEC_LicenseInfo reads.
[StructLayout(LayoutKind.Explicit, Size = 48)]
internal struct TLICENSE_V4_VEC
{
    [FieldOffset(4)] internal int NumberCharWidth;
    [FieldOffset(8)] internal int NumberCharHeight;
    [FieldOffset(12)] internal byte ModeText_8x8;
    [FieldOffset(13)] internal byte ModeText_8x16;
    [FieldOffset(14)] internal byte InsideHWND;
    [FieldOffset(15)] internal byte DirectBuffer;
    [FieldOffset(17)] internal byte Color;
    [FieldOffset(18)] internal byte ModifyPalette;
    [FieldOffset(24)] internal int NumberPage;
    [FieldOffset(28)] internal int NumberConsole;
    [FieldOffset(36)] internal byte GiveConsole;
    [FieldOffset(44)] internal byte InputKeyboard;
    [FieldOffset(45)] internal byte InputMouse;
    [FieldOffset(46)] internal byte InputClipBoard;
}

// Window procedure of a console window (RefCtrl puts Module1.WindowProcConsole1 in place).
internal unsafe delegate IntPtr delegWndprocConsole(HWND__* hwnd, uint msg, IntPtr wParam, IntPtr lParam);
