// Stands in for stdole.IFontDisp of the OLE Automation interop assembly stdole.dll (not to be had here).
namespace stdole
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("BEF6E003-A874-101A-8BBA-00AA00300CAB"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFontDisp
    {
    }
}
