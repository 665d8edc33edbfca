/*
 * Looks up the attribute of type TAttribute declared on a reflected member and returns it. When
 * the member has none, it throws InvalidOperationException rather than returning null.
 */
using System;
using System.Reflection;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage
{
    class AttributeExtractor<TAttribute> where TAttribute : System.Attribute
    {
        public TAttribute GetAttribute(MemberInfo memberInfo)
        {
            // Passing false skips inherited attributes, so only attributes declared on this member
            // itself count.
            var customAttributes = memberInfo.GetCustomAttributes(typeof(TAttribute), false);

            if (customAttributes.Length == 0)
            {
                throw new InvalidOperationException(
                    String.Format("MemberInfo {0} does not have a {1}", memberInfo, typeof(TAttribute))
                );
            }

            // When several attributes match, only the first is used.
            var attribute = customAttributes[0] as TAttribute;

            if (attribute == null)
            {
                throw new InvalidOperationException(
                    String.Format("MemberInfo {0} does not have a {1}", memberInfo, typeof(TAttribute))
                );
            }

            return attribute;
        }
    }
}
