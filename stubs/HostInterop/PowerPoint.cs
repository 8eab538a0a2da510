// Stand-in for PowerPoint's COM type library: only the members that PowerPointInteraction calls.
namespace Office.Interop.PowerPoint
{
    public enum PpSelectionType
    {
        ppSelectionNone = 0,
        ppSelectionSlides = 1,
        ppSelectionShapes = 2,
        ppSelectionText = 3
    }

    /// <summary>
    /// Unlike PowerPoint's interop assembly, these interfaces carry no ComImport attribute or GUID.
    /// </summary>
    public interface Application
    {
        DocumentWindow ActiveWindow { get; }
    }

    public interface DocumentWindow
    {
        Selection Selection { get; }
    }

    public interface Selection
    {
        PpSelectionType Type { get; }
        TextRange TextRange { get; }
    }

    public interface TextRange
    {
        Font Font { get; }
    }

    public interface Font
    {
        string Name { get; set; }
        string NameAscii { get; set; }
        string NameFarEast { get; set; }
    }
}
