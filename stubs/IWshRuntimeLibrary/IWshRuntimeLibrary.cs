// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary), which Installer uses to
// write shortcuts. Only the members Installer calls; the objects come from CoCreateInstance in
// libole32.so (ole32.c), whose vtables follow these interfaces in declaration order.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport]
    [Guid("0C1A7F3E-5B7C-4E0A-9C35-6A1D2B40E001")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface WshShell
    {
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateShortcut([MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    [ComImport]
    [Guid("0C1A7F3E-5B7C-4E0A-9C35-6A1D2B40E002")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWshShortcut
    {
        string TargetPath { [param: MarshalAs(UnmanagedType.BStr)] set; }

        string Arguments { [param: MarshalAs(UnmanagedType.BStr)] set; }

        string IconLocation { [param: MarshalAs(UnmanagedType.BStr)] set; }

        string WorkingDirectory { [param: MarshalAs(UnmanagedType.BStr)] set; }

        string Description { [param: MarshalAs(UnmanagedType.BStr)] set; }

        void Save();
    }

    [ComImport]
    [Guid("0C1A7F3E-5B7C-4E0A-9C35-6A1D2B40E003")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWshURLShortcut
    {
        string TargetPath { [param: MarshalAs(UnmanagedType.BStr)] set; }

        void Save();
    }
}
