/*
 * Exercises the mobile contact flows over a shared host and an in-memory handset list.
 * ContactsPreloadService caches the handset contacts into the local database, and the caller-name
 * resolver and the transfer picker then read that cache. The add-contact view model writes new
 * entries back into the handset list. Each test gets a fresh SharedHost and HandsetContacts, so
 * the database and the address book start empty, and Dispose tears the host down.
 * WeakReferenceMessenger.Default is process-wide, so each test that listens unregisters its
 * recipient in a finally block, keeping stale handlers away from later tests.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Devices;
using Softphone.Mobile.Core.Models;
using Softphone.Mobile.Core.Services;
using Softphone.Mobile.Core.ViewModels;
using Softphone.Shared.Data;
using Softphone.Shared.Models.Messages;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Tests.Shared;

namespace Softphone.Tests.MobileCore;

/// <summary>
/// The mobile contact jobs over the shared services as the desktop joins them (SharedHost) and
/// the handset's address book.
/// </summary>
[Collection(DeviceCollection.Name)]
public sealed class ContactsTests : IDisposable
{
    private readonly SharedHost _host = new();
    private readonly HandsetContacts _handset = new();

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Tests add their handset contacts first and then call this. The single
    /// RefreshDeviceContactsAsync here is what copies the handset list into the host's local
    /// database through the factory and initializer.
    /// </summary>
    private async Task<ContactsPreloadService> PreloadedAsync()
    {
        var preload = new ContactsPreloadService(_handset, _host.Get<IDbContextFactory<LocalDbContext>>(),
            _host.Get<IDbInitializationService>(), NullLogger<ContactsPreloadService>.Instance);
        await preload.RefreshDeviceContactsAsync();
        return preload;
    }

    [Fact]
    public async Task PreloadedHandsetContactsNameTheCaller()
    {
        _handset.Add("Ada Lovelace", "07700 900123");
        _handset.Contacts.Add(_handset.Contacts[0]); // read twice from the handset: cached once
        // Contacts.Count is already 2 because of the repeated entry, so this contact gets Id "3_+1
        // (555) 010-0199" and platform id "3".
        _handset.Add("Charles Babbage", "+1 (555) 010-0199");
        var preload = await PreloadedAsync();

        // Three handset entries went in, one of them the same object twice, so a count of 2 shows
        // the repeat was cached only once.
        Assert.Equal(2, (await preload.GetCachedDeviceContactsAsync()).Count);
        var resolver = new ContactNameResolver(_host.Get<ISharedAddressBookService>(), preload, NullLogger<ContactNameResolver>.Instance);
        // The lookup is in international form (+44 7700 900123) while the stored number is
        // national (07700 900123), so a match shows the resolver compares numbers in a normalised
        // form and not as raw text.
        Assert.Equal("Ada Lovelace", await resolver.ResolveNameAsync("+44 7700 900123"));
        // Ten bare digits match the stored "+1 (555) 010-0199" despite its country code and
        // punctuation; the next line shows that an unknown number gives null, not an empty name.
        Assert.Equal("Charles Babbage", await resolver.ResolveNameAsync("5550100199"));
        Assert.Null(await resolver.ResolveNameAsync("+44 20 7946 0000"));
    }

    [Fact]
    public async Task TransferPickerSendsThePickedTarget()
    {
        _handset.Add("Ada Lovelace", "07700 900123");
        var picker = new TransferPickerViewModel(NullLogger<TransferPickerViewModel>.Instance,
            _host.Get<ISharedAddressBookService>(), await PreloadedAsync(), _host.Get<ITokenManager>());
        await picker.InitializeAsync(null);
        // The tab index is passed as a string; after switching to tab "1" the test expects
        // FilteredItems to hold exactly the one handset contact.
        picker.SelectTabCommand.Execute("1");

        ContactSelectedForTransferMessage? sent = null;
        var recipient = new object();
        // The assertions follow ConfirmTransfer without any waiting, so it must send this message
        // and raise CloseRequested before it returns. If nothing is sent, sent stays null and the
        // equality check fails.
        WeakReferenceMessenger.Default.Register<ContactSelectedForTransferMessage>(recipient, (_, m) => sent = m);
        var closed = false;
        picker.CloseRequested += (_, _) => closed = true;
        try
        {
            picker.ConfirmTransfer(Assert.Single(picker.FilteredItems), TransferMode.Attended);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }

        // Number, name and transfer mode must all match what was picked.
        Assert.Equal(new ContactSelectedForTransferMessage("07700 900123", "Ada Lovelace", TransferMode.Attended), sent);
        Assert.True(closed);
    }

    [Fact]
    public async Task AddContactSavesToTheHandset()
    {
        // Installs an iOS device for this test only; the using declaration removes it again when
        // the method ends.
        using var device = new DeviceStandIn(DevicePlatform.iOS);
        var addContact = new AddContactViewModel(NullLogger<AddContactViewModel>.Instance, _host.Get<ISharedAddressBookService>(),
            _handset, _host.Get<ITokenManager>(), new LocalizationService());
        await addContact.InitializeAsync();
        // Here initialisation picks the local handset as the starting save target.
        Assert.Equal(AddContactTarget.TargetKind.LocalHandset, addContact.SelectedTarget!.Kind);

        // The save runs without being awaited, so the message is awaited through this source with
        // a five-second cap; TrySetResult ignores any second message.
        var added = new TaskCompletionSource<ContactAddedMessage>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<ContactAddedMessage>(recipient, (_, m) => added.TrySetResult(m));
        try
        {
            // The input keeps its surrounding spaces, and the saved name checked below has none,
            // so saving trims it.
            addContact.Name = " Grace Hopper ";
            addContact.Number = "07700 900456";
            addContact.SaveCommand.Execute(null);
            // A contact saved to the handset is announced with no DirectoryId.
            Assert.Null((await added.Task.WaitAsync(TimeSpan.FromSeconds(5))).DirectoryId);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }

        // Exactly one handset entry exists after the save: the one written through
        // AddContactAsync.
        var saved = Assert.Single(_handset.Contacts);
        Assert.Equal(("Grace Hopper", "07700 900456"), (saved.DisplayName, saved.PhoneNumber));
    }
}
