namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// A profile row in the profiles list; WireWorksProfileViewModel implements it.
    /// </summary>
    public interface IFeatureProfileViewModel
    {
    }
}
