// Stand-in for Word's COM type library: only the members that WordInteraction calls.
namespace Office.Interop.Word
{
    public interface Application
    {
        Selection Selection { get; }
    }

    public interface Selection
    {
        Font Font { get; set; }
    }

    public interface Font
    {
        string Name { get; set; }
    }
}
