/*
 * Contract describing a template: a formatting string, its field count, and field strings by
 * index.
 */
namespace MelbeMex.Sys.Template
{
    public interface ITemplateDescriptor
    {
        string FormattingString { get; }
        int FieldCount { get; }
        string this[int fieldIndex] { get; }
    }
}
