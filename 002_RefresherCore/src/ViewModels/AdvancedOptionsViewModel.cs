/*
 * Backs the options screen. Fields are seeded from Helpers.Settings when an instance is built, and
 * most setters write the new value straight back, so changes persist without a separate save step.
 * The contact-method and refresh-mode flags act as radio groups: only a true assignment writes the
 * chosen option to storage. The proxy values and DeleteSleep live only in memory. Refresh times
 * are validated before they are stored. Photo reset and local caching consult the logged-in user
 * and show dialogs.
 */
using System;
using Acr.UserDialogs;
using static RefresherCore.Classes.CoreServices;
using RefresherCore.Commands;
using RefresherCore.Handlers;

namespace RefresherCore.ViewModels {
  public abstract class AdvancedOptionsViewModel : WorkerViewModel {
    private bool _useProxy;
    private string _proxyUrl;
    private int _deleteSleep;

    public RelayCommand SaveOptions { get; private set; }
    public RelayCommand Cancel { get; private set; }

    #region Thingies 

    /// <summary>
    /// Field initializers run before the constructor body, so each value below is read from storage
    /// once per instance, and later changes made elsewhere are not reflected. LoggedInUser must be
    /// non-null at construction because _localCaching reads its Donated value.
    /// </summary>
    private bool _deleteAdvert = Helpers.Settings.AutoDelete;
    private bool _email = Helpers.Settings.ContactPreference == Helpers.Settings.ContactPreferenceDefault;
    private bool _call = Helpers.Settings.ContactPreference == Helpers.Settings.ContactPreferenceCall;
    private bool _sms = Helpers.Settings.ContactPreference == Helpers.Settings.ContactPreferenceSms;
    private bool _localCaching = Helpers.Settings.UseLocalImages && LoginHandler.LoggedInUser.Donated >= 200;

    private int _proxyPort = 8080;
    private int _createSleep = Helpers.Settings.Pauze;
    private int _autoRefreshMinutes = Helpers.Settings.AutoRefreshMinutes;
    private string _autoRefreshTimes = Helpers.Settings.AutoRefreshTimes;
    private bool _useThreading = Helpers.Settings.UseThreadingForAdverts;
    private string _24hoursTimeFormatPattern = @"^(20|21|22|23|[01]d|d)(([:][0-5]d){1,2})$";

    private bool _automaticRefreshByMinutes =
      Helpers.Settings.AutoRefreshPreference == Helpers.Settings.RefreshByMinutes;

    private bool _automaticRefreshByTimes = Helpers.Settings.AutoRefreshPreference == Helpers.Settings.RefreshByTimes;

    public AdvancedOptionsViewModel() {
      DisplayName = "Instellingen";
      // ResetPhotos can execute only while a user is logged in and marked LoggedOn.
      // CurrentMainViewModel must be a MainViewModel here, since the as-cast otherwise yields null
      // and the GetCommand call fails.
      ResetPhotos = (MainViewModel.CurrentMainViewModel as MainViewModel).GetCommand(ResetPhotosExecute,
        param => LoginHandler.LoggedInUser != null && LoginHandler.LoggedInUser.LoggedOn);
    }

    private void ResetPhotosExecute(object obj) {
      ConfirmConfig config = new ConfirmConfig().UseYesNo();
      config.Title = "Foto's opruimen?";
      config.Message =
        "Weet je zeker dat je je lokale foto's wilt verwijderen? Bij de volgende keer omhoog plaatsen worden de foto's van marktplaats gehaald.";
      // Deletion happens only in this callback after the user answers, and DeletePhotos clears the
      // cache only on yes.
      config.OnConfirm = DeletePhotos;
      DialogService.HandleDialog(config);
    }

    private void DeletePhotos(bool doDelete) {
      if (doDelete) AdvertsHandler.CleanUpLocalCache();
    }

    public RelayCommand ResetPhotos { get; set; }

    #endregion 

    public bool UseProxy {
      get { return _useProxy; }
      set {
        _useProxy = value;
        OnPropertyChanged("UseProxy");
      }
    }

    public bool DeleteAdvert {
      get { return _deleteAdvert; }
      set {
        _deleteAdvert = value;
        OnPropertyChanged("DeleteAdvert");
        Helpers.Settings.AutoDelete = value;
      }
    }

    public bool Email {
      get { return _email; }
      set {
        _email = value;
        OnPropertyChanged("Email");
        if (value) Helpers.Settings.ContactPreference = Helpers.Settings.ContactPreferenceDefault;
      }
    }

    public bool Call {
      get { return _call; }
      set {
        _call = value;
        OnPropertyChanged("Call");
        if (value) Helpers.Settings.ContactPreference = Helpers.Settings.ContactPreferenceCall;
      }
    }

    public bool SMS {
      get { return _sms; }
      set {
        _sms = value;
        OnPropertyChanged("SMS");
        if (value) Helpers.Settings.ContactPreference = Helpers.Settings.ContactPreferenceSms;
      }
    }

    public bool LocalCaching {
      get { return _localCaching; }
      set {
        // Changing LocalCaching requires Donated of at least 200. Otherwise the field and the
        // setting stay unchanged and no property change is raised. The user instead sees a
        // two-second toast, or an information dialog on PC, before the donate window opens.
        if (LoginHandler.LoggedInUser.Donated >= 200) {
          _localCaching = value;
          Helpers.Settings.UseLocalImages = value;
          OnPropertyChanged("LocalCaching");
        }
        else {
          ToastConfig config = new ToastConfig("Dit is beschikbaar nadat je me een drankje hebt aangeboden ;-)");
          config.Duration = new TimeSpan(0, 0, 2);
          if (MainViewModel.CurrentMainViewModel.GetPlatform() == Platform.PC)
            DialogService.ShowInformationDialog(config.Message);
          else UserDialogs.Instance.Toast(config);
          MainViewModel.ShowDonateWindow(false);
        }
      }
    }

    public string  ProxyUrl
    {
      get { return _proxyUrl; }
      set {
	_proxyUrl = value;
        OnPropertyChanged("ProxyUrl");
      }
    }

    public int ProxyPort
    {
      get { return _proxyPort; }
      set {
	_proxyPort = value;
        OnPropertyChanged("ProxyPort");
      }
    }
    
    /// <summary>
    /// DeleteSleep is neither persisted nor announced. CreateSleep, AutoRefreshMinutes and
    /// UseThreading below are persisted but raise no change notification.
    /// </summary>
    public int  DeleteSleep
    {
      get { return _deleteSleep; }
      set {
	_deleteSleep = value;
      }
    }

    public int CreateSleep {
      get { return _createSleep; }
      set {
        _createSleep = value;
        Helpers.Settings.Pauze = value;
      }
    }

    public int AutoRefreshMinutes {
      get => _autoRefreshMinutes;
      set {
        _autoRefreshMinutes = value;
        Helpers.Settings.AutoRefreshMinutes = value;
      }
    }

    public string AutoRefreshTimes {
      get => _autoRefreshTimes;
      set {
        // Only a valid list is persisted, but the backing field takes the value either way, so the
        // edited text stays visible while storage keeps the last valid list. For example,
        // "8:00;13:00" is saved, while "8:00;25:00" is not and a dialog names "25:00".
        if (ValidTimeSetting(value)) {
          Helpers.Settings.AutoRefreshTimes = value;
        }

	_autoRefreshTimes = value;
      }
    }

    public bool UseThreading {
      get => _useThreading;
      set {
        Helpers.Settings.UseThreadingForAdverts = value;
        _useThreading = value;
      }
    }

    private bool ValidTimeSetting(string newTimeSetting) {
      if (string.IsNullOrEmpty(newTimeSetting)) {
        DialogService.ShowInformationDialog("Geen tijden invuld, vul in als bijv. 08:00;13:00;18:00");
        return false;
      }

      // Each segment between semicolons must pass on its own, so a trailing semicolon produces an
      // empty segment that fails. The first failing segment ends the loop after one dialog.
      var splittedTimeSetting = newTimeSetting.Split(';');
      foreach (var segment in splittedTimeSetting) {
        if (!IsValidTimeFormat(segment)) {
          DialogService.ShowInformationDialog($"De waarde {segment} is geen geldige tijd");
          return false;
        }
      }

      return true;
    }

    public bool IsValidTimeFormat(string input)
    {
      DateTime dt;
      // Accepts text that DateTime.TryParse reads under the current culture, that is shorter than
      // six characters, and that contains a colon. For example, "8:00" and "18:00" pass,
      // "18:00:00" fails on length, and "18" fails for lacking a colon.
      return DateTime.TryParse(input, out dt) && input.Length<6 && input.Contains(":");
    }

    public bool AutomaticRefreshByMinutes {
      get { return _automaticRefreshByMinutes; }
      set {
        _automaticRefreshByMinutes = value;
        OnPropertyChanged("AutomaticRefreshByMinutes");
        if (value) Helpers.Settings.AutoRefreshPreference = Helpers.Settings.RefreshByMinutes;
      }
    }

    public bool AutomaticRefreshByTimes {
      get { return _automaticRefreshByTimes; }
      set {
        _automaticRefreshByTimes = value;
        OnPropertyChanged("AutomaticRefreshByTimes");
        if (value) Helpers.Settings.AutoRefreshPreference = Helpers.Settings.RefreshByTimes;
      }
    }
  }
}
