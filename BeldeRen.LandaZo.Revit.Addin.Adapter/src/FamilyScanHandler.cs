using System.IO;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using Newtonsoft.Json;

using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// External event handler for scanning family files in a background context.
    /// </summary>
    internal class FamilyScanHandler : IExternalEventHandler
    {
        /// <summary>
        /// Holds the data set by Prepare; Execute reads it, so Prepare has to be called before the
        /// external event is raised.
        /// </summary>
        private readonly FamilyDownloadService _service;
        private ComboSelection _selection;
        private TaskCompletionSource<ReadOnlyCollection<DisplayableFamilyItem>> _tcs;
        private bool _isSilent;

        /// <summary>
        /// Gets the active Revit application context.
        /// </summary>
        public UIApplication ActiveApplication { get; private set; }

        /// <summary>
        /// Initializes a new instance of the FamilyScanHandler class.
        /// </summary>
        /// <param name="service">The Revit service for family operations</param>
        public FamilyScanHandler(FamilyDownloadService service)
        {
            _service = service;
        }

        /// <summary>
        /// Prepares the handler with context for family scanning.
        /// </summary>
        /// <param name="selection">User selection criteria</param>
        /// <param name="tcs">Task completion source for async operation</param>
        /// <param name="isSilent">Whether to show user notifications</param>
        public void Prepare(ComboSelection selection, TaskCompletionSource<ReadOnlyCollection<DisplayableFamilyItem>> tcs, bool isSilent = false)
        {
            _selection = selection;
            _tcs = tcs;
            _isSilent = isSilent;
        }

        /// <summary>
        /// Executes the family scanning process in Revit's context.
        /// </summary>
        /// <param name="app">Revit UI application</param>
        public void Execute(UIApplication app)
        {
            // Kept so callers can reach the Revit application after the scan has run.
            ActiveApplication = app;
            try
            {
                var results = new List<DisplayableFamilyItem>();

                // Process existing local files first
                string localFolderPath = _service.GetFamilyFolderPath(_selection);
                // A missing folder is reported unless silent, and still completes with an empty
                // list, so awaiting callers are not left hanging.
                if (Directory.Exists(localFolderPath))
                {
                    // Duct types come first, then families, and the order of results follows that.
                    ProcessExistingFolderForDuctTypes(localFolderPath, results, app);
                    ProcessExistingFolderForFamilies(localFolderPath, results);
                }
                else if (!_isSilent)
                {
                    TaskDialog.Show("BeldeRen", "Families folder not found:\n" + localFolderPath);
                }

                // Return the search results
                _tcs?.SetResult(new ReadOnlyCollection<DisplayableFamilyItem>(results));
            }
            catch (Exception ex)
            {
                _tcs?.SetException(ex);
            }
        }

        /// <summary>
        /// Processes existing .rvt files in a folder to extract duct types.
        /// </summary>
        /// <param name="folderPath">Path to the folder to scan</param>
        /// <param name="results">List to add found families to</param>
        /// <param name="uiApplication">Revit application instance</param>
        private void ProcessExistingFolderForDuctTypes(string folderPath, List<DisplayableFamilyItem> results, UIApplication uiApplication)
        {
            // Only the first project file whose name ends in the current Revit year plus .rvt is
            // read, searching all subfolders; others are ignored.
            var rvtFile = Directory.GetFiles(folderPath, $"*{RevitHelper.RevitYear}.rvt", SearchOption.AllDirectories).FirstOrDefault();


            if (rvtFile == null) return;


            var items = _service.GetDisplayableFromDocument(rvtFile, _selection);
            results.AddRange(items);            
        }

        /// <summary>
        /// Processes existing .rfa files in a folder.
        /// </summary>
        /// <param name="folderPath">Path to the folder to scan</param>
        /// <param name="results">List to add found families to</param>
        private void ProcessExistingFolderForFamilies(string folderPath, List<DisplayableFamilyItem> results)
        {
            // Subfolders are searched as well, so nested .rfa files are listed too.
            var rfaFiles = Directory.GetFiles(folderPath, "*.rfa", SearchOption.AllDirectories);
            if (rfaFiles.Length == 0) return;

            ProcessRfaFiles(rfaFiles, results);
        }

        /// <summary>
        /// Processes a collection of RFA files and creates family items.
        /// </summary>
        /// <param name="rfaFiles">Array of RFA file paths</param>
        /// <param name="results">List to add family items to</param>
        private void ProcessRfaFiles(string[] rfaFiles, List<DisplayableFamilyItem> results)
        {
            foreach (var rfaPath in rfaFiles)
            {
                ProcessSingleRfaFile(rfaPath, results);
            }
        }

        /// <summary>
        /// Processes a single RFA file and adds it to the results if successful.
        /// </summary>
        /// <param name="rfaPath">Path to the RFA file</param>
        /// <param name="results">List to add the family item to</param>
        private void ProcessSingleRfaFile(string rfaPath, List<DisplayableFamilyItem> results)
        {
            try
            {
                var familyItem = _service.CreateFamilyItemFromFile(rfaPath, _selection);
                // A null result from the service leaves the file out without an error.
                if(familyItem != null)
                    results.Add(familyItem);
            }
            catch (Exception ex)
            {
                // Report individual file errors unless silent, but continue processing
                if (!_isSilent)
                    TaskDialog.Show("BeldeRen", "Failed to process family file: " + rfaPath + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Gets the name of this external event handler.
        /// </summary>
        /// <returns>The name of the handler</returns>
        public string GetName() => "Belderen.FamilyScanHandler";
    }
}
