/*
 * Expands the current Revit selection to every connected conduit part and selects the result. Both
 * the Revit entry point and the internal Execute overload funnel into DoExecute. DoExecute checks
 * the licence, clears ElementIdToRunIdsCache and keeps only the selected ids that pass
 * ConduitFilter. It then asks ConduitHelper for the conduits, fittings, runs and flex conduits
 * tied to those ids and hands the combined list to ZoomHelper.SelectElements. An empty result
 * shows a prompt instead, and a failure while selecting is logged and shown with the full
 * exception text.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Caches;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Helpers;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Defines the <see cref="CommandSelectConnected" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSelectConnected : IExternalCommand
    {
        /// <summary>
        /// The Execute
        /// </summary>
        /// <param name="revit">The revit<see cref="ExternalCommandData"/></param>
        /// <param name="message">The message<see cref="string"/></param>
        /// <param name="elements">The elements<see cref="ElementSet"/></param>
        /// <returns>The <see cref="Result"/></returns>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            DoExecute(revit.Application.ActiveUIDocument);
            // Succeeded is returned even when DoExecute stops on the licence check or only shows a
            // message.
            return Result.Succeeded;
        }

        /// <summary>
        /// The Execute
        /// </summary>
        /// <param name="uidoc">The uidoc<see cref="UIDocument"/></param>
        internal void Execute(UIDocument uidoc)
        {
            // Lets other code run the same logic with a UIDocument it already holds, without
            // needing ExternalCommandData.
            DoExecute(uidoc);
        }

        /// <summary>
        /// The DoExecute
        /// </summary>
        /// <param name="uidoc">The uidoc<see cref="UIDocument"/></param>
        private void DoExecute(UIDocument uidoc)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                return;
            }

            //call as a new command - we want to always work on the current selection
            ElementIdToRunIdsCache.Clear();

            // Stays empty when there is no document or selection, which leads to the prompt below.
            List<Element> allSelectedConduits = new List<Element>();
            List<ElementId> selectedConduitIds = new List<ElementId>();
            if (uidoc != null && uidoc.Selection != null)
            {
                // The same flex-pipe setting passed to the filter also decides further down
                // whether flex conduits are added.
                ConduitFilter conduitFilter = new ConduitFilter(true, true, WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe);

                // Ids are looked up in the active document one at a time, and anything the filter
                // rejects is dropped silently.
                foreach (ElementId id in uidoc.Selection.GetElementIds())
                {
                    Element selectedElement = uidoc.Document.GetElement(id);
                    //skip elements that are not allowed / valid
                    if (!conduitFilter.AllowElement(selectedElement))
                    {
                        continue;
                    }
                    selectedConduitIds.Add(id);
                }

                ConduitHelper.Instance.GetAllConduitsFittingsAndRunsFor(uidoc.Document, selectedConduitIds, out List<Element> incConduits, out List<Element> incFittings, out List<Element> incRuns, out List<Element> incFlexConduits);


                allSelectedConduits.AddRange(incConduits);
                allSelectedConduits.AddRange(incFittings);
                allSelectedConduits.AddRange(incRuns);
                // The helper always hands back a flex conduit list through its out parameter, but
                // those elements join the selection only when the flex-pipe category is enabled.
                if (WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe)
                {
                    allSelectedConduits.AddRange(incFlexConduits);
                }
            }

            //if there are no conduit elements selected, give that message
            if (allSelectedConduits.Count == 0)
            {
                // Shown when nothing was selected, nothing passed the filter, or the helper found
                // no related parts.
                System.Windows.MessageBox.Show("Please select one or more conduit parts first.", ApplicationData.APPNAME);
            }
            else
            {
                //select all the elements
                try
                {
                    ZoomHelper.SelectElements(uidoc, allSelectedConduits, true, false);
                }
                catch (Exception exception)
                {
                    Application.LogManager.Logger.Error(exception, "There was a problem in the select connected command.");
                    System.Windows.MessageBox.Show("There was a problem in the select connected command.\n\n" + exception.ToString(), ApplicationData.APPNAME);
                }
            }
        }
    }
}
