/*
 * Describes a column mapping: source index, target field, default value and filter.
 */
namespace TelraVex.Helpers
{
    interface IColumnElement
    {
        int? Index { get; set; }
        string Field { get; set; }
        string Default { get; set; }
        string Filter { get; set; }
    }
}
