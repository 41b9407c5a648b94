/*
 * Backs a registration form: it holds the profile fields, validates them on each edit and saves
 * them through the user authentication service. The constructor builds SaveCommand and fills
 * country, unit system and language from the default country. It then loads the country list and
 * any stored profile through LoadExistingDataAsync. Setting SelectedCountryId looks up that
 * country's unit system and language in Countries, so the list must be loaded before the lookup
 * yields real values. Edits to the required fields and the privacy checkbox rerun ValidateForm,
 * which sets IsFormValid and with it whether SaveCommand can run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Forms.Command;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged itself rather than deriving from ViewModelBase, so it
    /// raises only PropertyChanged and never PropertyChanging.
    /// </summary>
    public class RegistrationViewModel : INotifyPropertyChanged
    {
        private readonly IUserAuthenticationService _userAuthenticationService;
        private readonly ICountryService _countryService;

        // Form properties
        private string _username;
        private string _email;
        private string _company;
        private int _selectedCountryId;
        private string _unitSystemText;
        private string _languageText;
        private bool _acceptPrivacyPolicy;
        private bool _anonymous;

        // UI state
        private bool _isFormValid;
        private bool _isSaving;
        private string _errorMessage;

        /// <summary>
        /// Profile found when loading; its UserId is copied into the profile that ExecuteSave
        /// sends. It stays null when no stored profile exists.
        /// </summary>
        private UserProfile _existingProfile;
        private ICommand _saveCommand;

        public RegistrationViewModel(
            IUserAuthenticationService userAuthenticationService,
            ICountryService countryService)
        {
            _userAuthenticationService = userAuthenticationService ?? throw new ArgumentNullException(nameof(userAuthenticationService));
            _countryService = countryService ?? throw new ArgumentNullException(nameof(countryService));
            // InitializeViewModel is async void and is not awaited, so the constructor returns
            // before the default country and stored profile arrive; bound fields fill in later
            // through change events.
            InitializeViewModel();
        }

        /// <summary>
        /// ValidateForm checks these rules by hand; nothing in this class reads the attributes.
        /// </summary>
        [Required(ErrorMessage = "Username is required")]
        public string Username
        {
            get => _username;
            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal))
                    return;

                _username = value;
                OnPropertyChanged(nameof(Username));
                // Every edit to a required field reruns the full validation, not just this field's
                // rule.
                ValidateForm();
            }
        }

        [Required(ErrorMessage = "Email is required")]
        [EmailAddress(ErrorMessage = "Invalid email format")]
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;

                _email = value;
                OnPropertyChanged(nameof(Email));
                ValidateForm();
            }
        }

        [Required(ErrorMessage = "Company is required")]
        public string Company
        {
            get => _company;
            set
            {
                if (string.Equals(_company, value, StringComparison.Ordinal))
                    return;

                _company = value;
                OnPropertyChanged(nameof(Company));
                ValidateForm();
            }
        }

        public int SelectedCountryId
        {
            get => _selectedCountryId;
            set
            {
                if (_selectedCountryId == value)
                    return;

                _selectedCountryId = value;
                OnPropertyChanged(nameof(SelectedCountryId));
                // The unit system and language are refreshed from Countries before validating. A
                // country id not in the list falls back to Metric and English.
                UpdateUnitSystemAndLanguage(value);
                ValidateForm();
            }
        }

        public string UnitSystemText
        {
            get => _unitSystemText;
            set
            {
                if (string.Equals(_unitSystemText, value, StringComparison.Ordinal))
                    return;

                _unitSystemText = value;
                OnPropertyChanged(nameof(UnitSystemText));
            }
        }

        public string LanguageText
        {
            get => _languageText;
            set
            {
                if (string.Equals(_languageText, value, StringComparison.Ordinal))
                    return;

                _languageText = value;
                OnPropertyChanged(nameof(LanguageText));
            }
        }

        public bool AcceptPrivacyPolicy
        {
            get => _acceptPrivacyPolicy;
            set
            {
                if (_acceptPrivacyPolicy == value)
                    return;

                _acceptPrivacyPolicy = value;
                OnPropertyChanged(nameof(AcceptPrivacyPolicy));
                ValidateForm();
            }
        }

        public bool Anonymous
        {
            get => _anonymous;
            set
            {
                if (_anonymous == value)
                    return;

                _anonymous = value;
                // Saved with the profile but not part of validation, so toggling it never changes
                // IsFormValid.
                OnPropertyChanged(nameof(Anonymous));
            }
        }

        public bool IsFormValid
        {
            get => _isFormValid;
            set
            {
                if (_isFormValid == value)
                    return;

                _isFormValid = value;
                // Raising CanExecuteChanged makes the bound control query CanExecuteSave again.
                // The cast requires SaveCommand to already hold the RelayCommand created in
                // InitializeViewModel; if it were still null, the call would throw.
                OnPropertyChanged(nameof(IsFormValid));
                ((RelayCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                if (_isSaving == value)
                    return;

                _isSaving = value;
                // IsSaving also gates SaveCommand, so the command is disabled while a save is in
                // progress.
                OnPropertyChanged(nameof(IsSaving));
                ((RelayCommand)SaveCommand).RaiseCanExecuteChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                    return;

                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        private List<CountryInfo> _countries = new List<CountryInfo>();
        public List<CountryInfo> Countries
        {
            get => _countries;
            private set
            {
                // Compares list references, so assigning any new list instance raises the event
                // even if its contents are equal.
                if (Equals(Countries, value))
                    return;

                _countries = value;
                OnPropertyChanged(nameof(Countries));
            }
        }

        public ICommand SaveCommand
        {
            get => _saveCommand;
            private set
            {
                if (Equals(_saveCommand, value))
                    return;
                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Loads the country list first so that UpdateUnitSystemAndLanguage can find the chosen
        /// country; a failure is shown in ErrorMessage and the form keeps whatever values it
        /// already had.
        /// </summary>
        public async Task LoadExistingDataAsync()
        {
            try
            {
                // Countries is loaded first so the SelectedCountryId setter below finds the chosen
                // country in the list.
                var countries = await _countryService.GetCachedCountriesAsync();
                Countries = countries.ToList();

                var existingProfile = await _userAuthenticationService.LoadAndValidateUserProfileAsync();
                // The stored values go through the setters, so each one raises its change event
                // and revalidates. The unit system and language come from the country list, not
                // from the stored profile.
                if (existingProfile != null)
                {
                    Username = existingProfile.Username;
                    Email = existingProfile.Email;
                    Company = existingProfile.Company;
                    SelectedCountryId = existingProfile.CountryId;
                    Anonymous = existingProfile.Anonymous;
                    UpdateUnitSystemAndLanguage(existingProfile.CountryId);
                    // Remembered so that ExecuteSave can reuse its UserId.
                    _existingProfile = existingProfile;
                }
                else
                {
                    // When no profile is stored, the form starts from the service's default
                    // country if there is one. Otherwise the country stays as InitializeViewModel
                    // left it.
                    var defaultCountry = await _countryService.GetDefaultCountryAsync();
                    if (defaultCountry != null)
                    {
                        SelectedCountryId = defaultCountry.Id;
                        UpdateUnitSystemAndLanguage(defaultCountry.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any of the service calls ends up here, and fields set before the
                // failure keep their values.
                ErrorMessage = $"Failed to load registration data: {ex.Message}";
            }
        }

        private async void InitializeViewModel()
        {
            // Must run before any setter that reaches IsFormValid or IsSaving, because those cast
            // SaveCommand and call RaiseCanExecuteChanged on it.
            SaveCommand = new RelayCommand(ExecuteSave, CanExecuteSave);

            // Writes the fields directly and raises the change events by hand, so the setter side
            // effects (unit lookup and validation) are skipped while the country list is still
            // empty. Without a default country the fields stay empty.
            CountryInfo defaultCountry = null;
            try
            {
                defaultCountry = await _countryService.GetDefaultCountryAsync();
            }
            catch (Exception)
            {
                // LoadExistingDataAsync below loads the countries again and reports the failure.
            }
            // Id 0 is used when no default country was returned or the lookup threw.
            _selectedCountryId = defaultCountry?.Id ?? 0;
            _unitSystemText = defaultCountry?.UnitSystem;
            _languageText = defaultCountry?.Language;
            OnPropertyChanged(nameof(SelectedCountryId));
            OnPropertyChanged(nameof(UnitSystemText));
            OnPropertyChanged(nameof(LanguageText));

            _existingProfile = null;
            await LoadExistingDataAsync();
            // Runs validation at the end, which also covers the path where none of the validating
            // setters ran. With empty fields and the policy unchecked, IsFormValid stays false.
            ValidateForm();
        }

        private bool CanExecuteSave()
        {
            return IsFormValid && !IsSaving;
        }

        private async void ExecuteSave(object parameter)
        {
            // The view passes its Window as the command parameter; with any other parameter the
            // command does nothing at all.
            if (parameter is Window window)
            {
                try
                {
                    IsSaving = true;
                    ErrorMessage = string.Empty;

                    // The unit system and language are taken from the form's current text, which
                    // follows the selected country.
                    var userProfile = new UserProfile
                    {
                        Username = Username,
                        Email = Email,
                        Company = Company,
                        CountryId = SelectedCountryId,
                        UnitSystem = UnitSystemText,
                        Language = LanguageText,
                        Anonymous = Anonymous,
                        LastModifiedDate = DateTime.UtcNow
                    };

                    if (_existingProfile != null)
                        userProfile.UserId = _existingProfile.UserId;

                    // A rejection comes back in the result rather than as an exception. When
                    // IsValid is true, the dialog closes with DialogResult true so its caller sees
                    // success.
                    var validationResult = await _userAuthenticationService.SaveUserProfileAsync(
                        userProfile,
                        Core.Enums.SaveMode.ApiAndLocal);

                    if (validationResult.IsValid)
                    {
                        window.DialogResult = true;
                        window.Close();
                    }
                    else
                    {
                        // Falls back to a generic message when the service supplies none.
                        ErrorMessage = validationResult.Message ?? "Registration failed. Please try again.";
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = $"Unexpected error: {ex.Message}";
                }
                finally
                {
                    // Runs after success, rejection or exception, so the command is enabled again
                    // in every case.
                    IsSaving = false;
                }
            }
        }

        private void ValidateForm()
        {
            var errors = new List<string>();

            // Whitespace-only values count as missing.
            if (string.IsNullOrWhiteSpace(Username))
                errors.Add("Username is required");

            if (string.IsNullOrWhiteSpace(Email))
                errors.Add("Email is required");
            else if (!IsValidEmail(Email))
                errors.Add("Invalid email format");

            if (string.IsNullOrWhiteSpace(Company))
                errors.Add("Company is required");

            if (!AcceptPrivacyPolicy)
                errors.Add("You must accept the privacy policy");

            // Only whether any message was added matters here; the texts themselves are not shown
            // anywhere.
            IsFormValid = !errors.Any();
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private void UpdateUnitSystemAndLanguage(int countryId)
        {
            // The null-conditional guards against a null list; if ids repeat, the first match
            // wins.
            var country = Countries?.FirstOrDefault(c => c.Id == countryId);
            if (country != null)
            {
                UnitSystemText = country.UnitSystem;
                LanguageText = country.Language;
            }
            else
            {
                // Used whenever the id is not in the list, including while the list is still
                // empty.
                UnitSystemText = "Metric";
                LanguageText = "English";
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
