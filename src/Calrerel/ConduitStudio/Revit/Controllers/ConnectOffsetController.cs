/*
 * Lets the user pick two conduits in the Revit view and joins them with a new bridging conduit
 * plus two elbow fittings. SelectOffset handles both picks and the transaction, then passes the
 * two elements to ConnectOffset. ConnectOffset finds the ends that face each other, draws the new
 * conduit at the first conduit's offset and adds the elbows. A cancelled pick sets the shared
 * IsCancelled flag and returns before any transaction opens.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using Calrerel.Stratus.Works.Revit;
using Helpers = Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.ConduitStudio.Revit.Controllers
{
    public static class ConnectOffsetController
    {
        #region Declarations

        /// <summary>
        /// Static and shared by every caller; set to true when either pick throws, so callers can
        /// check it after SelectOffset returns.
        /// </summary>
        public static bool IsCancelled = false;
      
        #endregion

        #region Methods

        public static void SelectOffset(UIDocument uiDoc, Document doc)
        {
            #region Get Ref/Element           
            Element ele1 = null;
            Element ele2 = null;

            //step 1 select first element
            Reference EleRef = null;

            // PickObject throws when the user escapes out of the pick, so the catch block is the
            // cancel path.
            try
            {
                EleRef = uiDoc.Selection.PickObject(ObjectType.Element, new ConduitSelectionFilter(), "Please pick conduit to connect");
            }
            catch
            {
                IsCancelled = true;
                return;
            }

            if (EleRef != null && EleRef.ElementId != ElementId.InvalidElementId)
            {
                ele1 = uiDoc.Document.GetElement(EleRef);
            }

            //step 2 select second element
            EleRef = null;

            try
            {
                EleRef = uiDoc.Selection.PickObject(ObjectType.Element, new ConduitSelectionFilter(), "Please pick conduit to connect");
            }
            catch
            {
                IsCancelled = true;
                return;
            }

            if (EleRef != null && EleRef.ElementId != ElementId.InvalidElementId)
            {
                ele2 = uiDoc.Document.GetElement(EleRef);
            }

           
            #endregion

            #region Transaction

            // Both picks must resolve to Conduit elements; otherwise no transaction starts and the
            // model is left unchanged.
            if (ele1 != null && ele2 != null && ele1 is Conduit && ele2 is Conduit)
            {
                // Start the transaction            
                Transaction tr = new Transaction(doc, "AnyConnect");
                tr.Start();

               
                // An exception is shown to the user and the transaction is still committed, so any
                // elements created before the failure stay in the model.
                try
                {
                    ConnectOffset(doc, ele1, ele2);
                }
                catch (Exception ex)
                {
                    // Show message if there are any exceptions
                    System.Windows.MessageBox.Show(ex.Message, "Conduit Studio");
                    
                }

                // Commit the transaction            
                tr.Commit();
            }
            #endregion


            return;
        }

        /// <summary>
        /// Creates elements, so it must run inside an open transaction; the new conduit runs
        /// between the nearest ends of the two picked conduits.
        /// </summary>
        private static void ConnectOffset(Document doc, Element ele1, Element ele2)
        {
            Parameter uiparam = null;

            // Stays 0 if ele1 has no offset parameter, and in that case the new conduit's offset
            // is set to 0.
            double offset = 0;

            uiparam = Helpers.Utilities.GetParam(ele1, null, BuiltInParameter.RBS_OFFSET_PARAM);

            if (uiparam != null)
            {
                offset = uiparam.AsDouble();
            }

            var connectorInfoList2 = new List<ConnectorInfo>();

            var connectorList = Helpers.Utilities.GetAllConnectors(doc, ele1, isOnlyUnused: false);
            connectorInfoList2 = Helpers.Utilities.GetAllConnectors(doc, ele2, isOnlyUnused: false);

            ConnectorInfo startCon = null;
            ConnectorInfo endCon = null;
            double distance = double.MaxValue;

            // Picks ele1's connector nearest to ele2's center: with ends at (0,0,0) and (10,0,0)
            // and ele2 centered at (15,5,0), the end at (10,0,0) wins.
            foreach (var conInfo in connectorList)
            {
                if (conInfo.conXyz.DistanceTo(Helpers.Utilities.GetElementCenter(ele2)) < distance)
                {
                    startCon = conInfo;
                    distance = conInfo.conXyz.DistanceTo(Helpers.Utilities.GetElementCenter(ele2));
                }
            }

            distance = double.MaxValue;

            // The same search in reverse finds ele2's end that faces ele1.
            foreach (var conInfo in connectorInfoList2)
            {
                if (conInfo.conXyz.DistanceTo(Helpers.Utilities.GetElementCenter(ele1)) < distance)
                {
                    endCon = conInfo;
                    distance = conInfo.conXyz.DistanceTo(Helpers.Utilities.GetElementCenter(ele1));
                }
            }

            // The bridge uses ele1's conduit type and level and runs from the facing end of ele1
            // to the facing end of ele2.
            var connectConduit = Conduit.Create(doc, (ele1 as Conduit)?.GetTypeId(), startCon?.conXyz, endCon?.conXyz, ele1.LevelId);

            uiparam = Helpers.Utilities.GetParam(connectConduit, null, BuiltInParameter.RBS_OFFSET_PARAM);

            if (uiparam != null)
            {
                uiparam.Set(offset);
            }


            var allConnectors = Helpers.Utilities.GetAllConnectors(doc, connectConduit, isOnlyUnused: false);

            Connector con1 = null;
            Connector con2 = null;

            // Each connector of the new conduit is paired with whichever picked end it lies closer
            // to, so con1 sits at startCon and con2 at endCon.
            foreach (var conInfo in allConnectors)
            {
                if (conInfo.conXyz.DistanceTo(startCon?.conXyz) < conInfo.conXyz.DistanceTo(endCon?.conXyz))
                {
                    con1 = conInfo.con;
                }
                else
                {
                    con2 = conInfo.con;
                }
            }
            

            // Each elbow joins an original conduit end to the matching end of the new conduit.
            doc.Create.NewElbowFitting(startCon?.con, con1);
            doc.Create.NewElbowFitting(endCon?.con, con2);
        }

        #endregion
    }
}
