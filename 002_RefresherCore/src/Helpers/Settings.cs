/*
 * Wraps the cross-platform settings store in typed static properties, each pairing a fixed string
 * key with a default so that a read before any write returns the default. Getters call
 * GetValueOrDefault and setters call AddOrUpdateValue, so every write is persisted at once and
 * nothing is cached in this class. The view models read these values to seed their fields and
 * write back through the same properties. LastUsedVersion is the one getter that depends on other
 * state: it asks the current main view model for the platform to pick its default.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using RefresherCore.ViewModels;

namespace RefresherCore.Helpers {
  /// <summary>
  /// This is the Settings static class that can be used in your Core solution or in any
  /// of your client applications. All settings are laid out the same exact way with getters
  /// and setters. 
  /// </summary>
  public static class Settings {



    /// <summary>
    /// Expression-bodied, so each access fetches CrossSettings.Current again rather than holding a
    /// reference captured once.
    /// </summary>
    private static ISettings AppSettings => CrossSettings.Current;

    #region Setting Constants

    /// <summary>
    /// The key strings are the identifiers under which values are persisted; renaming one makes
    /// previously saved values unreachable, and the getter then falls back to its default.
    /// </summary>
    private const string SettingsKey = "preferences";
    private static readonly  string SettingsDefault = string.Empty;

    private const string UserNameKey = "username_key";
    private static readonly  string UserNameDefault =  string.Empty;
    
    private const string PasswordKey = "password_key";
    private static readonly  string PasswordDefault =  string.Empty;
    
    private const string AutoDeleteKey = "autodelete_key";
    private static readonly bool AutoDeleteDefault = true;

    private const string ContactPreferenceKey = "contactpreference_key";
    /// <summary>
    /// The contact preference is stored as one of these three strings; the default value doubles as
    /// the Email choice, so comparing against ContactPreferenceDefault is how the Email option is
    /// detected.
    /// </summary>
    public static readonly string ContactPreferenceDefault = "Email";
    public static readonly string ContactPreferenceSms = "SMS";
    public static readonly string ContactPreferenceCall = "Bellen";

    private const string LastUsedVersionKey = "lastvsedversion_key";
    private static readonly string LastUsedAndroidVersionDefault =  "1.0.0.2";
    private static readonly string LastUsedPCVersionDefault =  "1.0.0.34";

    private const string UseLocalImagesKey = "uselocalimages_key";
    private static readonly bool UseLocalImagesDefault =  true;

    private const string AcceptedUserAgreementKey = "accepteduseragreement_key";
    private static readonly bool AcceptedUserAgreementDefault =  false;

    #endregion

    private const string PauzeKey = "pauzeAdverts_key";
    private static readonly int PauzeDefault = 3;

    public static int Pauze {
      get {
        return AppSettings.GetValueOrDefault<int>(PauzeKey, PauzeDefault);
      }
      set {
        AppSettings.AddOrUpdateValue(PauzeKey, value);
      }
    }

    private const string AutoRefreshMinutesKey = "autoRefreshMinutes_key";
    private static readonly int AutoRefreshMinutesDefault = 120;

    private const string AutoRefreshTimesKey = "autoRefreshTimes_key";
    private static readonly string AutoRefreshTimesDefault = "8:00;13:00;18:00";

    private const string AutoRefreshPreferenceKey = "autoRefreshPreference_key";
    /// <summary>
    /// AutoRefreshPreference holds one of these two strings and returns RefreshByMinutes when
    /// nothing is stored, so a fresh install refreshes every AutoRefreshMinutes, which is 120 by
    /// default.
    /// </summary>
    public static readonly string RefreshByMinutes = "Minutes";
    public static readonly string RefreshByTimes = "Times";

    /// <summary>
    /// A semicolon-separated list of times; this setter stores whatever string it is given, so the
    /// format is checked before it is called, in AdvancedOptionsViewModel.AutoRefreshTimes.
    /// </summary>
    public static string AutoRefreshTimes {
      get { return AppSettings.GetValueOrDefault(AutoRefreshTimesKey, AutoRefreshTimesDefault); }
      set { AppSettings.AddOrUpdateValue(AutoRefreshTimesKey, value); }
    }

    public static int AutoRefreshMinutes {
      get { return AppSettings.GetValueOrDefault(AutoRefreshMinutesKey, AutoRefreshMinutesDefault); }
      set { AppSettings.AddOrUpdateValue(AutoRefreshMinutesKey, value); }
    }

    public static bool AcceptedUserAgreement {
      get { return AppSettings.GetValueOrDefault(AcceptedUserAgreementKey, AcceptedUserAgreementDefault); }
      set { AppSettings.AddOrUpdateValue(AcceptedUserAgreementKey, value); } 
    }

    private const string UseThreadingForAdvertsKey = "usethreadingforadverts_key";
    private static readonly bool UseThreadingForAdvertsDefault = false;

    public static bool UseThreadingForAdverts {
      get { return AppSettings.GetValueOrDefault(UseThreadingForAdvertsKey, UseThreadingForAdvertsDefault); }
      set { AppSettings.AddOrUpdateValue(UseThreadingForAdvertsKey, value); }
    }

    public static bool UseLocalImages {
      get { return AppSettings.GetValueOrDefault(UseLocalImagesKey, UseLocalImagesDefault); }
      set { AppSettings.AddOrUpdateValue(UseLocalImagesKey, value); }
    }

    public static bool AutoDelete {
      get { return AppSettings.GetValueOrDefault(AutoDeleteKey, AutoDeleteDefault); }
      set { AppSettings.AddOrUpdateValue(AutoDeleteKey, value); }
    }

    /// <summary>
    /// An opaque string under the key "preferences"; nothing here parses it, so callers own its
    /// format.
    /// </summary>
    public static string GeneralSettings {
      get { return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault); }
      set { AppSettings.AddOrUpdateValue(SettingsKey, value); }
    }

    public static string ContactPreference {
      get { return AppSettings.GetValueOrDefault(ContactPreferenceKey, ContactPreferenceDefault); }
      set { AppSettings.AddOrUpdateValue(ContactPreferenceKey, value); }
    }

    public static string AutoRefreshPreference {
      get { return AppSettings.GetValueOrDefault(AutoRefreshPreferenceKey, RefreshByMinutes); }
      set { AppSettings.AddOrUpdateValue(AutoRefreshPreferenceKey, value); }
    }
    
    public static string Password {
      get {
        return AppSettings.GetValueOrDefault(PasswordKey, PasswordDefault);
      }
      set {
        AppSettings.AddOrUpdateValue(PasswordKey, value);
      }
    }

    public static string UserName {
      get {
        return AppSettings.GetValueOrDefault(UserNameKey, UserNameDefault);
      }
      set {
        AppSettings.AddOrUpdateValue(UserNameKey, value);
      }
    }

    public static string LastUsedVersion {
      get {
	// The default differs by platform: Android gets LastUsedAndroidVersionDefault and every other
	// platform gets the PC default. MainViewModel.CurrentMainViewModel must already be set when
	// this getter runs, because it is dereferenced before the store is read.
	string defaultVersion = LastUsedPCVersionDefault;
	if(MainViewModel.CurrentMainViewModel.GetPlatform() == Platform.Android) defaultVersion = LastUsedAndroidVersionDefault;

        return AppSettings.GetValueOrDefault(LastUsedVersionKey, defaultVersion);
      }
      set {
        AppSettings.AddOrUpdateValue(LastUsedVersionKey, value);
      }
    }
    }
  }
