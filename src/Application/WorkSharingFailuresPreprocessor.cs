/*
 * Lets a Revit transaction edit elements in a workshared model while skipping those it cannot
 * check out. Register creates the failure definition once, ApplyToTransaction attaches a fresh
 * instance to a transaction, and CheckoutElement or CheckoutElements is called for each element
 * before it is changed. These record checked-out and unavailable ids in the instance.
 * PreprocessFailures then posts one warning naming the unavailable elements, whose default
 * resolution is the DeleteElements type labeled Skip Elements.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Application
{
	public class WorkSharingFailuresPreprocessor : IFailuresPreprocessor
	{
		private HashSet<ElementId> _CheckedOutElementIds = new HashSet<ElementId>();
		private HashSet<ElementId> _UnavailableElementIds = new HashSet<ElementId>();
		/// <summary>
		/// Limits the warning to one post per instance.
		/// </summary>
		private bool _PostedWorkSharingFailure = false;
        /// <summary>
        /// Fixed id shared by Register and PreprocessFailures; Register uses it to detect a
        /// definition that is already registered.
        /// </summary>
        private static readonly FailureDefinitionId WorkSharingFailureId = new FailureDefinitionId(new Guid("3FD3E6B9-9266-4DCF-8493-DB61631AD2FA"));

		public static void Register()
		{
			if (Autodesk.Revit.ApplicationServices.Application.GetFailureDefinitionRegistry().FindFailureDefinition(WorkSharingFailureId) != null)
				return;

			FailureDefinition failure = FailureDefinition.CreateFailureDefinition(WorkSharingFailureId, FailureSeverity.Warning, "Work Sharing - elements owned by another user or with pending updates will not be modified.  Choose OK to save changes to elements that can be modified.  Choose Cancel to discard all changes.");
			failure.AddResolutionType(FailureResolutionType.DeleteElements, "Skip Elements", typeof(Autodesk.Revit.DB.DeleteElements));
			failure.SetDefaultResolutionType(FailureResolutionType.DeleteElements);
		}

		public static WorkSharingFailuresPreprocessor ApplyToTransaction(Transaction transaction)
		{
			var retVal = new WorkSharingFailuresPreprocessor();
			FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
			options.SetFailuresPreprocessor(retVal);
			transaction.SetFailureHandlingOptions(options);
			return retVal;
		}

		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
		{
			// Nothing is posted when every element was available; returning Continue lets the
			// transaction proceed with the posted warning.
			if (!_PostedWorkSharingFailure && _UnavailableElementIds.Count > 0)
			{
				FailureMessage warning = new FailureMessage(WorkSharingFailureId);
				warning.SetFailingElements(_UnavailableElementIds);
				failuresAccessor.PostFailure(warning);
				_PostedWorkSharingFailure = true;
			}

			return FailureProcessingResult.Continue;
		}

		public bool CheckoutElement(Element element)
		{
			bool retVal = true;
			// Elements outside a valid workshared document need no checkout, so they return true.
			if (element != null && element.IsValidObject && element.Id != ElementId.InvalidElementId && element.Document != null && element.Document.IsValidObject && element.Document.IsWorkshared)
			{
				retVal = false;
				// Cached results only seed the return value; the checkout status is still queried
				// and usually overrides them.
				if (_CheckedOutElementIds.Contains(element.Id))
					retVal = true;

				if (_UnavailableElementIds.Contains(element.Id))
					retVal = false;

				CheckoutStatus eleCheckoutStatus = WorksharingUtils.GetCheckoutStatus(element.Document, element.Id);
				if (eleCheckoutStatus == CheckoutStatus.OwnedByOtherUser)
				{
					_UnavailableElementIds.Add(element.Id);
					retVal = false;
				}
				else if (eleCheckoutStatus == CheckoutStatus.OwnedByCurrentUser)
				{
					_CheckedOutElementIds.Add(element.Id);
					retVal = true;
				}
				else if (eleCheckoutStatus == CheckoutStatus.NotOwned)
				{
					// Any model status not handled below keeps the value seeded from the caches.
					ModelUpdatesStatus eleModelStatus = WorksharingUtils.GetModelUpdatesStatus(element.Document, element.Id);
					// The element has not reached the central model, so no checkout is needed.
					if (eleModelStatus == ModelUpdatesStatus.NotYetInCentral)
					{
						_CheckedOutElementIds.Add(element.Id);
						retVal = true;
					}
					else if (eleModelStatus == ModelUpdatesStatus.CurrentWithCentral)
					{
						// Checkout counts as successful only when exactly the one id comes back.
						var checkedOut = WorksharingUtils.CheckoutElements(element.Document, new List<ElementId> { element.Id });
						if (checkedOut.Count == 1)
						{
							_CheckedOutElementIds.Add(element.Id);
							retVal = true;
						}
						else
						{
							_UnavailableElementIds.Add(element.Id);
							retVal = false;
						}
					}
					else if (eleModelStatus == ModelUpdatesStatus.DeletedInCentral || eleModelStatus == ModelUpdatesStatus.UpdatedInCentral)
					{
						_UnavailableElementIds.Add(element.Id);
						retVal = false;
					}
				}
				else
				{
					// Other checkout statuses are treated as modifiable.
					retVal = true;
				}
			}
			return retVal;
		}

		public void CheckoutElements(Document document, ICollection<ElementId> elementIds)
		{
			if (elementIds != null && document != null && document.IsValidObject && document.IsWorkshared)
			{
				// Ids that do not resolve to a valid element, or that throw, are dropped before
				// the bulk checkout.
				List<ElementId> validatedElementIds = new List<ElementId>();
				foreach (ElementId elementId in elementIds)
				{
					try
					{
						Element ele = document.GetElement(elementId);
						if (ele != null && ele.IsValidObject)
						{
							validatedElementIds.Add(ele.Id);
						}
					}
					catch (Exception) { }
				}

				try
				{
					ICollection<ElementId> checkedOut = WorksharingUtils.CheckoutElements(document, validatedElementIds);
					foreach (ElementId id in checkedOut)
						_CheckedOutElementIds.Add(id);

					// Compares against the original list, so dropped ids and ids not checked out
					// are both marked unavailable. If the checkout throws, neither set changes.
					var unavailable = elementIds.Where(x => !_CheckedOutElementIds.Contains(x));
					foreach (ElementId id in unavailable)
						_UnavailableElementIds.Add(id);
				}
				catch (Exception)
				{ }
			}
		}
    }
}
