/*
 * Declares the drawing host's automation interfaces so that calls into it through COM compile
 * against typed members. A caller starts from the application, takes the active shape, selection
 * or selection range, checks a shape's Type, goes into its Text, then reads or sets Font on the
 * Selection or Story range. Group-like shapes expose child Shapes, and FontList gives installed
 * font names. Calls reach members by DispId, so those numbers, not the member names, must match
 * the host's type library.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Corel.Interop.VGCore
{
    // CorelDRAW 应用程序入口
    [DefaultMember("Name")]
    [Guid("B058000B-9AA4-44FD-9547-4F91EB757AC4")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVGApplication
    {
        [DispId(1610743852)]
        IVGShape ActiveShape { get; }

        [DispId(1610743846)]
        IVGShape ActiveSelection { get; }

        [DispId(1610743808)]
        IVGApplication Application { get; }

        [DispId(1610743824)]
        IVGFontList FontList { get; }

        [DispId(1610743810)]
        bool Visible { get; set; }

        [DispId(1610743849)]
        IVGShapeRange ActiveSelectionRange { get; }
    }

    // 字体列表
    [Guid("B0580039-9AA4-44FD-9547-4F91EB757AC4")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVGFontList : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard COM enumerator id, so foreach over the list asks the host for
        /// its enumerator; the new modifier hides IEnumerable.GetEnumerator only so that this id
        /// can be attached.
        /// </summary>
        [DispId(-4)]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// DispId 0 makes this the default member, so indexing the list calls the host's default
        /// item property and gets a font name back as text.
        /// </summary>
        [DispId(0)]
        string this[int Index] { get; }

        [DispId(1610743812)]
        int Count { get; }
    }

    // 图形对象
    [Guid("B058005D-9AA4-44FD-9547-4F91EB757AC4")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVGShape
    {
        [DispId(1610743831)]
        IVGText Text { get; }

        /// <summary>
        /// The host returns an integer, and the runtime maps it onto cdrShapeType by value.
        /// </summary>
        [DispId(1610743828)]
        cdrShapeType Type { get; }

        [DispId(1610743890)]
        bool Selected { get; set; }

        [DispId(1610743814)]
        IVGShapes Shapes { get; }
    }

    // 图形范围
    [Guid("B058005E-9AA4-44FD-9547-4F91EB757AC4")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IVGShapeRange : IEnumerable
    {
        /// <summary>
        /// IndexOrName travels as a variant, so either a number or a shape name can select the
        /// item.
        /// </summary>
        [DispId(0)]
        IVGShape this[object IndexOrName] { get; }

        [DispId(1610743812)]
        int Count { get; }

        [DispId(1610743929)]
        IVGShapes Shapes { get; }
    }

    // 图形集合
    [Guid("B058005F-9AA4-44FD-9547-4F91EB757AC4")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IVGShapes : IEnumerable
    {
        [DispId(0)]
        IVGShape this[object IndexOrName] { get; }

        [DispId(1610743812)]
        int Count { get; }
    }

    // 文本对象
    [Guid("B0580071-9AA4-44FD-9547-4F91EB757AC4")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVGText
    {
        [DispId(1610743840)]
        IVGTextRange Selection { get; }

        [DispId(1610743839)]
        IVGTextRange Story { get; }
    }

    // 文本范围
    [DefaultMember("Text")]
    [Guid("B0580078-9AA4-44FD-9547-4F91EB757AC4")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVGTextRange
    {
        /// <summary>
        /// Setting this sends a font name to the host for the range it was read from.
        /// </summary>
        [DispId(1610743835)]
        string Font { get; set; }

        /// <summary>
        /// As DispId 0 and the DefaultMember, Text is what COM clients get when they read the range
        /// object itself.
        /// </summary>
        [DispId(0)]
        string Text { get; set; }
    }

    // 图形类型
    public enum cdrShapeType
    {
        /// <summary>
        /// The values are written out because the host reports Type as a number; renumbering a
        /// member would make a test such as Type == cdrTextShape match the wrong shapes.
        /// </summary>
        cdrNoShape = 0,
        cdrRectangleShape = 1,
        cdrEllipseShape = 2,
        cdrCurveShape = 3,
        cdrPolygonShape = 4,
        cdrBitmapShape = 5,
        cdrTextShape = 6,
        cdrGroupShape = 7,
        cdrSelectionShape = 8,
        cdrGuidelineShape = 9,
        cdrBlendGroupShape = 10,
        cdrExtrudeGroupShape = 11,
        cdrOLEObjectShape = 12,
        cdrContourGroupShape = 13,
        cdrLinearDimensionShape = 14,
        cdrBevelGroupShape = 15,
        cdrDropShadowGroupShape = 16,
        cdr3DObjectShape = 17,
        cdrArtisticMediaGroupShape = 18,
        cdrConnectorShape = 19,
        cdrMeshFillShape = 20,
        cdrCustomShape = 21,
        cdrCustomEffectGroupShape = 22,
        cdrSymbolShape = 23,
        cdrHTMLFormObjectShape = 24,
        cdrHTMLActiveObjectShape = 25,
        cdrPerfectShape = 26,
        cdrEPSShape = 27
    }
}
