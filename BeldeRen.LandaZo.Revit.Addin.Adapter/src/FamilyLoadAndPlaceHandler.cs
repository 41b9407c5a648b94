/*
 * Runs on the Revit API thread to make a chosen catalog item available in the active project and
 * to start interactive placement of it. PrepareWithEventData stores the user, the selection and
 * the item. Execute takes and clears them, then dispatches on the item's kind. Family items are
 * found in the document or loaded from their .rfa file; the handler then resolves a symbol, queues
 * an insertion event and activates the symbol if needed. System types are found by name or copied
 * in from an external project file. Both paths post a placement request and return a task that
 * completes when the add-in service next runs code; most failure paths show a dialog and return a
 * completed task.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Handler for the phase that must run on Revit's API thread:
    /// load family when needed, resolve symbol, and post placement request.
    /// </summary>
    internal class FamilyLoadAndPlaceHandler
    {
        private readonly IEventLogService _eventLogService;
        private readonly IAddinService _addinService;

        // View model data for event logging
        private UserProfile _userProfile;
        private ComboSelection _selection;
        private DisplayableFamilyItem? _displayableFamilyItem;

        /// <summary>
        /// Initializes a new instance of the FamilyLoadAndPlaceHandler class.
        /// </summary>
        /// <param name="eventLogService">Service for logging family insertion events</param>
        public FamilyLoadAndPlaceHandler(IEventLogService eventLogService, IAddinService addinService)
        {
            _eventLogService = eventLogService;
            _addinService = addinService;
        }

        /// <summary>
        /// Must be called before each Execute; calling it again before Execute replaces the earlier
        /// values, because only one set is held.
        /// </summary>
        public void PrepareWithEventData(UserProfile userProfile, ComboSelection selection, DisplayableFamilyItem familyItem)
        {
            _userProfile = userProfile;
            _selection = selection;
            _displayableFamilyItem = familyItem;
        }

        /// <summary>
        /// Execute the family load and placement phase in Revit API context.
        /// </summary>
        /// <param name="app">Revit UI application</param>
        public Task Execute(UIApplication app)
        {
            // Copying to locals and clearing the fields before any work means that each prepared
            // item is handled at most once, and that a second Execute without a new Prepare
            // returns at once.
            var userProfile = _userProfile;
            var selection = _selection;
            var familyItem = _displayableFamilyItem;
            _userProfile = null;
            _selection = null;
            _displayableFamilyItem = null;

            if (familyItem == null)
            {
                return Task.CompletedTask;
            }

            // Match picks a lambda by item kind; only the family branch receives the user and the
            // selection, so system types queue no insertion event here.
            return familyItem.Match(
                family => HandleFamilyItem(app, family, userProfile, selection),
                system => HandleSystem(app, system)
            );
        }


        private Task HandleSystem(UIApplication app, SystemTypeItem system)
        {
            UIDocument uiDoc = app.ActiveUIDocument;
            if (uiDoc == null) return Task.CompletedTask;
            Document doc = uiDoc.Document;

            // Takes the first element type in the project, of any category, whose name equals the
            // display name; an existing type of another category with that name is used instead of
            // importing.
            ElementType? systemType = new FilteredElementCollector(doc)
             .WhereElementIsElementType()
             .OfType<ElementType>()
             .FirstOrDefault(elementType => system.FamilyDisplayName == elementType.Name);

            if (systemType == null)
            {
                // The external file is opened detached with its worksets discarded, and the type
                // is looked up there by UniqueId rather than by name.
                Document systemDoc = RevitDocumentHelper.OpenInBackground(app.Application, system.ExternalFileLocation, true, DetachFromCentralOption.DetachAndDiscardWorksets);
                var externalElementType = systemDoc.GetElement(system.UniqueId) as ElementType;

                if (externalElementType == null)
                {
                    systemDoc.Close(false);
                    TaskDialog.Show("BeldeRen", "Element type not found in the external document.");
                    return Task.CompletedTask;
                }
                
                Transaction transactionImportDuctTypes = new Transaction(doc, "Import Duct Types");

                try
                {
                    transactionImportDuctTypes.Start();

                    CopyPasteOptions options = new CopyPasteOptions();
                    options.SetDuplicateTypeNamesHandler(new UseDestinationTypesHandler());

                    // CopyElements can return ids of dependent elements as well, so the result is
                    // filtered back to the element type whose name matches the display name.
                    var importedDuctType = ElementTransformUtils.CopyElements(systemDoc, new[] { externalElementType.Id }, doc, Transform.Identity, options)
                                .Select(id => doc.GetElement(id))
                                .OfType<ElementType>()
                                .FirstOrDefault(elementType => elementType.Name == system.FamilyDisplayName);

                    if (importedDuctType == null)
                    {
                        TaskDialog.Show("BeldeRen", "Element type not found in the external document.");
                        // Rolling back discards everything the copy added to the project before
                        // returning.
                        transactionImportDuctTypes.RollBack();
                        return Task.CompletedTask;
                    }

                    systemType = importedDuctType;
                    transactionImportDuctTypes.Commit();
                }
                catch (Exception ex)
                {
                    if (transactionImportDuctTypes.GetStatus() == TransactionStatus.Started)
                        transactionImportDuctTypes.RollBack();

                    TaskDialog.Show("BeldeRen", "Failed to import the element type: " + ex.Message);
                    return Task.CompletedTask;
                }
                finally
                {
                    // The external file was opened only to copy from; it is closed on every path.
                    systemDoc.Close(false);
                }
            }
          


            if (systemType == null)
            {
                TaskDialog.Show("BeldeRen", "Element type not found in the document.");
                return Task.CompletedTask;
            }

            return CallPostAndAwaitUntilFinish(uiDoc, systemType);
        }

        /// <summary>
        /// PostRequestForElementTypePlacement only queues the placement command, which Revit runs
        /// after this handler returns; the returned task therefore tracks when control comes back
        /// to the add-in, not whether an instance was placed.
        /// </summary>
        private Task CallPostAndAwaitUntilFinish(UIDocument uiDoc, ElementType documentElementType)
        {
            return GetTaskThatAwaitsUntilRevitThreadUnblocked(action: () =>
            {
                try
                {
                    uiDoc.PostRequestForElementTypePlacement(documentElementType);
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                {
                    // It is a known issue that pick operations can fail with: Pick operation interrupted by UI command?
                    // https://forums.autodesk.com/t5/revit-api-forum/quot-pick-operation-interrupted-by-ui-command-quot-on/td-p/5720290
                }
            });
        }


        /// <summary>
        /// Runs the action synchronously on the calling thread, then asks the add-in service from a
        /// background task to run SetResult in add-in context, so the returned task completes only
        /// when that callback runs. An exception from RunInsideAddinContext stays in the discarded
        /// background task and never reaches the caller.
        /// </summary>
        private Task GetTaskThatAwaitsUntilRevitThreadUnblocked(Action? action = null)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            if (action != null)
                action();

            _ = Task.Run(async () =>
            {
                // This waits in the background until the revit thread is unblocked from the modal operation and invokes immediately
                await _addinService.RunInsideAddinContext(() => taskCompletionSource.SetResult(true));
            });

            return taskCompletionSource.Task;
        }

        private Task HandleFamilyItem(UIApplication app, FamilyItem familyItem, UserProfile? user, ComboSelection? sel)
        {
            try
            {
                var uiDoc = app.ActiveUIDocument;
                if (uiDoc == null)
                {
                    return Task.CompletedTask;
                }

                var doc = uiDoc.Document;
                if (doc.IsFamilyDocument)
                {
                    TaskDialog.Show("BeldeRen", "You're in the Family Editor. Switch to a project view to place instances.");
                    return Task.CompletedTask;
                }

                // The lookup in the project comes first, so a family that is already loaded is
                // reused and the file is loaded only when ResolveFamily returns null.
                var family = FamilyPlacementService.ResolveFamily(doc, familyItem.FamilyDisplayName, familyItem.FilePath);
                if (family == null)
                {
                    // Example: an empty FilePath, or a path to a deleted file, stops here with a
                    // dialog instead of reaching LoadFamily.
                    if (string.IsNullOrWhiteSpace(familyItem.FilePath) || !System.IO.File.Exists(familyItem.FilePath))
                    {
                        TaskDialog.Show("BeldeRen", "Family file not found: " + familyItem.FilePath);
                        return Task.CompletedTask;
                    }

                    family = LoadFamilyFromFile(doc, familyItem.FilePath);
                    if (family == null)
                    {
                        TaskDialog.Show("BeldeRen", "Failed to load family from file: " + familyItem.FilePath);
                        return Task.CompletedTask;
                    }
                }

                var symbol = FamilyPlacementService.ResolveAnySymbol(doc, family);
                if (symbol == null)
                {
                    TaskDialog.Show("BeldeRen", "No family symbol found for family: " + family.Name);
                    return Task.CompletedTask;
                }

                // Fire-and-forget event logging (non-blocking) with latest document snapshot
                if (_eventLogService != null && user != null && sel != null)
                {
                    // The snapshot is taken at placement time; null-conditional access turns
                    // missing application or project information into null fields rather than
                    // errors.
                    var docInfo = new DocumentInfo(
                        doc?.Title,
                        doc?.PathName,
                        doc?.Application?.VersionNumber,
                        doc?.ProjectInformation?.Number
                    );

                    // Queued before activation and before the placement request is posted, so the
                    // event is recorded even if the user then cancels the placement.
                    _eventLogService.EnqueueFamilyInsertionEvent(user, sel, familyItem, family.Name, symbol.Name, docInfo);
                }

                // Activate symbol if needed
                if (!symbol.IsActive)
                {
                    // Activation needs its own committed transaction, because a symbol must be
                    // active before instances of it can be placed.
                    using (var t = new Transaction(doc, "Activate family symbol"))
                    {
                        t.Start();
                        symbol.Activate();
                        t.Commit();
                    }
                }

                return CallPostAndAwaitUntilFinish(uiDoc, symbol);
            }
            catch (Exception ex)
            {
                // Any exception is reported and ends the attempt with a completed task, so the
                // caller's await never faults.
                TaskDialog.Show("BeldeRen", "Failed to place family: " + ex.Message);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Load a family from an RFA file into the document.
        /// </summary>
        /// <param name="doc">The Revit document</param>
        /// <param name="familyFilePath">Path to the family file (.rfa)</param>
        /// <returns>The loaded family or null if failed</returns>
        private Family LoadFamilyFromFile(Document doc, string familyFilePath)
        {
            // Returns null both when LoadFamily yields no family and when any exception is thrown.
            try
            {
                // The group wraps the load transaction: Assimilate merges it into one undo entry
                // when a family was loaded, while RollBack undoes the already committed
                // transaction when none was.
                using (var tg = new TransactionGroup(doc, "Load Belderen Family for Placement"))
                {
                    tg.Start();

                    Family family = null;

                    using (var t = new Transaction(doc, "Load Family"))
                    {
                        t.Start();

                        doc.LoadFamily(familyFilePath, out family);

                        t.Commit();
                    }  

                    if(family != null)
                    {
                        tg.Assimilate();
                        return family;
                    }
                    else
                    {
                        tg.RollBack();
                        return null;
                    }
                }

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the name of this event handler.
        /// </summary>
        /// <returns>The name of the handler</returns>
        public string GetName() => "Belderen.FamilyLoadAndPlaceHandler";
    }
}
