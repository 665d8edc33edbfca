/*
 * Contract for building an extensible-storage Schema from a .NET type.
 */
using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces
{
    public interface ISchemaCreator
    {
        Schema CreateSchema(Type type);
    }
}
