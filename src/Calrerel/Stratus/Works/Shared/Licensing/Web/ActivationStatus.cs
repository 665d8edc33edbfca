namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    public enum ActivationStatus
    {
        /// <summary>
        /// None is the default (zero) value of an unset status.
        /// </summary>
        None,
        Succeeded,
        FailedAtServer,
        FailedLocal
    }
}
