/*
 * Contract for adding or editing accounts and for listing the account types it handles.
 */
using Softphone.Shared.Models.Accounts;

namespace Softphone.Shared.Services.Interfaces;

public interface IAccountManagementStrategy
{
    Task<AccountBase?> AddAccountAsync();
    Task<bool> EditAccountAsync(AccountBase account);
    List<Type> SupportedAccountTypes { get; }
}
