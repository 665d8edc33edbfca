/*
 * Makes sure a user isolated store for the current domain can be opened: it probes for the store
 * once and, only if that fails, gives the domain new host evidence through reflection.
 */
using System;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Security.Policy;
using System.Reflection;
using System.Security;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class IsolatedStorageHelper
    {
        public void VerifySecurityEvidenceForIsolatedStorage(Assembly assembly)
        {
            bool userIsolatedStorageExists = true;
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForDomain())
                { }
            }
            catch (IsolatedStorageException)
            {
                // Only IsolatedStorageException counts as a missing store; any other exception
                // propagates to the caller.
                userIsolatedStorageExists = false;
            }

            if (!userIsolatedStorageExists)
            {
                Evidence assemblyEvidence = AppDomain.CurrentDomain.Evidence;
                assemblyEvidence.AddHostEvidence(new Url(assembly.Location));
                assemblyEvidence.AddHostEvidence(new Zone(SecurityZone.MyComputer));

                AppDomain domain = Thread.GetDomain();
                // The evidence carries the assembly's location as Url and MyComputer as zone, and
                // is written straight into the domain's non-public _SecurityIdentity field.
                domain.GetType().GetField("_SecurityIdentity", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(domain, assemblyEvidence);
            }
        }
    }
}
