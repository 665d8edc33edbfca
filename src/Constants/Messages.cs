/*
 * Holds user-facing message text, here the license activation confirmation.
 */
namespace Calrerel.Stratus.Works.Revit.Constants
{
    public static class Messages
    {
        public static readonly string LICENSE_ACTIVATED = "License activated successfully.";
    }
}
