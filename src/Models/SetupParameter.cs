/*
 * Identifies a Revit parameter by name and a string id, with value equality over both so it can
 * key dictionaries and sets.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class SetupParameter
    {
        private String _Name = "";
        private String _ID = "";

        public SetupParameter()
        {
        }

        /// <summary>
        /// Shared parameters are identified by their GUID and others by their element id's integer
        /// value, so two parameters with the same name stay distinct.
        /// </summary>
        public SetupParameter(Autodesk.Revit.DB.Parameter parameter)
        {
            if (parameter.IsShared)
            {
                this.ID = parameter.GUID.ToString();
            }
            else
            {
                this.ID = parameter.Id.IntegerValue.ToString();
            }
            this.Name = parameter.Definition.Name;
        }

        public SetupParameter(String name, String id)
        {
            this.Name = name;
            this.ID = id;
        }

        public String Name
        {
            get { return this._Name; }
            set { this._Name = value; }
        }

        public String ID
        {
            get { return this._ID; }
            set { this._ID = value; }
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            SetupParameter obj2 = (SetupParameter)obj;
            return (Name == obj2.Name && ID == obj2.ID);
        }

        /// <summary>
        /// Combines the Name and ID hashes with the 17 and 23 multipliers; equal objects share both
        /// strings, so their hashes match.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + Name.GetHashCode();
            hash = hash * 23 + ID.GetHashCode();
            return hash;
        }

    }
}
