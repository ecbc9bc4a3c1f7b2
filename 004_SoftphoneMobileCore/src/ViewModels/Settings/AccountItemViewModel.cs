/*
 * Wraps one account for display in a settings list. Each property reads from the wrapped account
 * every time it is accessed, so the values follow the account's current state, with status and
 * type turned into display text.
 */
using Softphone.Shared.Models.Accounts;

namespace Softphone.Mobile.Core.ViewModels.Settings;

/// <summary>
/// ViewModel for individual account items in the list
/// </summary>
public class AccountItemViewModel : BaseViewModel
{
    public AccountBase Account { get; }

    public AccountItemViewModel(AccountBase account) : base(null)
    {
        Account = account;
    }

    public string AccountName => Account.AccountName;
    /// <summary>
    /// The username comes from a method call on the account, not from a stored property.
    /// </summary>
    public string Username => Account.GetUsername();
    public string Domain => Account.Domain;
    public string DisplayName => Account.DisplayName;
    public bool IsDefault => Account.IsDefault;
    public bool IsEnabled => Account.IsEnabled;
    public string RegistrationStatus => Account.RegistrationStatus.ToString();
    public string AccountType => Account.GetAccountType().ToString();

    /// <summary>
    /// Any status other than Registered, Registering or Failed falls through to the neutral marker.
    /// </summary>
    public string StatusIcon => Account.RegistrationStatus switch
    {
        DataModels.Enums.SipRegistrationStatus.Registered => "✅",
        DataModels.Enums.SipRegistrationStatus.Registering => "🔄",
        DataModels.Enums.SipRegistrationStatus.Failed => "❌",
        _ => "⚪"
    };

    public bool IsRegistered => Account.RegistrationStatus == DataModels.Enums.SipRegistrationStatus.Registered;

    public string LastRegistered =>
        Account.LastRegistered?.ToString("MMM dd, h:mm tt") ?? "Never";
}
