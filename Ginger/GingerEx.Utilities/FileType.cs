/*
 * Names five file formats: Excel, CSV, HTML, PDF and Word documents.
 */
namespace GingerEx.Utilities
{
    public enum FileType
    {
        Excel,
        Csv,
        Html,
        Pdf,
        WordDocument
    }
}
