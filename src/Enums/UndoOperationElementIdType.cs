/*
 * Kinds of change recorded for element ids in an undo operation.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum UndoOperationElementIdType
    {
        Added,
        Deleted,
        Modidied
    }
}
