/*
 * Wraps a Revit conduit, fitting or flex pipe element as a connectable for wire pull work, reading
 * sizes, friction and flags from Revit parameters and caching most of them on first read.
 * Construction copies the ID, Comments, Load and Line string parameters into ParameterDict, which
 * RunDescription later formats. UpdateConnections links this object to others looked up by unique
 * ID and keeps tap marking consistent on both sides. DiameterInside can fall back to a connected
 * conduit and caches its result, so connections should be built before it is first read.
 * SetPullCalculationResult queues changed pull results through the shared
 * ElementParameterUpdateManager instead of writing the parameters itself.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Data.DTO;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using System;
using Autodesk.Revit.UI;

namespace Calrerel.Stratus.Works.Revit.Models
{
	public class WireWorksConduitConnectable : ConduitConnectable, IConduit
	{
		// Members

		private static WorkSharingFailuresPreprocessor _workSharingProcessor;

		/// <summary>
		/// Null means not yet built; an empty string is a valid cached result.
		/// </summary>
		private string _runDescription;

		private string _from;
		private string _to;
		private bool _isStart;
		/// <summary>
		/// Each value has a matching flag so that a cached false or zero can be told apart from
		/// "not read yet"; none of the caches are reset, so parameter edits made after the first
		/// read are not seen.
		/// </summary>
		private bool _isStartCached;
		private List<IWire> _wires;
		private double _nominalDiameter;
		private bool _nominalDiameterCached;
		private double _diameterOutside;
		private bool _diameterOutsideCached;
		private double _diameterInside;
		private bool _diameterInsideCached;
		private double _slopeAngle;
		private bool _slopeAngleCached;
		private double _coefficientOfFriction;
		private bool _coefficientOfFrictionCached;
		private bool _excludeFromNodeDetection;
		private bool _excludeFromNodeDetectionCached;

		/// <summary>
		/// Parameter values are cached immediately, so ParameterDict is filled before any other
		/// member runs.
		/// </summary>
		public WireWorksConduitConnectable(Element element) : base(element, null, null, null, null, false)
		{
			CacheParameterValues(element);
		}

		public string GetParameterValue(string sParameterName)
		{
			string sParameterValue;

			// Reads the element live rather than from ParameterDict, and returns whatever the
			// lookup outputs, whether or not it succeeded.
			ParameterHelper.LookupParameterValue(Element, sParameterName, out sParameterValue);

			return sParameterValue;
		}

		/// <summary>
		/// Only these four names are stored, and RunDescription reads them back by the same keys.
		/// </summary>
		private void CacheParameterValues(Element element)
		{
			// Caching parameter values when the connectable is built to avoid calling
			// Revit API when they are needed for outputs.

			CacheStringValue(element, "ID");
			CacheStringValue(element, "Comments");
			CacheStringValue(element, "Load");
			CacheStringValue(element, "Line");
		}

		private void CacheStringValue(Element element, string parameterName)
		{
			// helper for CacheParameterValues to get string values
			string Value;
			// Only successful lookups are stored, so a missing parameter leaves no key at all,
			// which is why RunDescription checks ContainsKey.
			if (ParameterHelper.LookupParameterValue(element, parameterName, out Value))
			{
				ParameterDict[parameterName] = Value;
			}
		}

		public static WorkSharingFailuresPreprocessor WorkSharingProcessor
		{
			get { return _workSharingProcessor; }
			set { _workSharingProcessor = value; }
		}

		public void SetPullCalculationResult(double tensionStart, ConduitPullResults conduitPullResults, bool initialize)
		{
			// Changes are only queued on the shared manager; this method writes no parameter
			// itself.
			ElementParameterUpdateManager elementParameterManager = ElementParameterUpdateManager.Instance;

			// One flag per target parameter lets the scan stop as soon as all seven shared
			// parameters have been seen.
			bool gottenTensionStart = false;
			bool gottenTensionEnd = false;
			bool gottenTensionResult = false;
			bool gottenMaxSidewallPressure = false;
			bool gottenMaxSidewallPressureResult = false;
			bool gottenTotalBend = false;
			bool gottenTotalBendResult = false;

			foreach (Parameter p in Element.Parameters)
			{
				// Targets are matched by shared-parameter GUID rather than by name, so renamed
				// parameters are still found.
				if (p.IsShared)
				{
					Guid parameterGuid = p.GUID;

					if (parameterGuid == WirePullDefinition.TensionStartParameterGuid)
					{
						// An update is queued only when the stored value differs, the new value is
						// finite and CompareParameterValues does not treat the two as equal; an
						// infinite tension is never written, but the flag is still set.
						if (p.AsDouble() != tensionStart && !double.IsInfinity(tensionStart) && !ParameterHelper.CompareParameterValues(p, tensionStart))
						{
							elementParameterManager.AddUpdateData(Element, p, tensionStart);
						}
						gottenTensionStart = true;
					}
					else if (parameterGuid == WirePullDefinition.TensionEndParameterGuid)
					{
						if (p.AsDouble() != conduitPullResults.MaxTension && !double.IsInfinity(conduitPullResults.MaxTension) && !ParameterHelper.CompareParameterValues(p, conduitPullResults.MaxTension))
						{
							elementParameterManager.AddUpdateData(Element, p, conduitPullResults.MaxTension);
						}
						gottenTensionEnd = true;
					}
					else if (parameterGuid == WirePullDefinition.TensionResultParameterGuid)
					{
						// Result texts are compared as strings, with no finiteness check needed.
						if (p.AsString() != conduitPullResults.TensionResult && !ParameterHelper.CompareParameterValues(p, conduitPullResults.TensionResult))
						{
							elementParameterManager.AddUpdateData(Element, p, conduitPullResults.TensionResult);
						}
						gottenTensionResult = true;
					}
					else if (parameterGuid == WirePullDefinition.SidewallPressureParameterGuid)
					{
						if (p.AsDouble() != conduitPullResults.MaxSidewallPressure && !double.IsInfinity(conduitPullResults.MaxSidewallPressure) && !ParameterHelper.CompareParameterValues(p, conduitPullResults.MaxSidewallPressure))
						{
							elementParameterManager.AddUpdateData(Element, p, conduitPullResults.MaxSidewallPressure);
						}
						gottenMaxSidewallPressure = true;
					}
					else if (parameterGuid == WirePullDefinition.SidewallPressureResultParameterGuid)
					{
						if (p.AsString() != conduitPullResults.SidewallPressureResult && !ParameterHelper.CompareParameterValues(p, conduitPullResults.SidewallPressureResult))
						{
							elementParameterManager.AddUpdateData(Element, p, conduitPullResults.SidewallPressureResult);
						}
						gottenMaxSidewallPressureResult = true;
					}
					else if (parameterGuid == WirePullDefinition.TotalBendParameterGuid)
					{
						if (p.AsDouble() != conduitPullResults.TotalBendAngle && !double.IsInfinity(conduitPullResults.TotalBendAngle) && !ParameterHelper.CompareParameterValues(p, conduitPullResults.TotalBendAngle))
						{
							elementParameterManager.AddUpdateData(Element, p, conduitPullResults.TotalBendAngle);
						}
						gottenTotalBend = true;
					}
					else if (parameterGuid == WirePullDefinition.TotalBendResultParameterGuid)
					{
						if (p.AsString() != conduitPullResults.TotalBendAngleResult && !ParameterHelper.CompareParameterValues(p, conduitPullResults.TotalBendAngleResult))
						{
							elementParameterManager.AddUpdateData(Element, p, conduitPullResults.TotalBendAngleResult);
						}
						gottenTotalBendResult = true;
					}

					// Checked after each shared parameter, so the method returns right after
					// finding the last of the seven; if any is missing, every parameter is
					// scanned.
					if (gottenTensionStart && gottenTensionEnd && gottenTensionResult && gottenMaxSidewallPressure && gottenMaxSidewallPressureResult && gottenTotalBend && gottenTotalBendResult)
					{
						// all done
						return;
					}
				}
			}
		}

		public string RunDescription
		{
			get
			{
				// Built once, so later changes to the cached parameters or to From and To are not
				// reflected.
				if (_runDescription == null)
				{
					// Parts appear in the order ID, Comments, From, To, Load, Line, each followed
					// by two spaces, and empty ones are skipped; for example ID "C1" and Load
					// "Pump" give "ID=C1  Load=Pump" after the final trim.
					_runDescription = string.Empty;

					if (ParameterDict.ContainsKey("ID") && !string.IsNullOrEmpty((string)ParameterDict["ID"]))
					{
						_runDescription += "ID=" + (string)ParameterDict["ID"] + "  ";
					}

					if (ParameterDict.ContainsKey("Comments") && !string.IsNullOrEmpty((string)ParameterDict["Comments"]))
					{
						_runDescription += "Comments=" + (string)ParameterDict["Comments"] + "  ";
					}

					if (!string.IsNullOrEmpty(From))
					{
						_runDescription += "From=" + From + "  ";
					}

					if (!string.IsNullOrEmpty(To))
					{
						_runDescription += "To=" + To + "  ";
					}

					if (ParameterDict.ContainsKey("Load") && !string.IsNullOrEmpty((string)ParameterDict["Load"]))
					{
						_runDescription += "Load=" + (string)ParameterDict["Load"] + "  ";
					}

					if (ParameterDict.ContainsKey("Line") && !string.IsNullOrEmpty((string)ParameterDict["Line"]))
					{
						_runDescription += "Line=" + (string)ParameterDict["Line"] + "  ";
					}

					_runDescription = _runDescription.Trim();
				}

				return _runDescription;
			}
		}

		public string From
		{
			get
			{
				if (_from == null)
				{
					_from = string.Empty;

					// A missing element caches the empty string, so later reads also return empty.
					if (Element == null)
					{
						return _from;
					}

					// The configured parameter names are tried in order and the first with a
					// non-empty string wins; if the first is blank, the second is used, and so on.
					foreach (SetupParameter parameter in WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom)
					{
						Parameter fromParameter = ParameterHelper.LookupParameter(Element, parameter.Name);
						if (fromParameter != null && fromParameter.HasValue && !string.IsNullOrEmpty(fromParameter.AsString()))
						{
							_from = fromParameter.AsString();
							break;
						}
					}
				}

				return _from;
			}
		}

		public string To
		{
			get
			{
				if (_to == null)
				{
					_to = string.Empty;

					if (Element == null)
					{
						return _to;
					}

					// Same rule as From, using the To parameter list from the global settings.
					foreach (SetupParameter parameter in WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo)
					{
						Parameter toParameter = ParameterHelper.LookupParameter(Element, parameter.Name);
						if (toParameter != null && toParameter.HasValue && !string.IsNullOrEmpty(toParameter.AsString()))
						{
							_to = toParameter.AsString();
							break;
						}
					}
				}

				return _to;
			}
		}

		public bool IsStart
		{
			get
			{
				if (!_isStartCached)
				{
					_isStart = false;

					Parameter _parameter = ParameterHelper.LookupParameter(Element, WirePullDefinition.WirePullStartParameterName);
					if (_parameter != null && _parameter.HasValue)
					{
						// Any nonzero integer counts as a start; a missing parameter or one
						// without a value caches false.
						_isStart = _parameter.AsInteger() != 0;
					}

					_isStartCached = true;
				}

				return _isStart;
			}
		}

		public List<IWire> Wires
		{
			get
			{
				// Not cached: every read parses the parameter again and returns a new list, and
				// _wires only keeps the latest one.
				Parameter wireParameter = ParameterHelper.LookupParameter(Element, WirePullDefinition.WireParameterName);
				if (wireParameter != null && wireParameter.HasValue)
				{
					_wires = UserInterface.Views.WirePull.Wire.GetWiresFromWireParameterValue(wireParameter.AsString());
				}
				else
				{
					_wires = new List<IWire>();
				}

				return _wires;
			}
		}

		public void UpdateConnections(Dictionary<string, ConnectableBase> connectables)
		{
			// Conduits give their connector manager directly and family instances give it through
			// their MEP model; for any other element type cm stays null and no connections are
			// added.
			ConnectorManager cm = null;

			if (Element is Conduit)
			{
				cm = (Element as Conduit).ConnectorManager;
			}
			else
			{
				if (Element is FamilyInstance)
				{
					if ((Element as FamilyInstance).MEPModel != null)
					{
						cm = (Element as FamilyInstance).MEPModel.ConnectorManager;
					}
				}
			}

			if (cm != null)
			{
				foreach (Connector connector in cm.Connectors)
				{
					if (connector.IsConnected)
					{
						foreach (Connector connectorRef in connector.AllRefs)
						{
							// AllRefs can point back to this element, so its own unique ID is
							// skipped, and only elements present in the dictionary are linked.
							string uniqueId = connectorRef.Owner.UniqueId;

							// Clean up duplicates and only add good connections
							if (uniqueId != Element.UniqueId && connectables.ContainsKey(uniqueId))
							{
								ConnectableBase connectable = connectables[uniqueId];
								if (connectable != null)
								{
									// The connection point is the midpoint of the two connector
									// origins, so origins at (0,0,0) and (0,0,0.02) give
									// (0,0,0.01); a Curve-type connector on this side marks the
									// connection as a tap.
									Connection newConnection = new Connection
									{
										Connectable1 = this,
										Connectable2 = connectable,
										ConnectionType = connector.ConnectorType == ConnectorType.Curve ? ConnectionType.Tap : ConnectionType.Normal,
										Point = new Geometry.Point((connector.Origin.X + connectorRef.Origin.X) / 2, (connector.Origin.Y + connectorRef.Origin.Y) / 2, (connector.Origin.Z + connectorRef.Origin.Z) / 2)
									};

									Connections.Add(newConnection);

									// Reconciles with the first connection the other object
									// already has back to this one: if either side is a tap, both
									// end up as taps. This only works when the other object's
									// UpdateConnections ran earlier.
									foreach (Connection existingConnection in connectable.Connections)
									{
										if (existingConnection.Connectable2 != null && existingConnection.Connectable2.UniqueId == UniqueId)
										{
											if (existingConnection.ConnectionType == ConnectionType.Tap)
											{
												newConnection.ConnectionType = ConnectionType.Tap;
												break;
											}
											else
											{
												if (newConnection.ConnectionType == ConnectionType.Tap)
												{
													existingConnection.ConnectionType = ConnectionType.Tap;
												}
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public double NominalDiameter
		{
			get
			{
				if (!_nominalDiameterCached)
				{
					// Candidate names are tried in order, and the first parameter found is used
					// even if it holds no value. Revit stores lengths in feet, so 0.0625 ft
					// becomes 0.75 in.
					Parameter _parameter =
						ParameterHelper.LookupParameter(Element, NominalDiameterParameterName);

					if (_parameter == null)
					{
						_parameter = ParameterHelper.LookupParameter(Element, "Diameter(Trade Size)");
					}

					if (_parameter == null)
					{
						_parameter = ParameterHelper.LookupParameter(Element, "Conduit Diameter_Trade Size");
					}

					if (_parameter == null)
					{
						_parameter = ParameterHelper.LookupParameter(Element, "Nominal Diameter 1");
					}

					if (_parameter != null)
					{
						// Convert Feet to Inches
						_nominalDiameter = _parameter.AsDouble() * 12;
					}
					else
					{
						// Flex pipes without any of these parameters fall back to their own
						// diameter, also converted from feet; anything else gets 0.
						FlexPipe flexPipe = Element as FlexPipe;
						if (flexPipe != null)
						{
							_nominalDiameter = flexPipe.Diameter * 12;
						}
						else
						{
							_nominalDiameter = 0;
						}
					}

					_nominalDiameterCached = true;
				}

				return _nominalDiameter;
			}
		}

		public double DiameterOutside
		{
			get
			{
				if (!_diameterOutsideCached)
				{
					// Same fallback chain idea as NominalDiameter; with none of the three names
					// present the value is 0.
					Parameter _parameter =
						ParameterHelper.LookupParameter(Element, OutsideDiameterParameterName);
					if (_parameter == null)
					{
						_parameter = ParameterHelper.LookupParameter(Element, "Fitting Outside Diameter");
					}

					if (_parameter == null)
					{
						_parameter = ParameterHelper.LookupParameter(Element, "Conduit_OD");
					}

					if (_parameter != null)
					{
						// Convert Feet to Inches
						_diameterOutside = _parameter.AsDouble() * 12;
					}
					else
					{
						_diameterOutside = 0;
					}

					_diameterOutsideCached = true;
				}

				return _diameterOutside;
			}
		}

		public double DiameterInside
		{
			get
			{
				if (!_diameterInsideCached)
				{
					_diameterInside = 0;

					// A fitting without this parameter borrows the inside diameter of a connected
					// conduit instead.
					Parameter _parameter = ParameterHelper.LookupParameter(Element, "Inside Diameter");
					if (_parameter != null)
					{
						// Convert Feet to Inches
						_diameterInside = _parameter.AsDouble() * 12;
					}
					else
					{
						// Both ends of every connection are checked because this object can be
						// either end; the neighbor is read as a WireWorksConduitConnectable, must
						// wrap a Conduit and must have a positive inside diameter. The result,
						// even 0, is cached, so the connections must exist before the first read.
						foreach (Connection connection in Connections)
						{
							if (connection.Connectable2.UniqueId != UniqueId
								&& (connection.Connectable2 as WireWorksConduitConnectable).Element is Autodesk.Revit.DB.Electrical.Conduit
								&& (connection.Connectable2 as WireWorksConduitConnectable).DiameterInside > 0)
							{
								_diameterInside = (connection.Connectable2 as WireWorksConduitConnectable).DiameterInside;
								break;
							}

							if (connection.Connectable1.UniqueId != UniqueId
								&& (connection.Connectable1 as WireWorksConduitConnectable).Element is Autodesk.Revit.DB.Electrical.Conduit
								&& (connection.Connectable1 as WireWorksConduitConnectable).DiameterInside > 0)
							{
								_diameterInside = (connection.Connectable1 as WireWorksConduitConnectable).DiameterInside;
								break;
							}
						}
					}

					_diameterInsideCached = true;
				}

				return _diameterInside;
			}
		}

		public double SlopeAngle
		{
			get
			{
				if (!_slopeAngleCached)
				{
					_slopeAngle = 0;

					// Only conduits get a slope; fittings keep 0. The angle is in radians from
					// asin(rise/length), so a 1 ft rise over a 2 ft length gives about 0.5236 (30
					// degrees), and rises under 0.00001 ft count as level.
					if (Element is Autodesk.Revit.DB.Electrical.Conduit)
					{
						double dDeltaZ = ConnectionEndPoint.Z - ConnectionStartPoint.Z;
						if (Math.Abs(dDeltaZ) > 0.00001)
						{
							_slopeAngle = Math.Asin(dDeltaZ / Length);
						}
					}

					_slopeAngleCached = true;
				}

				return _slopeAngle;
			}
		}

		public double CoefficientOfFriction
		{
			get
			{
				if (!_coefficientOfFrictionCached)
				{
					// Grab the parameter out from the conduit

					Parameter _parameter =
						ParameterHelper.LookupParameter(Element, WirePullDefinition.ConduitCoefficientOfFrictionParameterName);

					// The type is consulted only when the instance has no such parameter at all;
					// an instance parameter without a value skips the type and goes straight to
					// the global setting.
					if (_parameter == null)
					{
						// No Parameter so get the parameter from the associated type

						if (Element is Conduit)
						{
							Conduit _conduit = Element as Conduit;
							ElementId _conduitTypeId = _conduit.GetTypeId();
							ConduitType _conduitType = Element.Document.GetElement(_conduitTypeId) as ConduitType;
							if (_conduitType != null)
							{
								_parameter =
									ParameterHelper.LookupParameter(_conduitType, WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
							}
						}
						else if (Element is FamilyInstance)
						{
							FamilyInstance _fittingItem = Element as FamilyInstance;
							FamilySymbol _fittingType = _fittingItem.Symbol;

							if (_fittingType != null)
							{
								_parameter =
									ParameterHelper.LookupParameter(_fittingType, WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
							}
						}
					}

					// Only positive values are accepted, so 0 or a negative value also falls back
					// to the global coefficient of friction.
					if (_parameter != null && _parameter.HasValue && _parameter.AsDouble() > 0)
					{
						_coefficientOfFriction = _parameter.AsDouble();
					}
					else
					{
						_coefficientOfFriction = WorksApplication.SettingsViewModel.GlobalSettings.CoefficientOfFrictionValue;
					}

					_coefficientOfFrictionCached = true;
				}

				return _coefficientOfFriction;
			}
		}

		public bool ExcludeFromNodeDetection
		{
			get
			{
				if (!_excludeFromNodeDetectionCached)
				{
					// Grab the parameter out from the conduit

					Parameter _parameter = ParameterHelper.LookupParameter(Element, "Exclude from Node Detection");

					// Only conduits fall back to their type; family instances without the instance
					// parameter are treated as not excluded.
					if (_parameter == null)
					{
						// No Parameter so get the parameter from the associated type

						if (Element is Conduit)
						{
							Conduit _conduit = Element as Conduit;
							ElementId _conduitTypeId = _conduit.GetTypeId();
							ConduitType _conduitType = Element.Document.GetElement(_conduitTypeId) as ConduitType;
							if (_conduitType != null)
							{
								_parameter =
									ParameterHelper.LookupParameter(_conduitType, "Exclude from Node Detection");
							}
						}
					}

					if (_parameter != null && _parameter.HasValue)
					{
						// Only exactly 1 counts as excluded, unlike IsStart, which accepts any
						// nonzero value.
						_excludeFromNodeDetection = _parameter.AsInteger() == 1;
					}
					else
					{
						_excludeFromNodeDetection = false;
					}

					_excludeFromNodeDetectionCached = true;
				}

				return _excludeFromNodeDetection;
			}
		}
	}
}
