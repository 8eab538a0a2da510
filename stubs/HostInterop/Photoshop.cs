// Stand-in for Photoshop's COM type library: only the members that PsInteraction calls.
// The running application hands these objects out through Marshal.GetActiveObject("Photoshop.Application").
namespace Photoshop
{
    public interface Application
    {
        Document ActiveDocument { get; set; }
    }

    public interface Document
    {
        object ActiveLayer { get; set; }
    }

    public interface ArtLayer
    {
        TextItem TextItem { get; }
    }

    public interface TextItem
    {
        string Font { get; set; }
        string Contents { get; set; }
    }
}
