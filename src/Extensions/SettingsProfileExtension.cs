/*
 * Extension methods on SettingsProfile that move lists of profiles to and from JSON, reporting the
 * outcome through MethodResult instead of throwing. Serialize and Deserialize share one shape: run
 * the Json.NET call in a try, record Success or, on an exception, the exception message and
 * FailedWithExceptions, then let the finally block override the status from any warnings or errors
 * on the result. Neither method reads the receiver instance; it only selects the extension.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Results;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class SettingsProfileExtension
    {
        /// <summary>
        /// Validates the import path and returns the <see cref="SettingsProfile"/> instance.
        /// </summary>
        /// <param name="settingsProfile">The <see cref="SettingsProfile"/> instance.</param>
        /// <param name="path">The file path.</param>
        /// <returns>The <see cref="SettingsProfile"/> instance.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static SettingsProfile Import(this SettingsProfile settingsProfile, string path)
        {
            // Only the path argument is checked; the file is not opened, and the same profile
            // instance is returned unchanged.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            return settingsProfile;
        }

        public static MethodResult<string> Serialize(this SettingsProfile settingsProfile, List<SettingsProfile> settingProfiles)
        {
            // A null list throws before any MethodResult exists, whereas a serialization failure
            // is reported in the result.
            if (settingProfiles == null)
            {
                throw new ArgumentNullException(nameof(settingProfiles));
            }

            MethodResult<string> methodResult = new MethodResult<string>();

            try
            {
                methodResult.Value = JsonConvert.SerializeObject(settingProfiles);
                methodResult.Status = MethodResultStatus.Success;
            }
            catch (Exception exception)
            {
                methodResult.ExceptionMessages.Add(new ExceptionMessage(exception));
                methodResult.Status = MethodResultStatus.FailedWithExceptions;
            }
            finally
            {
                // Warnings take precedence over errors, and either one replaces Success or
                // FailedWithExceptions; a result holding both warnings and an exception ends as
                // FinishedWithWarnings.
                if (methodResult.Warnings.Count != 0)
                {
                    methodResult.Status = MethodResultStatus.FinishedWithWarnings;
                }
                else if (methodResult.Errors.Count != 0)
                {
                    methodResult.Status = MethodResultStatus.FinishedWithErrors;
                }
            }

            return methodResult;
        }

        public static MethodResult<List<SettingsProfile>> Deserialize(this SettingsProfile settingsProfile, string jsonData)
        {
            MethodResult<List<SettingsProfile>> methodResult = new MethodResult<List<SettingsProfile>>();

            try
            {
                // Null jsonData makes Json.NET throw, which lands in the catch as
                // FailedWithExceptions. The JSON text null gives a null Value with Success.
                methodResult.Value = JsonConvert.DeserializeObject<List<SettingsProfile>>(jsonData);
                methodResult.Status = MethodResultStatus.Success;
            }
            catch (Exception exception)
            {
                methodResult.ExceptionMessages.Add(new ExceptionMessage(exception));
                methodResult.Status = MethodResultStatus.FailedWithExceptions;
            }
            finally
            {
                if (methodResult.Warnings.Count != 0)
                {
                    methodResult.Status = MethodResultStatus.FinishedWithWarnings;
                }
                else if (methodResult.Errors.Count != 0)
                {
                    methodResult.Status = MethodResultStatus.FinishedWithErrors;
                }
            }

            return methodResult;
        }
    }
}
