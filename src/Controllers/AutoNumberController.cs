/*
 * Numbers Revit conduit runs by writing one text value, made of a prefix and a zero-padded
 * counter, into a chosen parameter on every member of each run. AutoNumberCommand checks the
 * license and settings, then either walks a chain of connected runs from one pick (AutoNumberRun
 * with GetNextConduitRun) or numbers runs the user picks one at a time (AutoNumberSelect).
 * AutoNumberDataManager numbers the runs held in selectedRuns instead. All paths share the counter
 * stored in the global AutoNumberOptions.StartingNumber and use GetNumberFormat, GetPrefix and the
 * same parameter write. Each path writes the counter back after every run it numbers, so the next
 * command carries on from where this one stopped.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;

using ElectricalConduit = Autodesk.Revit.DB.Electrical.Conduit;
using ElectricalConduitRun = Autodesk.Revit.DB.Electrical.ConduitRun;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Calrerel.Stratus.Works.Revit.Controllers
{
    /// <summary>
    /// Autonumber Controller
    /// </summary>
    internal static class AutoNumberController
    {
        /// <summary>
        /// Get/Set property for selected Conduit Runs used for data manager
        /// </summary>
        internal static List<ConduitRunData> selectedRuns { get; set; }

        /// <summary>
        /// Called from WorksApplication to run the autonumbering routine
        /// </summary>
        internal static void AutoNumberCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            // When the license check fails, the command returns without showing any message.
            bool licStatus = LFTConnect.CheckLicense();
            if (!licStatus)
            {
                return;
            }

            // Both the options object and its target parameter must be set; otherwise the user
            // gets a warning and nothing is numbered.
            if (WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions == null ||
                WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter == null)
            {
                MessageBox.Show(
                    "Please configure your numbering target parameter on the [Settings > Data Manager] page " +
                    "and then specify it in the Auto Number settings from the Stratus Works Ribbon.", 
                    "Auto Numbering", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Warning);

                return;
            }

            // The AutoNumberRun flag picks the mode: walk a chain of connected runs from one pick,
            // or number each picked conduit separately.
            if (WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.AutoNumberRun)
            {
                AutoNumberRun(uiDoc, doc);
            }
            else
            {
                AutoNumberSelect(uiDoc, doc);
            }
        }

        /// <summary>
        /// Called from autonumber command to auto number the selection
        /// </summary>
        private static void AutoNumberRun(UIDocument uiDoc, Document doc)
        {
            // Picked element reference
            Reference pickedRef = null;

            /////////////////////////////////////////////////////
            int startingNumber = Convert.ToInt32(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber);
            // The padding width comes from the stored counter text, so it must be read before the
            // counter is changed.
            string numberFormat = GetNumberFormat();
            XYZ endPoint = new XYZ(0, 0, 0);
            // Holds conduit run ids and also the ids of elements the walk has stepped onto, so
            // that GetNextConduitRun never goes back to anything already visited.
            List<ElementId> processedElements = new List<ElementId>();


            /////////////////////////////////////////////////////
            pickedRef = null;
            try
            {
                ISelectionFilter conduitSelFilter = new ConduitSelectionFilter();
                pickedRef = uiDoc.Selection.PickObject(
                ObjectType.Element,
                conduitSelFilter,
                "Select element or ESC to exit the command");
                // The point where the user clicked is the first reference point; the walk heads
                // for the connector farthest from it.
                endPoint = pickedRef.GlobalPoint;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException x)
            {
                // Pressing Escape ends the command before anything is numbered.
                LogManager.Logger.Error(x, x.Message);
                return;
            }
            catch (Exception x)
            {
                // For any other failure pickedRef stays null, so ele stays null and the loop below
                // never runs.
                LogManager.Logger.Error(x, x.Message);
            }


            /////////////////////////////////////////////////////
            Element ele = null;
            if (pickedRef != null)
            {
                ele = doc.GetElement(pickedRef.ElementId);
            }

            // Number the picked conduit run, then each iteration continues with the
            // next connected conduit run until no more elements are found
            while (ele != null)
            {
                // Find next Elements connector
                if (ele is ElectricalConduit)
                {

                    // Each run gets its own transaction, so runs numbered before a later failure
                    // stay committed.
                    using (Transaction t = new Transaction(doc, "Auto Number Element"))
                    {
                        t.Start();

                        string prefix = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix;

                        // Brackets in the prefix are resolved against the parameters of the
                        // current conduit, so each run can get a different prefix.
                        prefix = GetPrefix(ele, prefix);

                        // For example, a counter of 7 with format "000" gives "007".
                        string strNum = startingNumber.ToString(numberFormat);
                        SetAutoNumber(doc, ele, prefix, strNum);

                        // Update LFT Document
                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.LftDocShown)
                        {
                            // This refreshes the LFT record for the run inside the same
                            // transaction, after the new number has been written to its members.
                            ElectricalConduitRun runToUpdate =
                                (doc.GetElement((ele as ElectricalConduit).RunId) as ElectricalConduitRun);

                            // Update conduit record for member conduits
                            ConduitRunDataController.PopulateConduitRun(
                                doc,
                                runToUpdate);
                        }

                        // The counter is written back padded with the same format, so its text
                        // length, and with it the padding width, carries over to the next command
                        // until the number gains a digit.
                        startingNumber++;
                        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber =
                            startingNumber.ToString(numberFormat);

                        t.Commit();
                    }

                    // Add electrical conduit run to processed elements
                    processedElements.Add((ele as ElectricalConduit).RunId);

                    // Get connected runs going in the direction of the selected point
                    ele = GetNextConduitRun(doc, ele, processedElements, endPoint, out endPoint);
                }
                else
                {
                    // This branch is reached only when the first picked element is not a conduit,
                    // because GetNextConduitRun returns either a conduit or null.
                    return;
                }
            } // End While
        }

        /// <summary>
        /// Get the next elements connected to the selected element
        /// </summary>
        private static Element GetNextConduitRun(
            Document doc,
            Element ele,
            List<ElementId> processedElements,
            XYZ endPoint1,
            out XYZ newEndPoint)
        {
            Element foundElem = null;
            // If no next run is found, the caller's reference point is handed back unchanged.
            newEndPoint = endPoint1;
            // Get All Connected Connectors
            List<ConnectorInfo> conInfoAll = new List<ConnectorInfo>();
            // The returned connectors each carry a location (conXyz) and an owner element
            // (conOwner), which drive the search below.
            conInfoAll = Utilities.GetAllConnectors(doc, ele);

            // Find the connected connector that is the furthest away from the initial point
            ConnectorInfo foundConInfo = null;
            // Starting at Double.MinValue lets the first eligible connector win, because every
            // distance is zero or more.
            double maxDist = Double.MinValue;
            foreach (ConnectorInfo conInfo in conInfoAll)
            {
                // Only connected connectors whose owner has not been visited count. Example:
                // eligible connectors 2.0 and 10.5 away from the reference point leave the one at
                // 10.5.
                if (conInfo.con.IsConnected && conInfo.conXyz.DistanceTo(endPoint1) > maxDist && !processedElements.Contains(conInfo.conOwner.Id))
                {
                    foundConInfo = conInfo;
                    maxDist = conInfo.conXyz.DistanceTo(endPoint1);
                }
            }

            // Stop if no connector with a new element was found
            if (foundConInfo == null)
            {
                // Null ends the caller's while loop, which finishes the chain.
                return null;
            }

            if (foundConInfo.conOwner == null)
            {
                return null;
            }

            if (processedElements.Contains(foundConInfo.conOwner.Id))
            {
                return null;
            }

            // Add element(s) to processed elements
            processedElements.Add(foundConInfo.conOwner.Id);

            // The owner id is recorded first, so every step visits each element at most once and
            // the recursion stops. A conduit in a run not yet numbered is returned. Any other
            // owner, such as a fitting or a conduit of an already numbered run, is stepped through
            // by searching again from that owner with its connector location as the new reference
            // point.
            if (foundConInfo.conOwner is ElectricalConduit)
            {
                if (!processedElements.Contains((foundConInfo.conOwner as ElectricalConduit).RunId))
                {
                    foundElem = foundConInfo.conOwner;
                }
                else
                {
                    // Otherwise, recursively call the same method and use the found connector location as the new initial point
                    foundElem = GetNextConduitRun(
                        doc,
                        foundConInfo.conOwner,
                        processedElements,
                        foundConInfo.conXyz,
                        out endPoint1
                    );
                }
            }
            else
            {
                // Otherwise, recursively call the same method and use the found connector location as the new initial point
                foundElem = GetNextConduitRun(
                    doc,
                    foundConInfo.conOwner,
                    processedElements,
                    foundConInfo.conXyz,
                    out endPoint1
                );
            }

            // return new endpoint
            newEndPoint = foundConInfo.conXyz;
            // The reference point handed back is the connector location found at this level, even
            // when the element came from a deeper call.
            return foundElem;
        }


        /// <summary>
        /// Autonumber the specified selection
        /// </summary>
        private static void AutoNumberSelect(UIDocument uiDoc, Document doc)
        {
            // Picked element reference
            Reference pickedRef = null;

            // The counter is read once and then advanced locally, so it only moves when a number
            // is actually applied.
            int startingNumber = Convert.ToInt32(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber);
            string numberFormat = GetNumberFormat();
            
            // Records the run ids numbered during this command, so a repeat pick of the same run
            // can be detected.
            List<ElementId> processedElements = new List<ElementId>();

            // Pick new element while they are selected
            do
            {
                // Resetting pickedRef on each pass lets a failed pick end the do-while loop
                // through its null check.
                pickedRef = null;
                try
                {
                    ISelectionFilter conduitSelFilter = new ConduitSelectionFilter();
                    pickedRef = uiDoc.Selection.PickObject(
                        ObjectType.Element,
                        conduitSelFilter,
                        "Select element or ESC to exit the command");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException x)
                {
                    // Pressing Escape is the normal way to leave the picking loop.
                    LogManager.Logger.Error(x, x.Message);
                    break;
                }
                catch (Exception x)
                {
                    // For other failures pickedRef stays null, so the loop condition ends the
                    // command.
                    LogManager.Logger.Error(x, x.Message);
                }

                // Continue if element is still selected
                if (pickedRef != null)
                {
                    Element ele = doc.GetElement(pickedRef.ElementId);
                    // A pick that does not resolve to an element ends the whole command rather
                    // than prompting again.
                    if (ele == null)
                    {
                        return;
                    }

                    // Only a conduit carries the RunId the number is written through; a picked
                    // fitting passes the selection filter but stops here.
                    if (!(ele is ElectricalConduit))
                    {
                        // Means selected element is not a conduit
                        return;
                    }

                    string prefix = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix;

                    // The prefix is rebuilt from the stored template on every pick, so bracket
                    // values from one conduit never carry over to the next.
                    prefix = GetPrefix(ele, prefix);

                    string strNum = startingNumber.ToString(numberFormat);

                    bool proceed = true;

                    // If the conduit run was already numbered during this command,
                    // ask the user to accept the new number
                    if (ele is ElectricalConduit && processedElements.Contains((ele as ElectricalConduit).RunId))
                    {
                        // Any dialog result other than the Yes link, including closing the dialog,
                        // keeps the existing value.
                        proceed = false;

                        // Shows the first non-empty value currently on the run's members, or an
                        // empty string if there is none.
                        string curNumber = GetAutoNumber(doc, ele);

                        TaskDialog dialog = new TaskDialog("Decision");
                        dialog.MainContent =
                            "This Conduit Run is already designated as " + curNumber +
                            Environment.NewLine +
                            "Are you sure you want to set it as " + prefix + strNum + "?";

                        dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1,
                            "Yes", "Overwrite the existing value");

                        dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2,
                            "No", "Keep existing value");

                        TaskDialogResult tdResult = dialog.Show();

                        switch (tdResult)
                        {
                            case TaskDialogResult.CommandLink1:
                                proceed = true;
                                break;
                        }
                    }
                    else
                    {
                        proceed = true;
                    }

                    // Add electrical conduit run to processed elements
                    if (ele is ElectricalConduit)
                    {
                        // The run is recorded whether or not the user agreed, so a later pick of
                        // the same run asks again.
                        processedElements.Add((ele as ElectricalConduit).RunId);
                    }

                    // When the user keeps the existing value, the counter is not advanced and the
                    // same number is offered for the next pick.
                    if (proceed)
                    {
                        using (Transaction t = new Transaction(doc, "Auto Number Element"))
                        {
                            t.Start();

                            SetAutoNumber(doc, ele, prefix, strNum);

                            // Update LFT Document
                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.LftDocShown)
                            {
                                ElectricalConduitRun runToUpdate =
                                    (doc.GetElement((ele as ElectricalConduit).RunId) as ElectricalConduitRun);

                                // Update conduit record for member conduits
                                ConduitRunDataController.PopulateConduitRun(
                                    doc,
                                    runToUpdate);
                            }

                            // The counter is written back after every applied number, so stopping
                            // midway keeps the progress made so far.
                            startingNumber++;
                            WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber =
                                startingNumber.ToString(numberFormat);

                            t.Commit();
                        }
                    }
                }
            } while (pickedRef != null); // End While
        }

        /// <summary>
        /// Look for prefix references in square brackets in element parameters
        /// and update the prefix string
        /// </summary>
        internal static string GetPrefix(Element ele, string prefix)
        {
            // If the prefix contains any references to parameters, try to get the parameter value
            // for autonumbering
            if (prefix.Contains("["))
            {
                // Example: "C-[Level]-" splits into "C-" and "Level]-". The second piece gives the
                // name Level, and a value of "L1" turns the prefix into "C-L1-".
                string[] prefixArr = prefix.Split('[');
                for (int p = 0; p < prefixArr.Length; p++)
                {
                    string paramName = String.Empty;
                    // Pieces without a closing bracket hold no parameter name and are left as they
                    // are.
                    if (prefixArr[p].Contains(']'))
                    {
                        paramName = prefixArr[p].Substring(0, prefixArr[p].IndexOf(']'));

                        // The name is looked up on the element, with ALL_MODEL_TYPE_COMMENTS
                        // passed in as the built-in parameter.
                        Parameter param = Utilities.GetParam(ele, paramName, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                        // A missing parameter or one without a value leaves its bracketed token in
                        // place, so a later call for another element can still fill it.
                        if (param != null && param.HasValue)
                        {
                            // Replace with the parameter string value
                            prefix = prefix.Replace(
                                "[" + paramName + "]",
                                param.AsString() ?? param.AsValueString());
                        }
                    }
                }
            }

            return prefix;
        }

        /// <summary>
        /// Get the autonumberformat length
        /// </summary>
        internal static string GetNumberFormat()
        {
            // "00" is used for counter text that is empty or longer than five characters.
            string numberFormat = "00";
            string startingNumberStr = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber;
            int startingNumberInt = Convert.ToInt32(startingNumberStr);
            // The width matches the stored text length. Example: "007" gives "000", so 8 is
            // written as "008". Once the counter reaches 1000 its text is four characters long,
            // and the next read gives "0000".
            if (startingNumberStr.Length == 1)
            {
                numberFormat = "0";
            }

            if (startingNumberStr.Length == 2)
            {
                numberFormat = "00";
            }

            if (startingNumberStr.Length == 3)
            {
                numberFormat = "000";
            }

            if (startingNumberStr.Length == 4)
            {
                numberFormat = "0000";
            }

            if (startingNumberStr.Length == 5)
            {
                numberFormat = "00000";
            }

            return numberFormat;
        }

        /// <summary>
        /// Apply the autonumbering to the selected element
        /// </summary>
        internal static void SetAutoNumber(Document doc, Element ele, string prefix, string strNum)
        {
            // Without a target parameter there is nothing to write. The caller's transaction then
            // commits with no change, but the caller still advances the counter.
            if(string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter))
            {
                return;
            }

            // The element must be a conduit; its RunId leads to the run whose members all receive
            // the same value.
            ElectricalConduitRun run = doc.GetElement((ele as ElectricalConduit).RunId) as ElectricalConduitRun;
            // Parameter.Set needs an open transaction, which every caller starts before calling
            // this method.
            List<ElementId> autoNumberElems = Utilities.GetConduitRunMembers(doc, null, run);
            foreach (ElementId autoNumberElem in autoNumberElems)
            {
                Element innerElem = doc.GetElement(autoNumberElem);
                Parameter numberParam = Utilities.GetParam(innerElem,
                WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                // Members that lack the parameter or where it is read-only are skipped without any
                // notice.
                if (numberParam != null && !numberParam.IsReadOnly)
                {
                    numberParam.Set(prefix + strNum);
                }
            }
        }


        /// <summary>
        /// Get the current Autonumber 
        /// </summary>
        internal static string GetAutoNumber(Document doc, Element ele)
        {
            // Returns an empty string when no target parameter is set or no member has a non-empty
            // value.
            string number = string.Empty;

            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter))
            {
                return number;
            }

            ElectricalConduitRun run = doc.GetElement((ele as ElectricalConduit).RunId) as ElectricalConduitRun;
            List<ElementId> autoNumberElems = Utilities.GetConduitRunMembers(doc, null, run);
            foreach (ElementId autoNumberElem in autoNumberElems)
            {
                Element innerElem = doc.GetElement(autoNumberElem);
                Parameter numberParam = Utilities.GetParam(innerElem,
                WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                // Members are checked in the order returned, and the first non-empty text value is
                // the one reported.
                if (numberParam != null && numberParam.HasValue)
                {
                    number = numberParam.AsString();
                    if (string.IsNullOrEmpty(number))
                    {
                        // An empty or null text value does not count, so the search moves on to
                        // the next member.
                        continue;
                    }

                    break;
                }
            }

            return number;
        }


        /// <summary>
        /// AutoNumber Process to run from the data manager control
        /// </summary>
        internal static void AutoNumberDataManager(UIApplication uiapp)
        {
            // Unlike AutoNumberCommand, this path shows no warning when the target parameter is
            // missing; it just returns.
            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter))
            {
                return;
            }

            Document doc = uiapp.ActiveUIDocument.Document;

            // selectedRuns must be assigned before this is called; the runs are numbered in list
            // order, starting from the stored counter.
            int startingNumber = Convert.ToInt32(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber);
            string numberFormat = GetNumberFormat();
            foreach (ConduitRunData run in selectedRuns)
            {
                ElectricalConduitRun conduitRun = doc.GetElement(new ElementId(run.RunId)) as ElectricalConduitRun;
                // The prefix template is reset for each run, so bracket values never leak from one
                // run into the next.
                string prefix = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix;

                // Members are gathered once and used twice: first to resolve the prefix, then to
                // write the number.
                List<ElementId> conduitRunElements = Utilities.GetConduitRunMembers(doc, null, conduitRun);
                foreach (ElementId elem in conduitRunElements)
                {
                    Element ele = doc.GetElement(elem);
                    // The run element itself is not used to resolve prefix brackets.
                    if (ele is ElectricalConduitRun)
                    {
                        continue;
                    }

                    // Each member fills whatever tokens are still unresolved, so a token takes its
                    // value from the first member that has one.
                    prefix = GetPrefix(ele, prefix);
                }

                // One transaction per run means every run commits separately, together with its
                // counter step.
                using (Transaction t = new Transaction(doc, "Auto Number Element"))
                {
                    t.Start();

                    string strNum = startingNumber.ToString(numberFormat);

                    // Unlike the prefix loop, this loop also writes to the run element itself if
                    // it carries a writable target parameter.
                    foreach (ElementId elem in conduitRunElements)
                    {
                        Element ele = doc.GetElement(elem);
                        Parameter param = Utilities.GetParam(ele,
                            WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                        if (param != null && !param.IsReadOnly)
                        {
                            param.Set(prefix + strNum);
                        }
                    }

                    // Update LFT Document
                    if (WorksApplication.SettingsViewModel.RevitDependentSettings.LftDocShown)
                    {
                        // Update conduit record for member conduits
                        ConduitRunDataController.PopulateConduitRun(doc, conduitRun);
                    }

                    // The counter is written back after each run, so the next run, or the next
                    // command, gets the following number.
                    startingNumber++;
                    WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber =
                        startingNumber.ToString(numberFormat);

                    t.Commit();
                }
            }
        }
    }
}
