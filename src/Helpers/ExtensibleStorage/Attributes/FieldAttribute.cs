/*
 * Property attribute for an extensible-storage field. It carries optional documentation text and a
 * unit spec that defaults to SpecTypeId.Custom.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes
{

    [AttributeUsage(AttributeTargets.Property)]
    public class FieldAttribute : Attribute
    {
        public FieldAttribute()
        {
            UnitType = Autodesk.Revit.DB.SpecTypeId.Custom;
        }

        public string Documentation { get; set; }

        public Autodesk.Revit.DB.ForgeTypeId UnitType { get; set; }
    }
}
