// Stand-in for the Microsoft.mshtml primary interop assembly: only the members the client calls.
// The types are COM dispatch interfaces with the IIDs and DISPIDs of MSHTML's IHTMLDocument2 and
// IHTMLElement, so on Windows the WebBrowser's document object casts to them and each call is
// dispatched to Internet Explorer's own document.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
        [DispId(1004)]
        IHTMLElement body { get; }

        [DispId(1033)]
        bool execCommand(string cmdID, bool showUI, object value);
    }

    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        [DispId(-2147417086)]
        string innerHTML { get; set; }

        [DispId(-2147417084)]
        string outerHTML { get; set; }
    }
}
