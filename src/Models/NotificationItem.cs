namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// An entry of JobData.Modifications; nothing reads its contents.
    /// </summary>
    public class NotificationItem
    {
    }
}
