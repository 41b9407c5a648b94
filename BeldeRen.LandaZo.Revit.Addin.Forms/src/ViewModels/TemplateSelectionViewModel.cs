/*
 * Drives a dialog that creates a project from a template: the user picks one of the templates
 * loaded for the given language and unit system, names the project and chooses an output folder.
 * Each change to the name or folder rebuilds FullPath and rechecks CanCreate, which also probes
 * the folder for write access. Create validates the template through the service, sets Confirmed
 * and raises RequestClose(true). Cancel clears Confirmed and raises RequestClose(false).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Forms.Command;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels
{
    public class TemplateSelectionViewModel : ViewModelBase
    {
        private readonly ITemplateService _templateService;
        private readonly string _language;
        /// <summary>
        /// Passed unchanged to the template query; null when not given.
        /// </summary>
        private readonly string _unitSystem;

        private IEnumerable<Template> _availableTemplates;
        private Template _selectedTemplate;
        private string _projectName;
        private string _outputFolder;
        private string _fullPath;
        private bool _confirmed;
        private string _errorMessage;

        private RelayCommand _createCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _browseCommand;

        /// <summary>
        /// Raised to tell the view to close, with true only after a successful Create.
        /// </summary>
        public event Action<bool> RequestClose;

        public TemplateSelectionViewModel(
            ITemplateService templateService,
            object revitApplication,
            string language = null,
            string unitSystem = null)
        {
            _templateService = templateService ?? throw new ArgumentNullException(nameof(templateService));
            _language = language;
            _unitSystem = unitSystem;

            // Commands are created before the defaults are set, because the ProjectName and
            // OutputFolder setters call CreateCommand.RaiseCanExecuteChanged, which would throw on
            // a null command.
            InitializeCommands();
            InitializeDefaultValues();
            // LoadTemplates is async void and is not awaited, so the template list and the first
            // selection arrive after construction.
            LoadTemplates();
        }

        public IEnumerable<Template> AvailableTemplates
        {
            get => _availableTemplates;
            private set
            {
                if (Equals(AvailableTemplates, value))
                    return;
                SetProperty(ref _availableTemplates, value);
            }
        }

        public Template SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (Equals(_selectedTemplate, value))
                    return;

                SetProperty(ref _selectedTemplate, value);
                // CanCreate depends on the template, so both the command state and any binding to
                // CanCreate are refreshed.
                CreateCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(CanCreate));
            }
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                if (string.Equals(_projectName, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _projectName, value);
                // FullPath is rebuilt before the command re-queries CanCreate.
                UpdateFullPath();
                CreateCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(CanCreate));
            }
        }

        public string OutputFolder
        {
            get => _outputFolder;
            set
            {
                if (string.Equals(_outputFolder, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _outputFolder, value);
                UpdateFullPath();
                CreateCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(CanCreate));
            }
        }

        public string FullPath
        {
            get => _fullPath;
            private set
            {
                if (string.Equals(_fullPath, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _fullPath, value);
            }
        }

        /// <summary>
        /// Evaluated fresh on every read. The checks short-circuit left to right, so the write
        /// probe, which creates and deletes a file in the folder, runs only when all earlier checks
        /// pass.
        /// </summary>
        public bool CanCreate =>
            SelectedTemplate != null &&
            !string.IsNullOrWhiteSpace(ProjectName) &&
            !string.IsNullOrWhiteSpace(OutputFolder) &&
            Directory.Exists(OutputFolder) &&
            HasWriteAccess(OutputFolder);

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

        public RelayCommand CreateCommand
        {
            get => _createCommand;
            private set
            {
                if (Equals(_createCommand, value))
                    return;
                _createCommand = value;
                OnPropertyChanged(nameof(CreateCommand));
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

        private void InitializeCommands()
        {
            // Create's CanExecute reads CanCreate, so every re-query can touch the file system.
            CreateCommand = new RelayCommand(ExecuteCreate, () => CanCreate);
            CancelCommand = new RelayCommand(ExecuteCancel, () => true);
            BrowseCommand = new RelayCommand(ExecuteBrowse, () => true);
        }

        private void InitializeDefaultValues()
        {
            ProjectName = "Belderen Project";
            // Personal resolves to the user's documents folder.
            OutputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Example: the name "Belderen Project" with a folder of C:\Docs gives C:\Docs\Belderen
        /// Project.rvt after the name is cleaned. A blank name or folder clears the path.
        /// </summary>
        private void UpdateFullPath()
        {
            if (!string.IsNullOrWhiteSpace(ProjectName) && !string.IsNullOrWhiteSpace(OutputFolder))
            {
                // Only the name is cleaned before the extension is added; the folder is used as
                // typed.
                var sanitized = FileNameHelper.SanitizeFileName(ProjectName) + ".rvt";
                FullPath = Path.Combine(OutputFolder, sanitized);
            }
            else
            {
                FullPath = string.Empty;
            }
        }

        private bool HasWriteAccess(string folderPath)
        {
            try
            {
                // A random name avoids clashing with an existing file, on which CreateNew would
                // throw.
                var testFile = Path.Combine(folderPath, Path.GetRandomFileName());
                // DeleteOnClose removes the file when the empty using block disposes the stream,
                // so a successful probe leaves nothing behind. Any exception, such as a missing
                // folder, denied access or a bad path, yields false.
                using (FileStream fs = new FileStream(testFile, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void ExecuteBrowse()
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "Select folder to save project";
                // The dialog opens at the current folder; cancelling it leaves OutputFolder
                // unchanged.
                folderDialog.SelectedPath = OutputFolder;
                folderDialog.ShowNewFolderButton = true;

                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    OutputFolder = folderDialog.SelectedPath;
                }
            }
        }

        private async void LoadTemplates()
        {
            try
            {
                // The token source is not cancelled anywhere here, so the query runs to
                // completion; the source is disposed after the await.
                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    var templates = await _templateService.GetAvailableTemplatesAsync(_language, _unitSystem, cts.Token);
                    // A null result becomes an empty list so that Any below never sees null.
                    AvailableTemplates = templates ?? new List<Template>();

                    if (AvailableTemplates.Any())
                    {
                        // Preselecting the first template can enable Create right away.
                        SelectedTemplate = AvailableTemplates.First();
                    }
                    else
                    {
                        ErrorMessage = "No templates are available for your current Revit version, language, and unit system configuration.";
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Failed to load templates: {ex.Message}";
                // After a failure the list is empty and SelectedTemplate stays null, so Create
                // stays disabled.
                AvailableTemplates = new List<Template>();
            }
        }

        private void ExecuteCreate()
        {
            // Checked again because the folder or its access may have changed since the command
            // was last enabled.
            if (!CanCreate)
                return;

            try
            {
                // If the service rejects the template, the dialog stays open and shows the
                // message.
                if (!_templateService.ValidateTemplate(SelectedTemplate))
                {
                    ErrorMessage = "Selected template is not valid or accessible.";
                    return;
                }

                // Confirmed is set before RequestClose so that a handler reading it sees true.
                Confirmed = true;
                ErrorMessage = string.Empty;
                RequestClose?.Invoke(true);
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Failed to validate template: {ex.Message}";
                // Exceptions from the template check and from RequestClose handlers both land here
                // and reset Confirmed.
                Confirmed = false;
            }
        }

        private void ExecuteCancel()
        {
            Confirmed = false;
            RequestClose?.Invoke(false);
        }
    }
}
