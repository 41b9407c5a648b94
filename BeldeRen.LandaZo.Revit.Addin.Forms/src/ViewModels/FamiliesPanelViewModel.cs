using System;

using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Forms.Command;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.IO;
using BeldeRen.LandaZo.Revit.Addin.Forms.Helpers;
using System.Windows;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels
{
  internal class FamiliesPanelViewModel : ViewModelBase
  {
    private readonly string _unitSystem;
    private readonly string _language;
    private UnitSystem _currentUnitSystemData;
    private UserProfile _profile;
    private readonly IUserAuthenticationService _authService;
    private readonly IAddinService _addinService;
    private IFamilyDownloadService _familyDownloadService;
    private IFamilyPlacementService _familyPlacementService;
    private readonly ITypesService _typesService;
    private string _selectedEndType;
    private string _selectedMaterial;
    private string _selectedGauge;
    private bool _hasFamilyItems;
    private bool _isDownloading;
    private bool _isUpdatingFamilies;
    private string _downloadMessage;
    private bool _shouldShowDownloadButton;
    private bool _isRestoringSelections;
    private FamilyItemViewModel _selectedFamilyItem;
    private System.Windows.UIElement _host;
    private string _searchText;
    private string _searchTextNorm;
    private ICollectionView _view;
    private DispatcherTimer _debounceTimer;
    private bool _isUpdateFamiliesEnabled;

    internal System.Windows.UIElement Host { get => _host; set { if (object.Equals(_host, value)) return; _host = value; OnPropertyChanged(nameof(Host)); } }
    public FamilyItemViewModel SelectedFamilyItem
    {
      get => _selectedFamilyItem;
      set
      {
        if (!Equals(_selectedFamilyItem, value))
        {
          // Every tile's IsSelected flag is reset before the new one is marked, so at most one
          // tile appears selected.
          CleanFamilyItemsSelection();
          if (value != null)
            value.IsSelected = true;
          SetProperty(ref _selectedFamilyItem, value);
        }
      }
    }
    
    public string SelectedEndType
    {
      get => _selectedEndType;
      set
      {
        // The ordinal equality check ends the chain of refresh, save and cache reload when the
        // value has not changed; without it, any setter reached again in the chain would run
        // again.
        if (string.Equals(_selectedEndType, value, StringComparison.Ordinal)) return;
        SetProperty(ref _selectedEndType, value);
        OnPropertyChanged(nameof(SelectedEndType));
        RefreshMaterials();
        SafeClearPreviousPlacementState();
        DownloadCommand?.RaiseCanExecuteChanged();
        if (!_isRestoringSelections)
        {
          // The profile stores the display name in the current language, not the code;
          // CanRestorePreviousSelections only accepts it again if it is present in EndTypes.
          _profile.LastEndType = value;
          SaveProfile(SaveMode.LocalOnly);
          // Verificar persistencia y actualizar estado de descargas (sin cambiar estado de botones)
          CheckAndRestoreCachedFamilies();
          UpdateDownloadVisibilityState();
        }
        else
        {
          // Durante restauración de selecciones, solo actualizar estado de botones sin persistencia
          UpdateDownloadVisibilityState();
        }
      }
    }

    public string SelectedMaterial
    {
      get => _selectedMaterial;
      set
      {
        if (string.Equals(_selectedMaterial, value, StringComparison.Ordinal)) return;
        SetProperty(ref _selectedMaterial, value);
        OnPropertyChanged(nameof(SelectedMaterial));
        RefreshGauges();
        SafeClearPreviousPlacementState();
        DownloadCommand?.RaiseCanExecuteChanged();
        if (!_isRestoringSelections)
        {
          _profile.LastMaterial = value;
          SaveProfile(SaveMode.LocalOnly);
          // Verificar persistencia y actualizar estado de descargas (sin cambiar estado de botones)
          CheckAndRestoreCachedFamilies();
          UpdateDownloadVisibilityState();
        }
        else
        {
          // Durante restauración de selecciones, solo actualizar estado de botones sin persistencia
          UpdateDownloadVisibilityState();
        }
      }
    }

    public string SelectedGauge
    {
      get => _selectedGauge;
      set
      {
        if (string.Equals(_selectedGauge, value, StringComparison.Ordinal)) return;
        SetProperty(ref _selectedGauge, value);
        OnPropertyChanged(nameof(SelectedGauge));
        DownloadCommand?.RaiseCanExecuteChanged();
        SafeClearPreviousPlacementState();
        if (!_isRestoringSelections)
        {
          _profile.LastGauge = value;
          SaveProfile(SaveMode.LocalOnly);
          // Verificar persistencia y actualizar estado de descargas (sin cambiar estado de botones)
          CheckAndRestoreCachedFamilies();
          UpdateDownloadVisibilityState();
        }
        else
        {
          // Durante restauración de selecciones, solo actualizar estado de botones sin persistencia
          UpdateDownloadVisibilityState();
        }
      }
    }

    /// <summary>
    /// Gauges exist only in the Imperial unit system; in Metric the gauge list stays empty and
    /// CanDownloadFamilies does not require a gauge.
    /// </summary>
    public bool IsGaugeVisible => _unitSystem.Equals("Imperial", StringComparison.OrdinalIgnoreCase);
    public ObservableCollection<string> AvailableCategories => _availableCategories;
    public ObservableCollection<string> SelectedCategories => _selectedCategories;
    public ObservableCollection<string> TempSelectedCategories => _tempSelectedCategories;

    public bool HasFamilyItems
    {
      get => _hasFamilyItems;
      set { if (_hasFamilyItems == value) return; SetProperty(ref _hasFamilyItems, value); OnPropertyChanged(nameof(ShowDownloadSection)); OnPropertyChanged(nameof(HasData)); }
    }

    public bool HasData => HasFamilyItems;

    public bool IsDownloading
    {
      get => _isDownloading;
      set
      {
        if (_isDownloading == value) return;
        SetProperty(ref _isDownloading, value);
        // Forzar reevaluación del estado de los comandos
        DownloadCommand?.RaiseCanExecuteChanged();
        UpdateFamiliesCommand?.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(CanUpdateFamilies));
      }
    }

    public bool IsUpdatingFamilies
    {
      get => _isUpdatingFamilies;
      set
      {
        if (_isUpdatingFamilies == value) return;
        SetProperty(ref _isUpdatingFamilies, value);
        UpdateFamiliesCommand?.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(CanUpdateFamilies));
      }
    }

    public bool CanUpdateFamilies => IsUpdateFamiliesEnabled && !IsUpdatingFamilies && !IsDownloading;

    public string DownloadMessage
    {
      get => _downloadMessage;
      set { if (string.Equals(_downloadMessage, value, StringComparison.Ordinal)) return; SetProperty(ref _downloadMessage, value); }
    }

    // Propiedad dedicada que indica si debe mostrarse el botón de Download
    public bool ShouldShowDownloadButton
    {
      get => _shouldShowDownloadButton;
      private set
      {
        if (_shouldShowDownloadButton == value) return;
        SetProperty(ref _shouldShowDownloadButton, value);
        OnPropertyChanged(nameof(ShowDownloadSection));
      }
    }

    public string SearchText
    {
      get => _searchText;
      set
      {
        if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
        SetProperty(ref _searchText, value);
        _searchTextNorm = Normalize(_searchText);
        _searchTokens = Tokenize(_searchTextNorm);
        DebouncedRefresh();
      }
    }

    public bool ShowDownloadSection => !HasFamilyItems && ShouldShowDownloadButton;

    public bool IsUpdateFamiliesEnabled
    {
      get => _isUpdateFamiliesEnabled;
      set
      {
        if (_isUpdateFamiliesEnabled == value) return;
        _isUpdateFamiliesEnabled = value;
        OnPropertyChanged(nameof(CanUpdateFamilies));
        OnPropertyChanged(nameof(IsUpdateFamiliesEnabled));
        // Forzar reevaluación del comando para que IsEnabled se encienda automáticamente
        UpdateFamiliesCommand?.RaiseCanExecuteChanged();
      }
    }

    public ObservableCollection<string> EndTypes { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> Materials { get; } = new ObservableCollection<string>();
    public ObservableCollection<string> Gauges { get; } = new ObservableCollection<string>();
    // Fuente y filtrado con CollectionView
    private readonly List<FamilyItemViewModel> _allItems = new();
    public ObservableCollection<FamilyItemViewModel> FamilyItems { get; } = new ObservableCollection<FamilyItemViewModel>();
    private readonly ObservableCollection<string> _availableCategories = new();
    private readonly ObservableCollection<string> _selectedCategories = new();
    private readonly ObservableCollection<string> _tempSelectedCategories = new();
    private List<string> _searchTokens = new();

    // Helper para normalizar texto
    private static string Normalize(string value)
    {
      if (string.IsNullOrWhiteSpace(value)) return string.Empty;
      var lower = value.ToLowerInvariant();
      // Line breaks and whitespace runs turn into one space, so "Round\r\n  Cap" becomes "round
      // cap".
      var collapsed = Regex.Replace(lower, "\\n|\\r|\\s+", " ");
      return collapsed.Trim();
    }
    private static List<string> Tokenize(string text)
    {
      if (string.IsNullOrWhiteSpace(text)) return new List<string>();
      // Tokens are runs of a-z and 0-9 only, so "90° elbow-6in" becomes the tokens "90", "elbow"
      // and "6in"; accented letters act as separators.
      return Regex.Split(text, @"[^a-z0-9]+").Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
    }
    private static bool ContainsAll(string haystack, List<string> tokens)
    {
      // An empty token list matches everything. An empty haystack fails any non-empty token list.
      if (tokens == null || tokens.Count == 0) return true;
      if (string.IsNullOrEmpty(haystack)) return false;
      var hs = haystack.ToLowerInvariant();
      foreach (var tok in tokens)
      {
        if (string.IsNullOrEmpty(tok)) continue;
        if (!hs.Contains(tok.ToLowerInvariant())) return false;
      }
      return true;
    }

    // Commands
    public RelayCommand DownloadCommand { get; }
    public ICommand PlaceFamilyCommand { get; }
    public RelayCommand UpdateFamiliesCommand { get; }

    public FamiliesPanelViewModel( UserProfile profile, IUserAuthenticationService authService, IAddinService addinService, IFamilyDownloadService familyDownloadService = null,
      IFamilyPlacementService familyPlacementService = null, ITypesService typesService = null)
    {
      _profile = profile ?? throw new ArgumentNullException(nameof(profile));
      _authService = authService ?? throw new ArgumentNullException(nameof(authService));
      _addinService = addinService;
      _familyDownloadService = familyDownloadService ?? throw new ArgumentNullException(nameof(familyDownloadService));
      _familyPlacementService = familyPlacementService ?? throw new ArgumentNullException(nameof(familyPlacementService));
      _typesService = typesService ?? throw new ArgumentNullException(nameof(typesService));

      _unitSystem = _profile.UnitSystem;
      _language = _profile.Language;

      DownloadCommand = new RelayCommand(async () => await DownloadFamiliesAsync(), CanDownloadFamilies);
      // Placement is allowed only while items are loaded; the item itself may be null, and in that
      // case ExecutePlaceFamily returns without doing anything.
      PlaceFamilyCommand = new AsyncGenericRelayCommand<FamilyItemViewModel>(ExecutePlaceFamily, _ => HasFamilyItems);
      UpdateFamiliesCommand = new RelayCommand(ExecuteUpdateFamilies, () => CanUpdateFamilies);
      

      // Inicializar datos desde la API de forma asíncrona
      var _ = InitializeTypesDataAsync();

      // Inicializar filtros de búsqueda
      _view = CollectionViewSource.GetDefaultView(FamilyItems);
      if (_view != null)
      {
        // The filter is set on the default view of FamilyItems, which is the same view the UI
        // binds to, so the filter applies to what is shown.
        _view.Filter = FilterPredicate;
      }
      _selectedCategories.CollectionChanged += OnSelectedCategoriesChanged;

      // Inicializar categorías temporales
      foreach (var category in _selectedCategories)
      {
        _tempSelectedCategories.Add(category);
      }

    }

    public void ApplyCategorySelectionChange(object change)
    {
      if (change is Tuple<string, bool> tuple)
      {
        string category = tuple.Item1;
        bool isSelected = tuple.Item2;

        // Nothing is added twice, and removing a category that is not present does nothing; any
        // payload other than Tuple<string,bool> is ignored.
        if (isSelected)
        {
          if (!_tempSelectedCategories.Contains(category))
            _tempSelectedCategories.Add(category);
        }
        else
        {
          if (_tempSelectedCategories.Contains(category))
            _tempSelectedCategories.Remove(category);
        }
      }
    }

    public void ApplyFilters()
    {
      // Applying filters cancels any placement in progress, the same way a selection change does.
      _familyPlacementService.ClearAnyPreviousPlacementState();

      // The pending choices become live only here; clearing and re-adding triggers one view
      // refresh per change through OnSelectedCategoriesChanged.
      _selectedCategories.Clear();
      foreach (var category in _tempSelectedCategories)
      {
        _selectedCategories.Add(category);
      }

      OnPropertyChanged(nameof(SelectedCategories));
      RefreshView();
    }

    private async Task InitializeTypesDataAsync()
    {
      try
      {
        TypesApiResponse typesResponse = await _typesService.GetTypesAsync();

        if (typesResponse == null || typesResponse.UnitSystems == null) return;

        // Almacenar la unidad del sistema completa para acceder a todos los datos
        _currentUnitSystemData = typesResponse.UnitSystems.FirstOrDefault(us => us.Code.Equals(_unitSystem, StringComparison.OrdinalIgnoreCase));

        if (_currentUnitSystemData != null)
        {
          RefreshEndTypes();
          // Restaurar datos desde el perfil después de que los EndTypes estén cargados
          RestorePreviousSelections();
          UpdateDownloadVisibilityState();
        }
      }
      catch (Exception ex)
      {
        // Los datos se pueden cargar manualmente más tarde
        DownloadMessage = $"Error loading types: {ex.Message}";
      }
    }

    /// <summary>
    /// Lookup order is the profile language, then English, then the first entry. The selection
    /// setters and CreateComboSelectionFromUI match combo items back to data by comparing this same
    /// result, so two entries that resolve to the same text cannot be told apart.
    /// </summary>
    private string GetUiValue(List<UiName> uiNames)
    {
      if (uiNames == null || uiNames.Count == 0) return string.Empty;

      var exactMatch = uiNames.FirstOrDefault(un => un.Language.Equals(_language, StringComparison.OrdinalIgnoreCase));
      if (exactMatch != null) return exactMatch.Value;

      var englishMatch = uiNames.FirstOrDefault(un => un.Language.Equals("English", StringComparison.OrdinalIgnoreCase));
      if (englishMatch != null) return englishMatch.Value;

      return uiNames.First().Value;
    }

    private void RefreshEndTypes()
    {
      EndTypes.Clear();

      if (_currentUnitSystemData == null || _currentUnitSystemData.EndTypes == null) return;

      foreach (var endType in _currentUnitSystemData.EndTypes)
      {
        var displayName = GetUiValue(endType.UiNames);
        if (!string.IsNullOrEmpty(displayName))
        {
          EndTypes.Add(displayName);
        }
      }
    }

    private void RefreshMaterials()
    {
      Materials.Clear();
      if (string.IsNullOrEmpty(SelectedEndType)) return;

      if (_currentUnitSystemData == null || _currentUnitSystemData.EndTypes == null) return;

      var selectedEndType = _currentUnitSystemData.EndTypes.FirstOrDefault(et => GetUiValue(et.UiNames) == SelectedEndType);

      if (selectedEndType == null || selectedEndType.Materials == null) return;

      foreach (var material in selectedEndType.Materials)
      {
        var displayName = GetUiValue(material.UiNames);
        if (!string.IsNullOrEmpty(displayName))
        {
          Materials.Add(displayName);
        }
      }

      // Si no se están restaurando selecciones, seleccionar el primero automáticamente
      if (!_isRestoringSelections)
      {
        if (Materials.Any())
        {
          SelectedMaterial = Materials.First();
        }
      }
    }

    private void RefreshGauges()
    {
      Gauges.Clear();

      if (!IsGaugeVisible) return;
      if (string.IsNullOrEmpty(SelectedEndType) || string.IsNullOrEmpty(SelectedMaterial)) return;

      // Obtener los gauges directamente desde la unidad del sistema actual
      if (_currentUnitSystemData == null || _currentUnitSystemData.Gauges == null) return;

      foreach (var gauge in _currentUnitSystemData.Gauges)
      {
        var displayName = GetUiValue(gauge.UiNames);
        if (!string.IsNullOrEmpty(displayName))
        {
          Gauges.Add(displayName);
        }
      }

      // Seleccionar el primero salvo durante una restauración con Gauge ya definido
      if (IsGaugeVisible && Gauges.Any() && (!_isRestoringSelections || string.IsNullOrEmpty(SelectedGauge)))
      {
        SelectedGauge = Gauges.First();
      }
      else if (IsGaugeVisible && !Gauges.Any())
      {
        // If there are no gauges, the gauge is cleared to null so CanDownloadFamilies, which needs
        // a gauge outside Metric, turns false.
        SelectedGauge = null;
      }
    }

    /// <summary>
    /// This is async void, so callers continue before the save finishes; two quick selection
    /// changes can start overlapping saves of the same profile object.
    /// </summary>
    private async void SaveProfile(SaveMode saveMode = SaveMode.LocalOnly)
    {
      try
      {
        await _authService.SaveUserProfileAsync(_profile, saveMode);
      }
      catch (Exception)
      {
        // No es crítico que falle el guardado del perfil
      }
    }

    private void RestorePreviousSelections()
    {
      try
      {
        if (CanRestorePreviousSelections())
        {
          RestoreFromProfile();
        }
        else
        {
          SetDefaultSelections();
        }
      }
      catch (Exception)
      {
        // Ignorar errores de restauración
      }
    }

    private bool CanRestorePreviousSelections()
    {
      return !string.IsNullOrEmpty(_profile.LastEndType) && EndTypes.Contains(_profile.LastEndType);
    }

    private void RestoreFromProfile()
    {
      // While this flag is true, the selection setters skip saving the profile and the cache
      // check, and RefreshMaterials does not auto-select; the finally block always clears it, even
      // if a setter throws.
      _isRestoringSelections = true;
      try
      {
        // Restaurar EndType
        SelectedEndType = _profile.LastEndType;
        // The SelectedEndType setter has already refreshed materials; this second call rebuilds
        // the same list so the CanRestoreMaterial check below sees the materials for the restored
        // end type.
        RefreshMaterials();

        // Restaurar Material si está disponible
        if (CanRestoreMaterial())
        {
          SelectedMaterial = _profile.LastMaterial;
          RefreshGauges();

          // Restaurar Gauge si está disponible (solo para unidades imperiales)
          if (CanRestoreGauge())
          {
            SelectedGauge = _profile.LastGauge;
          }
        }
        else
        {
          // Si el material no está disponible, refrescar gauges de todos modos
          RefreshGauges();
        }
      }
      finally
      {
        _isRestoringSelections = false;
      }
    }

    private bool CanRestoreMaterial()
    {
      return !string.IsNullOrEmpty(_profile.LastMaterial) && Materials.Contains(_profile.LastMaterial);
    }

    private bool CanRestoreGauge()
    {
      return IsGaugeVisible && !string.IsNullOrEmpty(_profile.LastGauge) && Gauges.Contains(_profile.LastGauge);
    }

    private void SetDefaultSelections()
    {
      // Seleccionar el primer End Type por defecto si no hay datos previos
      SetDefaultEndType();
      SetDefaultMaterial();
      SetDefaultGauge();
    }

    private void SetDefaultEndType()
    {
      if (EndTypes.Any())
      {
        SelectedEndType = EndTypes.First();
      }
    }

    private void SetDefaultMaterial()
    {
      if (Materials.Any())
      {
        SelectedMaterial = Materials.First();
      }
    }

    private void SetDefaultGauge()
    {
      if (IsGaugeVisible && Gauges.Any())
      {
        SelectedGauge = Gauges.First();
      }
    }

    /// <summary>
    /// Descarga/actualiza la selección actual y repinta la lista.
    /// </summary>
    private async Task DownloadFamiliesAsync(bool forceUpdate = false,bool silent = false)
    {
      try
      {
        IsDownloading = true;
        DownloadMessage = forceUpdate ? "Updating families..." : "Loading families...";
        

        var selection = CreateComboSelectionFromUI();

        DownloadMessage = string.Empty; // Clear the message before starting the download

        // A failed scan leaves this null, and the code below then falls back to the images in the
        // local folder.
        System.Collections.ObjectModel.ReadOnlyCollection<DisplayableFamilyItem> displayableFamilyItems = null;

        try
        {
          // Escanear familias disponibles y generar la lista de items
          displayableFamilyItems = await _familyDownloadService.ScanAvailableFamilies(selection, forceUpdate, silent);
        }
        catch
        {
          // Silenciar; la UI seguirá mostrando lo existente
        }

        // Pintar en la UI: si obtuvimos items nuevos, usarlos; de lo contrario intentar cache/local
        FamilyItems.Clear();
        _allItems.Clear();
        _availableCategories.Clear();

        if (displayableFamilyItems != null && displayableFamilyItems.Count > 0)
        {
          foreach (var it in displayableFamilyItems)
          {
            var vm = FamilyItemViewModel.FromDisplayable(it);
            _allItems.Add(vm);
            if (!string.IsNullOrWhiteSpace(vm.Category) && !_availableCategories.Contains(vm.Category))
              _availableCategories.Add(vm.Category);
          }

          foreach (var viewmodelitem in _allItems)
            FamilyItems.Add(viewmodelitem);

          SortAvailableCategories();
        }

        if(FamilyItems.Count==0)
        {
          // For this fallback, tiles are built from *.png files in the selection's folder; these
          // tiles are added to FamilyItems but not to _allItems or the categories.
          var folder = _familyDownloadService.GetFamilyFolderPath(selection);
          PopulateTilesFromImages(folder);
          OnPropertyChanged(nameof(FamilyItems));
        }

        HasFamilyItems = FamilyItems.Count > 0;
        OnPropertyChanged(nameof(HasFamilyItems));
        DownloadMessage =  HasFamilyItems ? string.Empty : "No families found for this selection.";

        // Después de cargar exitosamente las familias, sincronizar categorías con las familias cargadas
        if (HasFamilyItems && FamilyItems.Count > 0)
        {
          UpdateDownloadVisibilityState();
          RestoreCategoriesFromLoadedFamilies();
        }
      }
      catch (Exception ex)
      {
        // IsDownloading is reset in finally even on error, which enables the commands again.
        DownloadMessage = $"Error scanning families: {ex.Message}";
      }
      finally
      {
        IsDownloading = false;
      }
    }

    private void SortAvailableCategories()
    {
      var sortedCategories = _availableCategories.OrderBy(c => c).ToList();
      _availableCategories.Clear();
      foreach (var category in sortedCategories)
      {
        _availableCategories.Add(category);
      }
    }

    private void OnSelectedCategoriesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      RefreshView();
    }

    private void ClearFilters()
    {
      _selectedCategories.Clear();
      _tempSelectedCategories.Clear();
      _searchText = string.Empty;
      _searchTextNorm = string.Empty;
      _searchTokens.Clear();
      OnPropertyChanged(nameof(SearchText));

      // Restaurar categorías disponibles cuando se limpian los filtros
      // Solo si hay familias cargadas
      if (HasFamilyItems && FamilyItems.Count > 0)
      {
        RestoreCategoriesFromLoadedFamilies();
      }

      RefreshView();
    }

    private bool FilterPredicate(object obj)
    {
      if (obj is not FamilyItemViewModel vm) return false;
      // An empty category selection means no filter on category; an item with no category is
      // hidden as soon as any category is selected.
      bool catOk = _selectedCategories.Count == 0 || _selectedCategories.Contains(vm.Category);
      // When the text has only separators, for example "---", there are no tokens and textOk is
      // false, so every item is hidden and not shown.
      bool textOk = string.IsNullOrWhiteSpace(_searchText) || (_searchTokens != null && _searchTokens.Count > 0 && ContainsAll(vm.DisplayNameNorm, _searchTokens));
      return catOk && textOk;
    }
    /// <summary>
    /// Each keystroke stops and restarts one shared timer, so the view refreshes once 200 ms after
    /// the last change and not on every character.
    /// </summary>
    private void DebouncedRefresh(int delayMs = 200)
    {
      if (_debounceTimer == null)
      {
        _debounceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(delayMs) };
        // The Tick handler stops the timer before refreshing, so it fires once per burst of
        // typing.
        _debounceTimer.Tick += (s, e) => { _debounceTimer.Stop(); RefreshView(); };
      }
      else
      {
        _debounceTimer.Interval = TimeSpan.FromMilliseconds(delayMs);
      }
      _debounceTimer.Stop();
      _debounceTimer.Start();
    }

    /// <summary>
    /// ICollectionView.Refresh must run on the dispatcher thread that owns the view, so calls from
    /// other threads are marshalled there with Invoke.
    /// </summary>
    private void RefreshView()
    {
      if (_view == null) return;
      Dispatcher disp = null;
      try
      {
        disp = System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
      }
      catch { }
      // If no dispatcher can be found, the refresh runs on the current thread.
      if (disp == null) { _view.Refresh(); return; }
      if (disp.CheckAccess())
      {
        _view.Refresh();
      }
      else
      {
        disp.Invoke(() => _view.Refresh());
      }
    }

    private bool CanDownloadFamilies()
    {
      // This rule differs from IsGaugeVisible: any unit system that is not "Metric" needs a gauge,
      // even one that is not "Imperial".
      return !IsDownloading &&
             !string.IsNullOrEmpty(SelectedEndType) &&
             !string.IsNullOrEmpty(SelectedMaterial) &&
             (_unitSystem.Equals("Metric", StringComparison.OrdinalIgnoreCase) || !string.IsNullOrEmpty(SelectedGauge));
    }

    private async Task ExecutePlaceFamily(FamilyItemViewModel item)
    {
      if (item == null) return;

      _familyPlacementService.ClearAnyPreviousPlacementState();

      var displayableItem = item.Unwrap();
      if (displayableItem == null) return;

      // Pedir al adaptador que cargue y arranque el placement
      var task = await _addinService.RunInsideAddinContext(() =>
        _familyPlacementService.LoadFamilyAndStartPlacement(
            _profile,
            new ComboSelection(SelectedEndType, SelectedMaterial, SelectedGauge, _unitSystem, _language),
            displayableItem));

      if (task != null)
      {
        // The item stays highlighted only while placement runs, then the selection is cleared.
        SelectedFamilyItem = item;
        await task;
        SelectedFamilyItem = null;
      }
    }

    private string GetFamilyDisplayName(string fileName)
    {
      string displayName = fileName;

      // Only this exact prefix is removed, with a case-sensitive match; every hyphen then becomes
      // a space, so "HVAC_Dust-Collection_Belderen_Round-Cap" gives "Round Cap".
      if (displayName.StartsWith("HVAC_Dust-Collection_Belderen_"))
      {
        displayName = displayName.Substring("HVAC_Dust-Collection_Belderen_".Length);
      }

      displayName = displayName.Replace("-", " ");
      return displayName;
    }

    private void PopulateTilesFromImages(string folder)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return;
        var imageFilesFound = Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories);

        foreach (var filePath in imageFilesFound)
        {
          var fileNameOnly = Path.GetFileNameWithoutExtension(filePath);
          var possibleRfaPath = Path.Combine(Path.GetDirectoryName(filePath), fileNameOnly + ".rfa");

          // Deducir categoría a partir del nombre de carpeta más próxima, si existe
          string category = TryExtractCategoryFromPath(filePath);
          // An image placed directly in the folder is still assigned the folder's name; "General"
          // is used only when that name is empty or "." or "..".
          if (string.IsNullOrWhiteSpace(category)) category = "General";

          // Crear ViewModel local desde imagen y archivo
          var vm = new FamilyItemViewModel(
            familyDisplayName: GetFamilyDisplayName(fileNameOnly),
            filePath: File.Exists(possibleRfaPath) ? possibleRfaPath : fileNameOnly,
            imageSource: ImageHelper.LoadImageFromPath(filePath),
            category: category,
            displayableFamilyItem: null);

          FamilyItems.Add(vm);
        }
      }
      catch { }
    }

    private string TryExtractCategoryFromPath(string filePath)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(filePath)) return string.Empty;
        var dir = Path.GetDirectoryName(filePath);
        if (string.IsNullOrWhiteSpace(dir)) return string.Empty;
        var last = Path.GetFileName(dir);
        if (string.IsNullOrWhiteSpace(last) || last.Equals(".", StringComparison.OrdinalIgnoreCase) || last.Equals("..", StringComparison.OrdinalIgnoreCase))
          return string.Empty;
        return last;
      }
      catch { return string.Empty; }
    }

    /// <summary>
    /// Determina si se debe mostrar el estado "Download" basado en la persistencia y nuevas versiones
    /// </summary>
    private void UpdateDownloadVisibilityState()
    {
      // The task is discarded on purpose; each call starts its own check, and when several
      // selection changes fire in a row the checks can finish in any order, so a check whose
      // selection is no longer the current one leaves the state alone.
      _ = UpdateDownloadVisibilityStateAsync();
    }
    private async Task UpdateDownloadVisibilityStateAsync()
    {
      try
      {
        if (_familyDownloadService == null)
        {
          ShouldShowDownloadButton = true;
          IsUpdateFamiliesEnabled = false;
          return;
        }

        if (string.IsNullOrWhiteSpace(SelectedEndType) || string.IsNullOrWhiteSpace(SelectedMaterial) || string.IsNullOrWhiteSpace(_unitSystem))
        {
          ShouldShowDownloadButton = true;
          IsUpdateFamiliesEnabled = false;
          return;
        }

        var selection = CreateComboSelectionFromUI();

        bool alreadyScanned = _familyDownloadService.AreFamiliesLoaded(selection);
        bool hasNewVersion = false;

        if (alreadyScanned)
        {
          try
          {
            hasNewVersion = await _familyDownloadService.IsNewVersionAvailableAsync(selection);
          }
          catch (Exception)
          {
            hasNewVersion = false;
          }

          if (CreateComboSelectionFromUI().GetSelectionKey() != selection.GetSelectionKey()) return;
        }

        ShouldShowDownloadButton = !alreadyScanned;
        IsUpdateFamiliesEnabled = hasNewVersion;

        if (alreadyScanned && FamilyItems.Count == 0)
        {
          var cached = _familyDownloadService.GetCachedFamilies(selection);
          if (cached != null && cached.Count > 0)
          {
            RestoreFamiliesFromCache(cached);
          }
          else
          {
            
            // The returned task is discarded, so exceptions it throws outside its own try block
            // are not observed here.
            DownloadFamiliesAsync(silent: true); // fire and forget
          }
        }
      }
      catch (Exception)
      {
        ShouldShowDownloadButton = true;
        IsUpdateFamiliesEnabled = false;
      }
    }

    /// <summary>
    /// Verifica automáticamente si existe una carpeta cacheada para la selección actual y la restaura
    /// </summary>
    private void CheckAndRestoreCachedFamilies()
    {
      // Asegurar que no haya filtros activos para ver todas las familias nuevas
      ClearFilters();

      // No buscar automáticamente si no hay TODAS las selecciones necesarias
      // IMPORTANTE: No restaurar ni mostrar datos manuales cuando falta alguna selección
      if (string.IsNullOrEmpty(SelectedEndType) || string.IsNullOrEmpty(SelectedMaterial))
      {
        FamilyItems.Clear();
        _allItems.Clear();
        _availableCategories.Clear();
        HasFamilyItems = false;
        OnPropertyChanged(nameof(FamilyItems));
        OnPropertyChanged(nameof(AvailableCategories));
        OnPropertyChanged(nameof(HasFamilyItems));
        return;
      }

      // Si IsGaugeVisible es true, también validar que SelectedGauge no esté vacío
      if (IsGaugeVisible && string.IsNullOrEmpty(SelectedGauge))
      {
        // Si no hay gauge seleccionado, intentar seleccionar el primero disponible
        if (Gauges.Any())
        {
          SelectedGauge = Gauges.First();
        }
        else
        {
          // Si no hay gauges disponibles, no buscar
          FamilyItems.Clear();
          _allItems.Clear();
          _availableCategories.Clear();
          HasFamilyItems = false;
          OnPropertyChanged(nameof(FamilyItems));
          OnPropertyChanged(nameof(HasFamilyItems));
          OnPropertyChanged(nameof(AvailableCategories));
          return;
        }
      }

      // Verificar que este combo específico esté efectivamente cacheado
      // y esté completo antes de restaurar
      var selection = CreateComboSelectionFromUI();

      if (_familyDownloadService.AreFamiliesLoaded(selection))
      {
        var cachedFamilies = _familyDownloadService.GetCachedFamilies(selection);
        if (cachedFamilies != null && cachedFamilies.Count > 0)
        {
          RestoreFamiliesFromCache(cachedFamilies);
        }
        else
        {
          DownloadFamiliesAsync(silent: true);
        }
      }
      else
      {
        // Limpiar cache corrupto si lo hay
        _familyDownloadService.ClearCorruptedCache(selection);

        // Si no hay familias cacheadas para este combo, limpiar la lista
        FamilyItems.Clear();
        _allItems.Clear();
        _availableCategories.Clear();
        HasFamilyItems = false;
        OnPropertyChanged(nameof(FamilyItems));
        OnPropertyChanged(nameof(HasFamilyItems));
        OnPropertyChanged(nameof(AvailableCategories));
      }
    }

    /// <summary>
    /// Sincroniza las categorías disponibles con las familias actualmente cargadas
    /// </summary>
    private void RestoreCategoriesFromLoadedFamilies()
    {
      try
      {
        // Obtener categorías únicas de las familias cargadas actualmente
        var currentLoadedCategories = FamilyItems
            .Where(f => !string.IsNullOrWhiteSpace(f.Category))
            .Select(f => f.Category)
            .Distinct()
            .OrderBy(c => c)
            .ToList();

        // Verificar si las categorías han cambiado comparando elemento por elemento
        if (!AreCategoriesEqual(_availableCategories, currentLoadedCategories))
        {
          // Actualizar _availableCategories con las categorías actuales
          _availableCategories.Clear();
          foreach (var category in currentLoadedCategories)
          {
            _availableCategories.Add(category);
          }

          // Notificar que las categorías disponibles han cambiado
          OnPropertyChanged(nameof(AvailableCategories));
        }

        // Limpiar filtros de categorías si alguna categoría seleccionada ya no existe
        // Esto es importante cuando cambia la selección y las categorías cambian
        bool hasInvalidCategories = false;
        foreach (var selectedCat in _selectedCategories)
        {
          // If any selected category is missing from the new families, every category filter is
          // cleared, including the pending temp selection.
          if (!currentLoadedCategories.Contains(selectedCat))
          {
            hasInvalidCategories = true;
            break;
          }
        }

        // Si hay filtros seleccionados que ya no existen, limpiar todo
        if (hasInvalidCategories)
        {
          _selectedCategories.Clear();
          _tempSelectedCategories.Clear();
          OnPropertyChanged(nameof(SelectedCategories));
          OnPropertyChanged(nameof(TempSelectedCategories));
        }
      }
      catch (Exception)
      {
        // Ignorar errores de sincronización
      }
    }

    /// <summary>
    /// Compara dos listas de categorías elemento por elemento
    /// </summary>
    private bool AreCategoriesEqual(ObservableCollection<string> current, List<string> newCategories)
    {
      // Ordinal, position-by-position comparison.
      if (current.Count != newCategories.Count)
        return false;

      for (int i = 0; i < current.Count; i++)
      {
        if (current[i] != newCategories[i])
          return false;
      }

      return true;
    }

    private void RestoreFamiliesFromCache(System.Collections.ObjectModel.ReadOnlyCollection<DisplayableFamilyItem> cachedFamilies)
    {
      // Restaurar familias únicas solo con FamilyItems
      FamilyItems.Clear();
      _allItems.Clear();
      _availableCategories.Clear();

      foreach (var it in cachedFamilies)
      {
        var vm = FamilyItemViewModel.FromDisplayable(it);
        _allItems.Add(vm);
        if (!string.IsNullOrWhiteSpace(vm.Category) && !_availableCategories.Contains(vm.Category))
          _availableCategories.Add(vm.Category);
      }

      foreach (var item in _allItems)
        FamilyItems.Add(item);

      SortAvailableCategories();
      HasFamilyItems = FamilyItems.Count > 0;
      OnPropertyChanged(nameof(FamilyItems));
      OnPropertyChanged(nameof(HasFamilyItems));
      OnPropertyChanged(nameof(AvailableCategories));

      // Después de restaurar las familias, sincronizar las categorías disponibles
      // con las categorías de las familias cargadas
      RestoreCategoriesFromLoadedFamilies();
    }

    /// <summary>
    /// Crea ComboSelection con Value+Code desde la selección actual del usuario
    /// </summary>
    private ComboSelection CreateComboSelectionFromUI()
    {
      // Without loaded type data, the display names themselves go in place of codes, so the
      // selection may not match entries that were cached by code.
      if (_currentUnitSystemData == null)
      {
        // Fallback a valores simples si no hay datos cargados
        return new ComboSelection(SelectedEndType, SelectedMaterial, SelectedGauge, _unitSystem, _language);
      }

      // Encontrar los códigos correspondientes a los valores mostrados
      var selectedEndType = _currentUnitSystemData.EndTypes?.FirstOrDefault(et => GetUiValue(et.UiNames) == SelectedEndType);
      if (selectedEndType == null)
      {
        return new ComboSelection(SelectedEndType, SelectedMaterial, SelectedGauge, _unitSystem, _language);
      }
      var selectedMaterial = selectedEndType.Materials?.FirstOrDefault(m => GetUiValue(m.UiNames) == SelectedMaterial);
      // Gauges are looked up across the whole unit system and not per end type, the same list
      // RefreshGauges shows.
      var selectedGauge = _currentUnitSystemData.Gauges?.FirstOrDefault(g => GetUiValue(g.UiNames) == SelectedGauge);

      // The end type is sent as its code, while the material and gauge fall back to their display
      // names when no code matches; for example, a gauge with no matching UiName is sent as its
      // visible text.
      return new ComboSelection(
          endType: selectedEndType.Code,
          material: selectedMaterial?.Code ?? SelectedMaterial,
          gauge: selectedGauge?.Code ?? SelectedGauge,
          unitSystem: _unitSystem,
          language: _language
      );
    }

    /// <summary>
    /// This is async void because RelayCommand takes an Action; an exception escaping the try would
    /// go to the dispatcher, but DownloadFamiliesAsync catches its own errors.
    /// </summary>
    private async void ExecuteUpdateFamilies()
    {
      try
      {
        IsUpdatingFamilies = true;
        // Passing true forces an update instead of a plain load; the finally block clears
        // IsUpdatingFamilies even when the download throws, so the command becomes available
        // again.
        await DownloadFamiliesAsync(true);
      }
      finally
      {
        IsUpdatingFamilies = false;
      }
    }

    private void CleanFamilyItemsSelection()
    {
      if (FamilyItems != null)
      {
        foreach (var familyItem in FamilyItems)
        {
          familyItem.IsSelected = false;
        }
      }
    }

    private void SafeClearPreviousPlacementState()
    {
      // Host is only assigned from outside, so every selection change made before it is set throws
      // a NullReferenceException here.
      Host.Focus();
      _familyPlacementService.ClearAnyPreviousPlacementState();
    }

  }
}
