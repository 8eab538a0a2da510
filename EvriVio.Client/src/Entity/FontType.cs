/*
 * Kinds of font entry, from cloud and family fonts to local, recognized, user cloud and enterprise
 * special fonts.
 */
namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 字体条目的种类（LanvaVex.CurrentFontType）
    /// </summary>
    public enum FontType
    {
        CloudFont,
        FamilyFont,
        LocalFont,
        RecognizedFont,
        RecognizedOtherFont,
        UserCloudFont,
        EnterpriseSpecialFont
    }
}
