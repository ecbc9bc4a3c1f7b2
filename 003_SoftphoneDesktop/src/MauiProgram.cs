/*
 * Sets up the Mac desktop softphone's MAUI app. First it adds handler mappings so pickers open as
 * alert menus instead of a wheel, and so entries and pickers have no border. Next it loads an
 * embedded JSON settings file into configuration and creates the local SQLite database folder.
 * Then it registers the app's services, typed HTTP clients, Mac platform services, pages and view
 * models with the dependency container. Last it adds debug and remote logging and builds the app.
 * The container serves all of these only after Build; registrations made after Build have no
 * effect.
 */
using System;
using System.IO;
using System.Reflection;
using CoreGraphics;
using Microsoft.EntityFrameworkCore; // AddDbContextFactory / UseSqlite
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Softphone.Shared.Data;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Codecs;
using Softphone.Shared.Services.Crm;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.Services.Rtp;
using Softphone.Shared.Services.Sip;
using UIKit;

namespace Softphone.Desktop;

public static class MauiProgram
{
  /// <summary>
  /// Registration order matters in two places. When one type is registered more than once, a single
  /// resolve returns the last registration. Handler mappings appended to the same mapper run in the
  /// order they were appended.
  /// </summary>
  public static MauiApp CreateMauiApp()
  {
    MauiAppBuilder builder = MauiApp.CreateBuilder();
    builder.UseMauiApp<App>().ConfigureFonts(fonts =>
    {
      fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
      fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
    }).ConfigureMauiHandlers(delegate (IMauiHandlersCollection handlers)
    {
      // Turns a picker into a tap-to-open alert menu. Clearing the text field's input view and
      // tint stops the keyboard or wheel and the caret from showing. A tap gesture then builds a
      // menu from the current items each time it fires, so item changes made after setup still
      // appear.
      PickerHandler.Mapper.AppendToMapping("MacMenuStyle", delegate (IPickerHandler handler, IPicker view)
      {
        if (handler.PlatformView is UITextField textView)
        {
          textView.InputView = new UIView(CGRect.Empty);
          textView.InputAccessoryView = null;
          textView.TintColor = UIColor.Clear;
          _ = textView.GestureRecognizers;
          textView.UserInteractionEnabled = true;
          UITapGestureRecognizer gesture = new UITapGestureRecognizer(() =>
          {
            Picker picker = view as Picker;
            // A picker with no items, or with a null item list, opens nothing on tap.
            if (picker != null && picker.ItemsSource != null && picker.ItemsSource.Count != 0)
            {
              // When the picker has no title, the menu heading falls back to "Select".
              UIAlertController menu = UIAlertController.Create(picker.Title ?? "Select", null, UIAlertControllerStyle.Alert);
              for (int i = 0; i < picker.ItemsSource.Count; i++)
              {
                // C# for loops share one loop variable across iterations, so each menu action
                // captures its own copy. Without the copy, every action would set the index to the
                // final value of i.
                int index = i;
                // The item's ToString text is the default label. If the display binding path names
                // a property on the item, that property's value replaces it. For example, path
                // "Name" on an item whose Name is "Front desk" shows "Front desk". A null property
                // value keeps the ToString text. A dotted path matches no single property, so it
                // also keeps that text.
                string itemText = picker.ItemsSource[i]?.ToString() ?? "";
                if (picker.ItemDisplayBinding is Binding binding && !string.IsNullOrEmpty(binding.Path))
                {
                  PropertyInfo prop = picker.ItemsSource[i]?.GetType().GetProperty(binding.Path);
                  if (prop != null)
                  {
                    itemText = prop.GetValue(picker.ItemsSource[i])?.ToString() ?? itemText;
                  }
                }
                menu.AddAction(UIAlertAction.Create(itemText, UIAlertActionStyle.Default, delegate
                {
                  picker.SelectedIndex = index;
                }));
              }
              // When a popover presenter is available, it is anchored to the picker's text field
              // so the menu points at the control that was tapped.
              if (menu.PopoverPresentationController != null)
              {
                menu.PopoverPresentationController.SourceView = textView;
                menu.PopoverPresentationController.SourceRect = textView.Bounds;
              }
              // Walks up to the topmost presented controller, because a view controller that is
              // already presenting another cannot present the menu. If no key window or root
              // exists, the tap does nothing.
              UIViewController root = UIApplication.SharedApplication.KeyWindow?.RootViewController;
              while (root?.PresentedViewController != null)
              {
                root = root.PresentedViewController;
              }
              if (root != null)
              {
                root.PresentViewController(menu, true, null);
              }
            }
          });
          textView.AddGestureRecognizer(gesture);
        }
      });
      // If the picker's input view is still a wheel picker, it is swapped for an empty view so no
      // wheel slides up when the field gains focus.
      PickerHandler.Mapper.AppendToMapping("MacKillPickerView", delegate (IPickerHandler handler, IPicker view)
      {
        UITextField nativeView = handler.PlatformView;
        if (nativeView != null && nativeView.InputView is UIPickerView)
        {
          nativeView.InputView = new UIView(CGRect.Empty);
          nativeView.InputAccessoryView = null;
        }
      });
      // Applies to every Entry in the app. It removes the native border and background so the XAML
      // styling alone decides the look.
      EntryHandler.Mapper.AppendToMapping("NoBorder", delegate (IEntryHandler handler, IEntry view)
      {
        UITextField nativeView = handler.PlatformView;
        if (nativeView != null)
        {
          nativeView.BorderStyle = UITextBorderStyle.None;
          nativeView.BackgroundColor = UIColor.Clear;
        }
      });
      // Does the same for every Picker, on the same text field that the menu mapping above uses.
      PickerHandler.Mapper.AppendToMapping("NoBorder", delegate (IPickerHandler handler, IPicker view)
      {
        UITextField nativeView = handler.PlatformView;
        if (nativeView != null)
        {
          nativeView.BorderStyle = UITextBorderStyle.None;
          nativeView.BackgroundColor = UIColor.Clear;
        }
      });
    });
    // Load app settings
    var assembly = Assembly.GetExecutingAssembly();
    var builderConfiguration = new ConfigurationBuilder();
    // The resource name must match the embedded resource's logical name exactly. When the stream
    // is null, configuration stays empty and every setting read below takes its fallback.
    var stream = assembly.GetManifestResourceStream("Softphone.Desktop.appsettings.json");
    if (stream != null)
    {
      builderConfiguration.AddJsonStream(stream);
    }
    var configuration = builderConfiguration.Build();
    // Merging into the builder's configuration is what lets services that resolve IConfiguration
    // see the embedded settings.
    builder.Configuration.AddConfiguration(configuration);
    builder.Services.AddHttpClient();

    // Register unified codec registry
    builder.Services.AddCodecRegistry();

    // The database sits in a subfolder of local application data. CreateDirectory does nothing if
    // the folder exists, and SQLite needs the folder to exist before it can create the file.
    var appDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeaconSoftphone");
    Directory.CreateDirectory(appDataDir);
    var dbPath = Path.Combine(appDataDir, "hostedvoice.db");

    // A context factory lets singleton services create short-lived contexts on demand instead of
    // holding one scoped context.
    builder.Services.AddDbContextFactory<LocalDbContext>(options =>
        options.UseSqlite($"Data Source={dbPath}"));
    builder.Services.AddSingleton<IDbInitializationService, DbInitializationService>();

    builder.Services.AddSingleton<ISyncService, SyncService>();

    // Register services
    builder.Services.AddSingleton<IStorageService, PreferencesStorageService>();

    // A single resolve of IStorageService returns the Mac storage service registered later, not
    // this one.
    builder.Services.AddSingleton<IApiService, StubApiService>();

    builder.Services.AddSingleton<ITokenManager, TokenManager>();

    // Register browser service for opening URLs
    builder.Services.AddSingleton<IBrowserService, Softphone.Mobile.Core.Services.BrowserService>();
    builder.Services.AddSingleton<ICrmService, CrmService>();
    builder.Services.AddSingleton<ThemeService>();

    // Register ApiClient with typed HttpClient
    builder.Services.AddHttpClient<IApiClient, ApiClient>(client =>
    {
      client.DefaultRequestHeaders.Add("User-Agent", "Beacon Softphone Desktop/1.0");
      client.Timeout = TimeSpan.FromSeconds(30);
    });

    // Register CallHistoryApiService with typed HttpClient and authentication.
    // BaseAddress is read from appsettings ("ApiSettings:BaseUrl").
    builder.Services.AddHttpClient<ICallHistoryApiService, Softphone.Mobile.Core.Services.CallHistoryApiService>((serviceProvider, client) =>
    {
      var config  = serviceProvider.GetRequiredService<IConfiguration>();
      var baseUrl = config["ApiSettings:BaseUrl"] ?? "https://partners.landavia.com";
      client.BaseAddress = new Uri(baseUrl);
      client.DefaultRequestHeaders.Add("User-Agent", "Beacon Softphone Desktop/1.0");
      client.Timeout = TimeSpan.FromSeconds(30);
    })
    .AddHttpMessageHandler(sp => new Softphone.Mobile.Core.Services.AuthenticationDelegatingHandler(
            sp.GetRequiredService<ITokenManager>(),
            sp.GetService<ILoggerFactory>()?.CreateLogger<Softphone.Mobile.Core.Services.AuthenticationDelegatingHandler>()
        ));

    builder.Services.AddSingleton<ISipAccountService, SipAccountService>();
    builder.Services.AddSingleton<ICallStateService, CallStateService>();
    builder.Services.AddSingleton<IVoicemailService, VoicemailService>();
    builder.Services.AddSingleton<IDirectoryService, DirectoryService>();
    builder.Services.AddSingleton<ISharedAddressBookService, SharedAddressBookService>();
    builder.Services.AddSingleton<MediaPlaybackService>();
    builder.Services.AddSingleton<WssSipConnectionPool>();

    // Register ICE server provider for WebRTC NAT traversal
    builder.Services.AddSingleton<IceServerProvider>();

    // TURN credential requests get a 5 second timeout. This is shorter than the 30 seconds used by
    // the other clients, so a slow credential service fails fast instead of holding up call setup.
    builder.Services.AddHttpClient<ITurnCredentialService, TurnCredentialService>(
        (serviceProvider, client) =>
        {
            var cfg     = serviceProvider.GetRequiredService<IConfiguration>();
            var baseUrl = cfg["SoftphoneApi:BaseUrl"]
                       ?? cfg["ApiSettings:BaseUrl"]
                       ?? "https://partners.landavia.com";
            client.BaseAddress = new Uri(baseUrl);
            client.DefaultRequestHeaders.Add("User-Agent", "Softphone.Desktop/1.0");
            client.Timeout = TimeSpan.FromSeconds(5);
        });

    // Base URL resolution: first non-empty value wins.
    //   1. SoftphoneApi:BaseUrl
    //   2. ApiSettings:BaseUrl
    builder.Services.AddHttpClient<ISipDomainLookupService, SipDomainLookupService>(
        (serviceProvider, client) =>
        {
            var cfg     = serviceProvider.GetRequiredService<IConfiguration>();
            var baseUrl = cfg["SoftphoneApi:BaseUrl"]
                       ?? cfg["ApiSettings:BaseUrl"]
                       ?? "https://partners.landavia.com";
            client.BaseAddress = new Uri(baseUrl);
            client.DefaultRequestHeaders.Add("User-Agent", "Softphone.Desktop/1.0");
            client.Timeout = TimeSpan.FromSeconds(5);
        });

    // Built by a factory because the provider takes a plain base URL string that the container
    // cannot supply. It uses only ApiSettings:BaseUrl, not the SoftphoneApi key. Its logger is
    // optional.
    builder.Services.AddSingleton<Softphone.Shared.Services.Auth.IPortalHostProvider>(sp =>
        new Softphone.Shared.Services.Auth.PortalHostProvider(
            sp.GetRequiredService<ISipAccountService>(),
            sp.GetRequiredService<ISipDomainLookupService>(),
            sp.GetRequiredService<IStorageService>(),
            sp.GetRequiredService<IConfiguration>()["ApiSettings:BaseUrl"] ?? "https://partners.landavia.com",
            sp.GetService<Microsoft.Extensions.Logging.ILogger<Softphone.Shared.Services.Auth.PortalHostProvider>>()));

    // Sign-in redirects go through the Mac platform's web authenticator.
    builder.Services.AddSingleton<
        Softphone.Shared.Services.Auth.IOAuthRedirectHandler,
        Softphone.Desktop.Platforms.MacCatalyst.Services.WebAuthenticatorOAuthRedirectHandler>();
    builder.Services.AddSingleton<Softphone.Shared.Services.Auth.OidcTokenStore>();
    builder.Services.AddSingleton<Softphone.Shared.Services.Auth.IUserAuthService,
        Softphone.Shared.Services.Auth.UserAuthService>();
    // Delegating handlers used with AddHttpMessageHandler must be transient, because the client
    // factory builds a new handler chain each time it rotates handlers.
    builder.Services.AddTransient<Softphone.Shared.Services.Auth.UserAuthMessageHandler>();

    // Console API calls pass through the user auth handler before they are sent. No base address
    // is set in this configuration.
    builder.Services.AddHttpClient<
            Softphone.Shared.Services.OperatorConsole.IConsoleApiClient,
            Softphone.Shared.Services.OperatorConsole.ConsoleApiClient>(client =>
        {
            client.DefaultRequestHeaders.Add("User-Agent", "Beacon Softphone Desktop/1.0");
            client.Timeout = TimeSpan.FromSeconds(30);
        })
        .AddHttpMessageHandler<Softphone.Shared.Services.Auth.UserAuthMessageHandler>();
    builder.Services.AddSingleton<
        Softphone.Shared.Services.OperatorConsole.IConsoleRealtimeService,
        Softphone.Shared.Services.OperatorConsole.ConsoleRealtimeService>();
    builder.Services.AddSingleton<
        Softphone.Shared.Services.OperatorConsole.ConsoleStateCoordinator>();
    builder.Services.AddSingleton<
        Softphone.Shared.Services.OperatorConsole.IConsolePanelLayoutStore,
        Softphone.Shared.Services.OperatorConsole.ConsolePanelLayoutStore>();
    builder.Services.AddSingleton<
        Softphone.Shared.Services.OperatorConsole.MonitorSessionCoordinator>();
    builder.Services.AddSingleton<Softphone.Shared.ViewModels.OperatorConsole.ConsoleViewModel>();
    // The console page is a singleton, so its state survives navigation away and back.
    builder.Services.AddSingleton<Softphone.Desktop.Views.ConsolePage>();

    // Register SipService
    builder.Services.AddSingleton<SipService>();
    // SipService mutes the microphone of its calls; CallLifecycleService takes it as the mute controller.
    builder.Services.AddSingleton<IAudioMuteController>(sp => sp.GetRequiredService<SipService>());

    // Register RemoteLogService
    builder.Services.AddSingleton<global::Softphone.Shared.Services.RemoteLogService>();

    // Register ContactsService
    builder.Services.AddSingleton<global::Softphone.Shared.Services.ContactsService>();

    // CallLifecycleService receives SipService through the IAudioMuteController registration
    // above.
    builder.Services.AddSingleton<CallLifecycleService>();

    // Register provisioning service
    builder.Services.AddSingleton<IProvisioningService, ProvisioningService>();

    // Register update service for auto-updates
    builder.Services.AddSingleton<UpdateService>();

    // Register desktop call navigator
    builder.Services.AddSingleton<Softphone.Desktop.Services.DesktopCallNavigator>();

    // Register Desktop-specific services
    builder.Services.AddSingleton<IAudioService, Softphone.Desktop.Platforms.MacCatalyst.Services.MacAudioService>();
    builder.Services.AddSingleton<IAudioPlayerService, Softphone.Desktop.Platforms.MacCatalyst.Services.MacRecordingPlayerService>();
    // Secure values are stored in an encrypted file rather than the platform keychain.
    builder.Services.AddSingleton<ISecureStorageService, Softphone.Desktop.Platforms.MacCatalyst.Services.EncryptedFileSecureStorageService>();
    // Being registered last for IStorageService, this is the instance that PortalHostProvider and
    // other single resolves receive.
    builder.Services.AddSingleton<IStorageService, Softphone.Desktop.Platforms.MacCatalyst.Services.MacCatalystStorageService>();
    builder.Services.AddSingleton<Softphone.Desktop.Platforms.MacCatalyst.Services.MacStatusBarService>();
    builder.Services.AddSingleton<Softphone.Desktop.Platforms.MacCatalyst.Services.MacCallCoordinatorService>();
    builder.Services.AddSingleton<
        Softphone.Desktop.Services.Interfaces.IWindowAttentionService,
        Softphone.Desktop.Platforms.MacCatalyst.Services.MacWindowAttentionService>();
    builder.Services.AddSingleton<Softphone.Shared.Services.Interfaces.IMicrophonePermissionService,
        Softphone.Desktop.Platforms.MacCatalyst.Services.MacMicrophonePermissionService>();

    // Register IAudioSource for webrtc calls (using AudioServiceAdapter to bridge IAudioService)
    builder.Services.AddSingleton<SIPSorceryMedia.Abstractions.IAudioSource>(sp =>
    {
      var audioService = sp.GetRequiredService<IAudioService>();
      var logger = sp.GetService<ILoggerFactory>()?.CreateLogger<AudioServiceAdapter>();
      logger?.LogInformation("Creating AudioServiceAdapter with MacAudioService");
      var codecRegistry = sp.GetRequiredService<Softphone.Shared.Services.Codecs.ICodecRegistry>();
      return new AudioServiceAdapter(audioService, codecRegistry, logger);
    });

    // Register pages
    builder.Services.AddSingleton<AppShell>();
    // Singleton pages and view models are built once and keep their state for the app's lifetime.
    // Transient ones are rebuilt on every resolve, so each call, account edit or detail screen
    // starts fresh.
    builder.Services.AddSingleton<Softphone.Desktop.Views.DesktopShellPage>();
    builder.Services.AddSingleton<Softphone.Desktop.Views.DialPage>();
    builder.Services.AddSingleton<Softphone.Desktop.Views.CallHistoryPage>();
    builder.Services.AddSingleton<Softphone.Desktop.Views.VoicemailPage>();
    builder.Services.AddSingleton<Softphone.Desktop.Views.SettingsPage>();
    // Call pages and the call window are transient, so every call gets its own page and view model
    // instead of reusing the previous call's state.
    builder.Services.AddTransient<Softphone.Desktop.Views.ActiveCallPage>();
    builder.Services.AddTransient<Softphone.Desktop.Views.IncomingCallPage>();
    builder.Services.AddTransient<Softphone.Desktop.Views.CallWindow>();
    builder.Services.AddTransient<Softphone.Mobile.Core.Views.CallHistoryDetailPage>();
    builder.Services.AddTransient<Softphone.Mobile.Core.Views.VoicemailSettingsPage>();
    builder.Services.AddTransient<Softphone.Mobile.Core.ViewModels.Voicemail.VoicemailSettingsViewModel>();
    builder.Services.AddTransient<Softphone.Mobile.Core.Views.AudioPickerPage>();
    builder.Services.AddTransient<Softphone.Mobile.Core.ViewModels.AudioPickerViewModel>();
    builder.Services.AddTransient<Softphone.Mobile.Core.Views.AdvancedAccountSettingsPage>();
    builder.Services.AddTransient<Softphone.Mobile.Core.ViewModels.Account.AdvancedAccountSettingsViewModel>();
    builder.Services.AddTransient<Softphone.Desktop.Views.AccountsPage>();
    builder.Services.AddTransient<Softphone.Desktop.Views.AddAccountPage>();
    builder.Services.AddTransient<Softphone.Desktop.Views.EditAccountPage>();
    builder.Services.AddTransient<Softphone.Shared.ViewModels.DialViewModel>();
    builder.Services.AddTransient<Softphone.Shared.ViewModels.ActiveCallViewModel>();
    builder.Services.AddTransient<Softphone.Shared.ViewModels.IncomingCallViewModel>();
    builder.Services.AddTransient<Softphone.Desktop.ViewModels.AccountsViewModel>();
    builder.Services.AddTransient<Softphone.Desktop.ViewModels.AddAccountViewModel>();
    builder.Services.AddTransient<Softphone.Desktop.ViewModels.EditAccountViewModel>();

    builder.Services.AddTransient<Softphone.Desktop.ViewModels.SettingsViewModel>();
    builder.Services.AddSingleton<Softphone.Desktop.ViewModels.TransferPickerViewModel>();
    builder.Services.AddSingleton<Softphone.Desktop.ViewModels.UserAccountViewModel>();
    // Call history keeps one shared view model, while each detail page gets a new detail view
    // model.
    builder.Services.AddSingleton<Softphone.Shared.ViewModels.CallHistoryViewModel>();
    builder.Services.AddTransient<Softphone.Shared.ViewModels.CallHistoryDetailViewModel>();
    builder.Services.AddTransient<Softphone.Mobile.Core.ViewModels.Voicemail.VoicemailViewModel>();
    builder.Services.AddSingleton<Softphone.Desktop.ViewModels.MainViewModel>();

    // Add logging
    builder.Logging.AddDebug();

        // Add remote logging with Information level and above
        var remoteLoggerProvider = new Softphone.Shared.Services.Logging.RemoteLoggerProvider(Microsoft.Extensions.Logging.LogLevel.Information);
        builder.Logging.AddProvider(remoteLoggerProvider);
        // The same provider instance is also registered as a service, so other code can reach the
        // exact provider that the logging pipeline writes through.
        builder.Services.AddSingleton(remoteLoggerProvider);

        // Building creates the service provider and the app. Registrations added to
        // builder.Services after this point have no effect.
        return builder.Build();
    }
}
