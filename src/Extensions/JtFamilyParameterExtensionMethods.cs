/*
 * Reports whether a family parameter is shared. It calls the non-public getParameter method by
 * reflection and reads IsShared from the Parameter it returns.
 */
using Autodesk.Revit.DB;
using System;
using System.Reflection;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtFamilyParameterExtensionMethods
    {
        public static bool IsShared( this FamilyParameter familyParameter )
        {
            var methodInfo = familyParameter.GetType().GetMethod( "getParameter", BindingFlags.Instance | BindingFlags.NonPublic );

            if( null == methodInfo )
            {
                // Fails loudly when reflection cannot find the method, rather than returning a
                // guessed false.
                throw new InvalidOperationException( "Could not find getParameter method" );
            }

            Parameter param = methodInfo.Invoke( familyParameter, new object[] { } ) as Parameter;

            return param.IsShared;
        }
    }
}
