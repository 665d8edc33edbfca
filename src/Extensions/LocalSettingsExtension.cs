/*
 * Converts LocalSettings to and from JSON with Newtonsoft.Json and reads or writes it on disk,
 * reporting outcomes through MethodResult objects instead of throwing. Load reads a file and hands
 * its text to Deserialize, first saving the application's settings when the file is absent. Save
 * serializes through Serialize and writes to the fixed path in Constants.LocalFilePaths. Each
 * finally block lets warnings, then errors, override the status already set, so a caught exception
 * keeps FailedWithExceptions only while both lists stay empty.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Results;
using System;
using System.IO;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class LocalSettingsExtension
    {
        public static MethodResult<string> Serialize(this LocalSettings settings)
        {
            var result = new MethodResult<string>();

            try
            {
                result.Value = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
                result.Status = MethodResultStatus.Success;
            }
            catch (Exception ex)
            {
                result.Status = MethodResultStatus.FailedWithExceptions;
                result.ExceptionMessages.Add(new ExceptionMessage(ex));

            }
            finally
            {
                // Warnings take precedence over errors, so a result holding both ends as
                // FinishedWithWarnings.
                if (result.Warnings.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithWarnings;
                }
                else if (result.Errors.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithErrors;
                }

                result.MethodName = "Serialize";
            }

            return result;
        }

        public static MethodResult<LocalSettings> Deserialize(this LocalSettings settings, string data)
        {
            var result = new MethodResult<LocalSettings>
            {
                MethodName = "Deserialize"
            };

            // This return comes before the try, so the finally below does not run and the status
            // stays FailedWithErrors rather than becoming FinishedWithErrors.
            if (string.IsNullOrEmpty(data))
            {
                result.Errors.Add(new Message("Data auguement cannot be null", MethodResultMessageType.Error));
                result.Status = MethodResultStatus.FailedWithErrors;
                return result;
            }

            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    // The value is a new LocalSettings built from the JSON; the receiver instance
                    // is not filled or changed.
                    result.Value = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalSettings>(data);
                }
            }
            catch (Exception ex)
            {
                result.ExceptionMessages.Add(new ExceptionMessage(ex));
                result.Status = MethodResultStatus.FailedWithExceptions;
            }
            finally
            {
                if (result.Warnings.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithWarnings;
                }
                else if (result.Errors.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithErrors;
                }
            }

            return result;
        }

        public static MethodResult<LocalSettings> Load(this LocalSettings settings, string filePath)
        {
            var result = new MethodResult<LocalSettings> { MethodName = "Load" };

            // A missing file triggers a save of the application's current settings, creating a
            // default instance if none exists. Save writes to
            // Constants.LocalFilePaths.WorksLocalSettingsFile, not to filePath.
            if (!File.Exists(filePath))
            {
                if (WorksApplication.SettingsViewModel.LocalSettings == null)
                {
                    WorksApplication.SettingsViewModel.LocalSettings = new LocalSettings();
                }

                // Save local .json if not existing
                Save(WorksApplication.SettingsViewModel.LocalSettings);
            }

            try
            {
                var data = File.ReadAllText(filePath);
                MethodResult<LocalSettings> deserializeResult = Deserialize(settings, data);

                // Only an exact Success from Deserialize is accepted; any other status drops the
                // value and records a generic failure message.
                if (deserializeResult.Status == MethodResultStatus.Success)
                {
                    result.Value = deserializeResult.Value;
                    result.Status = MethodResultStatus.Success;
                }
                else
                {
                    result.Errors.Add(new Message("Failed to deserialize settings", MethodResultMessageType.Error));
                    result.Status = MethodResultStatus.FailedWithErrors;
                }
            }
            catch (Exception ex)
            {
                result.ExceptionMessages.Add(new ExceptionMessage(ex));
                result.Status = MethodResultStatus.FailedWithExceptions;

            }
            finally
            {
                // Any path that leaves no value ends as FinishedWithErrors. For example, a read
                // that throws first sets FailedWithExceptions; this block then adds a message, and
                // the errors check keeps FinishedWithErrors.
                if (result.Value is null)
                {
                    result.Status = MethodResultStatus.FinishedWithErrors;
                    result.Errors.Add(new Message("Failed to load settings", MethodResultMessageType.Error));
                }

                if (result.Warnings.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithWarnings;
                }
                else if (result.Errors.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithErrors;
                }
            }

            return result;
        }

        public static MethodResult Save(this LocalSettings settings)
        {
            var result = new MethodResult { MethodName = "Save" };

            try
            {
                if (!File.Exists(Constants.LocalFilePaths.WorksLocalSettingsFile))
                {
                    var directory = Path.GetDirectoryName(Constants.LocalFilePaths.WorksLocalSettingsFile);

                    // Path.GetDirectoryName gives an empty string for a bare file name such as
                    // settings.json. The return inside the try still runs the finally, which turns
                    // this FailedWithErrors into FinishedWithErrors.
                    if (string.IsNullOrEmpty(directory))
                    {
                        result.Errors.Add(new Message("directory path cannot be null or empty", MethodResultMessageType.Error));
                        result.Status = MethodResultStatus.FailedWithErrors;
                        return result;
                    }

                    // The folder step is skipped when the file already exists, because its folder
                    // must then exist. CreateDirectory also does nothing for a folder that is
                    // already there.
                    Directory.CreateDirectory(directory);
                }

                var serilizeResult = Serialize(settings);

                // A Serialize failure is reduced to one error message here; its exception messages
                // are not copied into this result.
                if (serilizeResult.Status == MethodResultStatus.Success)
                {
                    File.WriteAllText(Constants.LocalFilePaths.WorksLocalSettingsFile, serilizeResult.Value);

                    result.Status = MethodResultStatus.Success;
                }
                else
                {
                    result.Errors.Add(new Message("Failed to serialize settings", MethodResultMessageType.Error));
                    result.Status = MethodResultStatus.FailedWithErrors;
                }
            }
            catch (Exception ex)
            {
                result.ExceptionMessages.Add(new ExceptionMessage(ex));
                result.Status = MethodResultStatus.FailedWithExceptions;
            }
            finally
            {
                if (result.Warnings.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithWarnings;
                }
                else if (result.Errors.Count > 0)
                {
                    result.Status = MethodResultStatus.FinishedWithErrors;
                }
            }

            return result;
        }
    }
}
