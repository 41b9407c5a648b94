/*
 * Backs a dialog where the user picks a report name and an output folder, then asks the injected
 * report service to write a CSV report for the given document. Every change to the name or folder
 * recomputes FullPath and re-evaluates the OK command, which CanSave gates. CanSave needs a
 * non-blank name and an existing folder that accepts a test file write. On OK, the view model asks
 * before replacing an existing file, deletes it, then calls the service. If the service replies
 * "FILE_EXISTS", it repeats the prompt, delete and generate steps once. The outcome is exposed
 * through Confirmed and ErrorMessage, and RequestClose is raised with true on success and false
 * otherwise.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;
using BeldeRen.LandaZo.Revit.Addin.Forms.Command;
using System;
using System.IO;
using System.Windows.Forms;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels
{
    /// <summary>
    /// ViewModel for the BOM Report dialog.
    /// Manages file/folder selection and validation.
    /// </summary>
    public class BomReportViewModel : ViewModelBase
    {
        private readonly IBomReportService _bomReportService;
        /// <summary>
        /// Kept as a plain object and only passed through to the report service.
        /// </summary>
        private readonly object _revitDocument;

        private string _reportName;
        private string _outputFolder;
        private string _fullPath;
        private bool _confirmed;
        private string _errorMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        public BomReportViewModel(IBomReportService bomReportService, object revitDocument)
        {
            _bomReportService = bomReportService ?? throw new ArgumentNullException(nameof(bomReportService));
            _revitDocument = revitDocument ?? throw new ArgumentNullException(nameof(revitDocument));

            // Commands must exist before the defaults are set, because the ReportName and
            // OutputFolder setters call OkCommand.RaiseCanExecuteChanged. Reversing these two
            // calls would dereference a null OkCommand.
            InitializeCommands();
            InitializeDefaultValues();
        }

        #region Properties

        /// <summary>
        /// Report file name
        /// </summary>
        public string ReportName
        {
            get => _reportName;
            set
            {
                // Assigning the same string returns early, so it causes no path rebuild, no
                // command requery and no CanSave notification.
                if (string.Equals(_reportName, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _reportName, value);
                // FullPath follows the new name. The OK state and CanSave are then re-announced
                // because both depend on the name.
                UpdateFullPath();
                OkCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Output folder path
        /// </summary>
        public string OutputFolder
        {
            get => _outputFolder;
            set
            {
                if (string.Equals(_outputFolder, value, StringComparison.Ordinal))
                    return;

                // Same sequence as ReportName: the path is rebuilt, then the OK state and CanSave
                // are re-announced, since CanSave checks this folder on disk.
                SetProperty(ref _outputFolder, value);
                UpdateFullPath();
                OkCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Full path of the report file
        /// </summary>
        public string FullPath
        {
            get => _fullPath;
            // Set only by UpdateFullPath and ExecuteOk. After a successful run it holds the path
            // the service returned, which can differ from the computed one.
            private set
            {
                if (string.Equals(_fullPath, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _fullPath, value);
            }
        }

        /// <summary>
        /// Can save (validation)
        /// </summary>
        public bool CanSave =>
            !string.IsNullOrWhiteSpace(ReportName) &&
            !string.IsNullOrWhiteSpace(OutputFolder) &&
            Directory.Exists(OutputFolder) &&
            HasWriteAccess(OutputFolder);

        /// <summary>
        /// User confirmed the dialog
        /// </summary>
        public bool Confirmed
        {
            get => _confirmed;
            set
            {
                if (_confirmed == value)
                    return;

                SetProperty(ref _confirmed, value);
            }
        }

        /// <summary>
        /// Error message for display
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _errorMessage, value);
            }
        }

        /// <summary>
        /// Event to request window close
        /// </summary>
        public event Action<bool> RequestClose;

        #endregion

        #region Commands

        private RelayCommand _browseCommand;
        private RelayCommand _okCommand;
        private RelayCommand _cancelCommand;

        public RelayCommand BrowseCommand
        {
            get => _browseCommand;
            private set
            {
                if (Equals(_browseCommand, value))
                    return;

                _browseCommand = value;
                OnPropertyChanged(nameof(BrowseCommand));
            }
        }

        public RelayCommand OkCommand
        {
            get => _okCommand;
            private set
            {
                if (Equals(_okCommand, value))
                    return;

                _okCommand = value;
                OnPropertyChanged(nameof(OkCommand));
            }
        }

        public RelayCommand CancelCommand
        {
            get => _cancelCommand;
            private set
            {
                if (Equals(_cancelCommand, value))
                    return;

                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Initialize all commands
        /// </summary>
        private void InitializeCommands()
        {
            // Browse and Cancel are always enabled. OK's predicate reads CanSave on every requery,
            // which runs Directory.Exists and a test file write each time.
            BrowseCommand = new RelayCommand(ExecuteBrowse, () => true);
            OkCommand = new RelayCommand(ExecuteOk, () => CanSave);
            CancelCommand = new RelayCommand(ExecuteCancel, () => true);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initialize default values
        /// </summary>
        private void InitializeDefaultValues()
        {
            ReportName = "Belderen - Duct Report";
            // SpecialFolder.Personal is the user's Documents folder on Windows.
            OutputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Update full path when name/folder changes
        /// </summary>
        private void UpdateFullPath()
        {
            // A blank name or folder leaves FullPath empty; ExecuteOk rebuilds it if needed.
            if (!string.IsNullOrWhiteSpace(ReportName) && !string.IsNullOrWhiteSpace(OutputFolder))
            {
                // The name is sanitized and ".csv" is appended, so "Belderen - Duct Report" in
                // Documents becomes Documents\Belderen - Duct Report.csv.
                var sanitizedName = FileNameHelper.SanitizeFileName(ReportName) + ".csv";
                FullPath = Path.Combine(OutputFolder, sanitizedName);
            }
            else
            {
                FullPath = string.Empty;
            }
        }

        /// <summary>
        /// Check write access to folder
        /// </summary>
        private bool HasWriteAccess(string folderPath)
        {
            try
            {
                // A random file name keeps the probe from hitting an existing file.
                var testFile = Path.Combine(folderPath, Path.GetRandomFileName());
                // CreateNew fails rather than overwrite, and DeleteOnClose removes the probe when
                // the stream is disposed. Any exception, such as access denied or an invalid path,
                // makes the folder count as not writable.
                using (var fs = new FileStream(testFile, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Command Execution Methods

        /// <summary>
        /// Execute browse for folder
        /// </summary>
        private void ExecuteBrowse()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Select folder to save BOM Report";
                // The dialog opens on the current folder. Cancelling it leaves OutputFolder
                // unchanged.
                dialog.SelectedPath = OutputFolder;
                dialog.ShowNewFolderButton = true;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Goes through the setter so that FullPath, the OK state and CanSave all
                    // refresh.
                    OutputFolder = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Execute OK button
        /// </summary>
        private void ExecuteOk()
        {
            // Checked again here because the folder's existence or write access can change between
            // the command requery and the click.
            if (!CanSave)
                return;

            // Ensure FullPath is computed
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                // Same name rule as UpdateFullPath: sanitized name plus ".csv" inside the folder.
                var sanitizedName = FileNameHelper.SanitizeFileName(ReportName) + ".csv";
                FullPath = Path.Combine(OutputFolder ?? string.Empty, sanitizedName);
            }

            // If file exists, ask user for confirmation to overwrite
            if (File.Exists(FullPath))
            {
                // If the user declines, the error is cleared and the dialog stays open without
                // calling the service.
                if (!ConfirmOverwrite())
                {
                    ErrorMessage = string.Empty;
                    return;
                }

                try
                {
                    // The old file is removed before generation. If deletion fails, for example
                    // because the file is locked, the message is shown and the dialog stays open.
                    File.Delete(FullPath);
                }
                catch (Exception ex)
                {
                    ErrorMessage = "Cannot overwrite file:\n" + ex.Message;
                    return;
                }
            }

            // Generate the report
            string resultFilePath, errorMessage;
            // The service gets the name and folder rather than FullPath, and reports back the path
            // it actually wrote.
            var success = _bomReportService.GenerateBomReport(ReportName, OutputFolder, _revitDocument, out resultFilePath, out errorMessage);

            // "FILE_EXISTS" is a sentinel reply from the service. It is retried once only; a
            // second failure falls through to the failure branch below.
            if (!success && string.Equals(errorMessage, "FILE_EXISTS", StringComparison.Ordinal))
            {
                // Race: file appeared after check - ask user and retry if confirmed
                if (!ConfirmOverwrite())
                {
                    ErrorMessage = string.Empty;
                    return;
                }
                // Deletes the path computed here, not a path reported by the service.
                try { File.Delete(FullPath); } catch (Exception ex) { ErrorMessage = "Cannot overwrite file:\n" + ex.Message; return; }

                success = _bomReportService.GenerateBomReport(ReportName, OutputFolder, _revitDocument, out resultFilePath, out errorMessage);
            }

            if (success)
            {
                Confirmed = true;
                // FullPath is replaced with the service's path so callers read where the file
                // really went.
                FullPath = resultFilePath;
                ErrorMessage = string.Empty;
                RequestClose?.Invoke(true);
            }
            else
            {
                // If service indicated the model had no Belderen elements, show info before closing
                if (string.Equals(errorMessage, "No Belderen elements in scope", StringComparison.Ordinal))
                {
                    // This particular message gets an information box first. Both failure branches
                    // still close the dialog with false and keep the text in ErrorMessage.
                    MessageBox.Show(
                        errorMessage,
                        "BOM Report",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    Confirmed = false;
                    ErrorMessage = errorMessage;
                    RequestClose?.Invoke(false);
                }
                else
                {
                    // Any other failure closes silently, leaving the reason in ErrorMessage.
                    Confirmed = false;
                    ErrorMessage = errorMessage;
                    RequestClose?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Ask the user for confirmation to overwrite an existing file
        /// </summary>
        private bool ConfirmOverwrite()
        {
            var message = $"The file already exists:\n\n{FullPath}\n\nDo you want to overwrite it?";
            // With Button2 as the default, pressing Enter answers No, so a keystroke alone never
            // overwrites.
            var result = MessageBox.Show(message,
                                         "Overwrite file?",
                                         MessageBoxButtons.YesNo,
                                         MessageBoxIcon.Question,
                                         MessageBoxDefaultButton.Button2);

            return result == DialogResult.Yes;
        }

        /// <summary>
        /// Execute Cancel button
        /// </summary>
        private void ExecuteCancel()
        {
            // Cancel leaves ErrorMessage and FullPath as they were.
            Confirmed = false;
            RequestClose?.Invoke(false);
        }

        #endregion
    }
}
