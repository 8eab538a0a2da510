/*
 * Declares the host's automation interfaces used to read and change the fonts of text in an open
 * document. From the application object, a caller takes ActiveDocument, walks its TextFrames by
 * index or key, and goes from a frame to its TextRange and CharacterAttributes to read or assign a
 * TextFont. TextFonts on the application looks up font objects by key, and their Name, Family and
 * Style describe them. Every interface here is dispatch-only, so each call is matched by DispId;
 * those numbers must equal the host's own, while member order does not affect calls.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace EvriVio.FontLogic.Intraction.Illustrator
{
    //Guid: Adobe Illustrator CS5 类型库的入口 
    [Guid("95CD20AA-AD72-11D3-B086-0010A4F5C335"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FNonExtensible)]
    public interface _Application
    {
        [DispId(0x61694144)]
        Document ActiveDocument { get; set; }

        [DispId(0x63545866)]
        TextFonts TextFonts { get; }
    }

    /// <summary>
    /// The application object the host hands out (GetActiveObject("Illustrator.Application")); its members are those of _Application.
    /// </summary>
    [Guid("95CD20AA-AD72-11D3-B086-0010A4F5C335"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application : _Application
    {
    }

    //Guid: Adobe Illustrator CS4 Obj 文档库的入口 95CD20AB-AD72-11D3-B086-0010A4F5C335
    [Guid("95CD20AB-AD72-11D3-B086-0010A4F5C335"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface Document
    {
        [DispId(0x63545861)]
        TextFrames TextFrames { get; }
    }

    //Guid: Adobe Illustrator CS4 CharacterAttributes  文档库的入口 4C78DFCD-7A09-11D4-81A0-00C04F60ECCC
    [Guid("4C78DFCD-7A09-11D4-81A0-00C04F60ECCC"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface CharacterAttributes
    {

        /// <summary>
        /// The setter takes a TextFont object rather than a name; a font looked up through the
        /// application's TextFonts fits.
        /// </summary>
        [DispId(0x63545866)]
        TextFont TextFont
        {
            get;
            set;
        }
    }

    //Guid: Adobe Illustrator CS4 TextFrames  文档库的入口 3CC63F1C-EA9C-4636-A16C-63808C42691E
    [Guid("3CC63F1C-EA9C-4636-A16C-63808C42691E"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface TextFrames: IEnumerable
    {
        /// <summary>
        /// Returns the position that the host gives to the frame passed in.
        /// </summary>
        [DispId(0x70696478)]
        int Index(TextFrame ItemPtr);

        [DispId(0x63617070)]
        Application Application { get; }

        [DispId(0x63746e72)]
        object Parent { get; }

        [DispId(0x636e7465)]
        int Count { get; }

        /// <summary>
        /// ItemKey travels as a variant, so it can be a position or any other key the host accepts.
        /// </summary>
        [DispId(0)]
        TextFrame this[object ItemKey] { get; }
    }

    //Guid: Adobe Illustrator CS4 TextFont  文档库的入口 95CD20BC-AD72-11D3-B086-0010A4F5C335
    [Guid("95CD20BC-AD72-11D3-B086-0010A4F5C335"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface TextFont
    {
        [DispId(0x706e616d)]
        string Name
        {
            get;
        }

        [DispId(0x70747866)]
        string Family
        {
            get;
        }

        [DispId(0x74787374)]
        string Style
        {
            get;
        }

        [DispId(0x63617070)]
        Application Application
        {
            get;
        }

        [DispId(0x63746e72)]
        object Parent
        {
            get;
        }

    }

    //Guid: Adobe Illustrator CS4  VGTextRange  文档库的入口 95CD20D0-AD72-11D3-B086-0010A4F5C335
    [Guid("95CD20D0-AD72-11D3-B086-0010A4F5C335"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface TextRange
    {
        [DispId(0x70434e54)]
        string Contents
        {
            get;
            set;
        }
        [DispId(0x43684174)]
        CharacterAttributes CharacterAttributes
        {
            get;
        }

        /// <summary>
        /// Returned as a plain object, so callers must cast or late-bind it themselves; TextFrame
        /// declares the same DispId for its own TextSelection.
        /// </summary>
        [DispId(0x73656c65)]
        object TextSelection
        {
            get;
        }
    }

    //Guid: Adobe Illustrator CS5 TextFonts 文档库的入口 95CD20EA-AD72-11D3-B086-0010A4F5C335
    [Guid("95CD20EA-AD72-11D3-B086-0010A4F5C335"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface TextFonts: IEnumerable
    {
        [DispId(0x70696478)]
        int Index(TextFont ItemPtr);
        /// <summary>
        /// DispId 0 makes this the default member; the key is passed as a variant, so a number or a
        /// string reaches the host unchanged.
        /// </summary>
        [DispId(0)]
        TextFont this[object ItemKey] { get; }
    }

    //Guid: Adobe Illustrator CS4  VGTextFrame  文档库的入口 F0692236-A49A-474D-9745-715426856760
    [Guid("F0692236-A49A-474D-9745-715426856760"),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
    public interface TextFrame
    {
        /// <summary>
        /// Entry into a frame's text: from here, Contents gives the characters and
        /// CharacterAttributes gives their font.
        /// </summary>
        [DispId(0x70535430)]
        TextRange TextRange
        {
            get;
        }
        [DispId(0x73656c65)]
        object TextSelection { get; }

        /// <summary>
        /// Setting Selected changes the selection state in the host document.
        /// </summary>
        [DispId(0x73656c63)]
        bool Selected { get; set; }
    }
}
