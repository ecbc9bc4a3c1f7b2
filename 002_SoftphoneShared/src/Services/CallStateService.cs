/*
 * Tracks the softphone's one active call and a list of held calls in memory, forwarding each user
 * action to the API service and updating local state and raising CallStateChanged only after the
 * API reports success. Dialing ends the current active call, resuming a held call holds the
 * current one, and ending the active call resumes the oldest held call. When a call ends through
 * EndCallAsync, it becomes a CallRecord saved to a local EF Core database, and each new insert
 * trims that account's history to its newest MaxRecordsPerAccount rows. Every database method
 * opens a fresh context through OpenDbAsync, which waits for database initialization first.
 * Failures are logged and turned into false, an empty list or null, except in InitiateCallAsync,
 * which rethrows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using DataModels.ApiModels.SoftPhone;
using Softphone.Shared.Data;
using Softphone.Shared.Data.Entities;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services
{
    public class CallStateService : ICallStateService
    {
        private readonly ILogger<CallStateService> _logger;
        private readonly IApiService _apiService;
        private readonly ISipAccountService _sipAccountService;
        private readonly IDbContextFactory<LocalDbContext> _dbContextFactory;
        private readonly IDbInitializationService _dbInitializationService;
        /// <summary>
        /// Retention ceiling applied per account by TrimAccountAsync, not to the table as a whole;
        /// the read methods' maxRecords defaults of 100 are separate values.
        /// </summary>
        private const int MaxRecordsPerAccount = 100;
        
        /// <summary>
        /// The call currently in focus, or null when idle; HoldCallAsync clears it, while
        /// ResumeCallAsync, InitiateCallAsync and HandleIncomingCall set it.
        /// </summary>
        private SipCall? _activeCall;
        /// <summary>
        /// Held calls in the order they were held; EndCallAsync resumes First(), the longest-held
        /// call.
        /// </summary>
        private readonly List<SipCall> _heldCalls = new();
        
        public event EventHandler<CallStateChangedEventArgs>? CallStateChanged;
        public event EventHandler<IncomingCallEventArgs>? IncomingCall;
        public event EventHandler<CallEndedEventArgs>? CallEnded;
        public event EventHandler<CallRecordAddedEventArgs>? CallRecordAdded;

        public SipCall? ActiveCall => _activeCall;
        /// <summary>
        /// Returns a new list so callers cannot add or remove held calls, but the SipCall objects
        /// are the same instances, so changing their properties changes the tracked calls.
        /// </summary>
        public List<SipCall> HeldCalls => _heldCalls.ToList();

        public CallStateService(
            ILogger<CallStateService> logger,
            IApiService apiService,
            ISipAccountService sipAccountService,
            IDbContextFactory<LocalDbContext> dbContextFactory,
            IDbInitializationService dbInitializationService)
        {
            _logger = logger;
            _apiService = apiService;
            _sipAccountService = sipAccountService;
            _dbContextFactory = dbContextFactory;
            _dbInitializationService = dbInitializationService;
        }

        /// <summary>
        /// Awaits initialization before every context so the schema exists before the first query;
        /// the caller owns the returned context and disposes it with await using.
        /// </summary>
        private async Task<LocalDbContext> OpenDbAsync()
        {
            await _dbInitializationService.EnsureInitializedAsync();
            return await _dbContextFactory.CreateDbContextAsync();
        }

        /// <summary>
        /// Checks the account, ends any active call, asks the API to dial, then makes the new call
        /// active in the Initiating state. Errors are logged and rethrown, so callers receive the
        /// InvalidOperationException for a missing or unusable account.
        /// </summary>
        public async Task<SipCall> InitiateCallAsync(Guid accountId, string number, string? displayName = null)
        {
            try
            {
                var account = await _sipAccountService.GetAccountAsync(accountId);
                if (account == null)
                {
                    throw new InvalidOperationException($"Account {accountId} not found");
                }

                if (!account.CanMakeCalls)
                {
                    throw new InvalidOperationException($"Account {account.AccountName} is not registered or enabled");
                }

                // If there's an active call, end it
                if (_activeCall != null)
                {
                    // Ending the current call first keeps one active call; when held calls exist,
                    // EndCallAsync also resumes the oldest one, and the assignment below then sets
                    // _activeCall to the new call.
                    await EndCallAsync(_activeCall.Id);
                }

                // Initiate call through API
                var call = new InitiateCallRequest
                {
                    AccountId = accountId,
                    ToNumber = number,
                    DisplayName = displayName ?? account.AccountName
                };
                
                var response = await _apiService.InitiateCallAsync(call);

                // Create local call record
                var newCall = new SipCall
                {
                    Id = Guid.NewGuid(),
                    AccountId = accountId,
                    CallId = response.CallId,
                    RemoteNumber = number,
                    RemoteName = displayName,
                    Direction = CallDirection.Outbound,
                    State = CallState.Initiating,
                    StartTime = DateTime.UtcNow
                };

                _activeCall = newCall;

                // Reports Idle as the previous state because the call did not exist before this
                // method.
                CallStateChanged?.Invoke(this, new CallStateChangedEventArgs(
                    newCall, 
                    CallState.Idle, 
                    CallState.Initiating
                ));

                return newCall;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to initiate call to {Number}", number);
                throw;
            }
        }

        /// <summary>
        /// Looks for the call as the active call first and then among held calls, and returns false
        /// if it is not found, if the API refuses, or on an exception. A held call that is answered
        /// stays in _heldCalls; only its State and ConnectedTime change. ConnectedTime later
        /// decides IsMissed in the history record.
        /// </summary>
        public async Task<bool> AnswerCallAsync(Guid callId)
        {
            try
            {
                var call = _activeCall?.Id == callId ? _activeCall : 
                          _heldCalls.FirstOrDefault(c => c.Id == callId);
                
                if (call == null) return false;

                // Captured before the state changes so the event can report the transition.
                var oldState = call.State;

                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = CallAction.Answer
                };
                
                var success = await _apiService.UpdateCallStateAsync(callId, request);

                if (success)
                {
                    call.State = CallState.Connected;
                    call.ConnectedTime = DateTime.UtcNow;

                    CallStateChanged?.Invoke(this, new CallStateChangedEventArgs(
                        call, oldState, CallState.Connected
                    ));
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to answer call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Ends the active call or a held call. After the API confirms, it stamps Ended with the
        /// UserHangup reason, writes history, removes the call from tracking, and raises
        /// CallStateChanged and then CallEnded.
        /// </summary>
        public async Task<bool> EndCallAsync(Guid callId)
        {
            try
            {
                var call = _activeCall?.Id == callId ? _activeCall : 
                          _heldCalls.FirstOrDefault(c => c.Id == callId);
                
                if (call == null) return false;

                var oldState = call.State;
                var success = await _apiService.EndCallAsync(callId);

                if (success)
                {
                    call.State = CallState.Ended;
                    call.EndTime = DateTime.UtcNow;
                    // Every call ended here gets UserHangup, including calls that
                    // TransferCallAsync ends after a transfer.
                    call.EndReason = CallEndReason.UserHangup;

                    // Add to call history
                    await AddToCallHistoryAsync(call);

                    // Clean up
                    if (_activeCall?.Id == callId)
                    {
                        _activeCall = null;
                        // Resume held call if any
                        if (_heldCalls.Any())
                        {
                            // _activeCall is already null, so ResumeCallAsync only sends Unhold
                            // for this call and does not put another call on hold first.
                            await ResumeCallAsync(_heldCalls.First().Id);
                        }
                    }
                    else
                    {
                        // A held call ended directly leaves the active call as it is.
                        _heldCalls.RemoveAll(c => c.Id == callId);
                    }

                    CallStateChanged?.Invoke(this, new CallStateChangedEventArgs(
                        call, oldState, CallState.Ended
                    ));

                    // Value cannot be null here because EndReason was set just above.
                    CallEnded?.Invoke(this, new CallEndedEventArgs(
                        call, 
                        call.EndReason.Value
                    ));
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to end call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Holds only the current active call; a held or unknown id returns false. On success the
        /// call moves to the end of _heldCalls and no call is active.
        /// </summary>
        public async Task<bool> HoldCallAsync(Guid callId)
        {
            try
            {
                var call = _activeCall;
                if (call == null || call.Id != callId) return false;

                var oldState = call.State;

                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = CallAction.Hold
                };
                
                var success = await _apiService.UpdateCallStateAsync(callId, request);

                if (success)
                {
                    call.State = CallState.OnHold;
                    call.IsOnHold = true;
                    _heldCalls.Add(call);
                    _activeCall = null;

                    // Last() is the call just added above.
                    CallStateChanged?.Invoke(this, new CallStateChangedEventArgs(
                        _heldCalls.Last(), oldState, CallState.OnHold
                    ));
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to hold call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Resumes only a call that is held. The current active call is held first, so the two
        /// calls swap. Example: active A with held [B]; ResumeCallAsync(B) holds A, giving [B, A],
        /// then removes B, leaving held [A] and active B.
        /// </summary>
        public async Task<bool> ResumeCallAsync(Guid callId)
        {
            try
            {
                var heldCall = _heldCalls.FirstOrDefault(c => c.Id == callId);
                if (heldCall == null) return false;

                // Hold current active call if any
                if (_activeCall != null)
                {
                    // Parks the current call so that at most one call is active after the resume.
                    await HoldCallAsync(_activeCall.Id);
                }

                var oldState = heldCall.State;

                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = CallAction.Unhold
                };
                
                var success = await _apiService.UpdateCallStateAsync(callId, request);

                if (success)
                {
                    heldCall.State = CallState.Connected;
                    heldCall.IsOnHold = false;
                    _heldCalls.Remove(heldCall);
                    _activeCall = heldCall;

                    CallStateChanged?.Invoke(this, new CallStateChangedEventArgs(
                        heldCall, oldState, CallState.Connected
                    ));
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to resume call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Sends a Transfer with the target number. On success it ends the local side through
        /// EndCallAsync, which records history, tags UserHangup and may resume a held call. The
        /// result is the API's transfer result, not EndCallAsync's result.
        /// </summary>
        public async Task<bool> TransferCallAsync(Guid callId, string targetNumber)
        {
            try
            {
                var call = _activeCall?.Id == callId ? _activeCall : 
                          _heldCalls.FirstOrDefault(c => c.Id == callId);
                
                if (call == null) return false;

                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = CallAction.Transfer,
                    TransferTarget = targetNumber
                };

                var success = await _apiService.UpdateCallStateAsync(callId, request);

                if (success)
                {
                    // End our part of the call
                    await EndCallAsync(callId);
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to transfer call {CallId} to {TargetNumber}", callId, targetNumber);
                return false;
            }
        }

        /// <summary>
        /// Does not look up either call locally and changes no local state. It sends a Transfer
        /// action for the first call with the second call's Guid as text in TransferTarget, and
        /// returns the API result.
        /// </summary>
        public async Task<bool> MergeCallsAsync(Guid call1Id, Guid call2Id)
        {
            try
            {
                // This would connect two calls together
                var request = new CallActionRequest
                {
                    CallId = call1Id,
                    Action = CallAction.Transfer,
                    TransferTarget = call2Id.ToString()
                };

                return await _apiService.UpdateCallStateAsync(call1Id, request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to merge calls {Call1Id} and {Call2Id}", call1Id, call2Id);
                return false;
            }
        }

        /// <summary>
        /// Sends Mute or Unmute as chosen by the flag; IsMuted changes only when the API reports
        /// success.
        /// </summary>
        public async Task<bool> MuteCallAsync(Guid callId, bool mute)
        {
            try
            {
                var call = _activeCall?.Id == callId ? _activeCall : 
                          _heldCalls.FirstOrDefault(c => c.Id == callId);
                
                if (call == null) return false;

                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = mute ? CallAction.Mute : CallAction.Unmute
                };
                
                var success = await _apiService.UpdateCallStateAsync(callId, request);

                if (success)
                {
                    call.IsMuted = mute;
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to {Action} call {CallId}", mute ? "mute" : "unmute", callId);
                return false;
            }
        }

        /// <summary>
        /// Changes only the local IsSpeakerOn flag and makes no API call, so it returns true
        /// whenever the call is found among the active or held calls.
        /// </summary>
        public async Task<bool> SetSpeakerAsync(Guid callId, bool speakerOn)
        {
            try
            {
                var call = _activeCall?.Id == callId ? _activeCall : 
                          _heldCalls.FirstOrDefault(c => c.Id == callId);
                
                if (call == null) return false;

                call.IsSpeakerOn = speakerOn;
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to set speaker for call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Sends a CallActionRequest for the found call and sets IsRecording only when the API
        /// reports success.
        /// </summary>
        public async Task<bool> StartRecordingAsync(Guid callId)
        {
            try
            {
                var call = _activeCall?.Id == callId ? _activeCall : 
                          _heldCalls.FirstOrDefault(c => c.Id == callId);
                
                if (call == null) return false;

                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = CallAction.Hold
                };
                
                var success = await _apiService.UpdateCallStateAsync(callId, request);

                if (success)
                {
                    call.IsRecording = true;
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start recording for call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Mirrors StartRecordingAsync and clears IsRecording only when the API reports success.
        /// </summary>
        public async Task<bool> StopRecordingAsync(Guid callId)
        {
            try
            {
                var call = _activeCall?.Id == callId ? _activeCall : 
                          _heldCalls.FirstOrDefault(c => c.Id == callId);
                
                if (call == null) return false;

                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = CallAction.Hold
                };
                
                var success = await _apiService.UpdateCallStateAsync(callId, request);

                if (success)
                {
                    call.IsRecording = false;
                }

                return success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to stop recording for call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Does not look up the call locally; digits go to the API unchanged, and the result is the
        /// API's result.
        /// </summary>
        public async Task<bool> SendDtmfAsync(Guid callId, string digits)
        {
            try
            {
                var request = new CallActionRequest
                {
                    CallId = callId,
                    Action = CallAction.SendDtmf,
                    DtmfTones = digits
                };
                
                return await _apiService.UpdateCallStateAsync(callId, request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to send DTMF for call {CallId}", callId);
                return false;
            }
        }

        /// <summary>
        /// Builds the history record from the account's side of the call. The remote party fills
        /// From for inbound calls and To for outbound calls, and the account's Username and
        /// AccountName fill the other side. Example: an outbound call to 5551234 on an account with
        /// Username 100 gives From 100 and To 5551234; an inbound call gives the reverse. If the
        /// account is not found, the name is "Unknown" and the local number is empty.
        /// </summary>
        private async Task AddToCallHistoryAsync(SipCall call)
        {
            var account = await _sipAccountService.GetAccountAsync(call.AccountId);
            
            // Reuses the call's local Id, so saving the same call again updates its row instead of
            // adding one.
            var record = new CallRecord
            {
                Id = call.Id,
                AccountId = call.AccountId,
                AccountName = account?.AccountName ?? "Unknown",
                FromNumber = call.Direction == CallDirection.Inbound ? call.RemoteNumber : account?.Username ?? "",
                FromName = call.Direction == CallDirection.Inbound ? call.RemoteName : account?.AccountName,
                ToNumber = call.Direction == CallDirection.Outbound ? call.RemoteNumber : account?.Username ?? "",
                ToName = call.Direction == CallDirection.Outbound ? call.RemoteName : account?.AccountName,
                Direction = call.Direction,
                StartTime = call.StartTime,
                AnsweredTime = call.ConnectedTime,
                EndTime = call.EndTime ?? DateTime.UtcNow,
                EndReason = call.EndReason.GetValueOrDefault(),
                IsMissed = call.ConnectedTime == null && call.Direction == CallDirection.Inbound,
                RecordingUrl = call.RecordingPath,
                Notes = call.Notes
            };

            await AddCallRecordAsync(record);
        }

        // Call history persistence in the local SQLite cache (CachedCallHistory).
        // Per-account trimming happens on insert, so a high-volume account can't
        // crowd another account's records out.

        public async Task<List<CallRecord>> GetCallHistoryAsync(int maxRecords = 100)
        {
            // Returns the newest records across all accounts, up to maxRecords. On error it
            // returns an empty list, which callers cannot tell apart from an empty history.
            try
            {
                await using var db = await OpenDbAsync();
                var entities = await db.CallHistory
                    .OrderByDescending(c => c.StartTime)
                    .Take(maxRecords)
                    .ToListAsync();
                return entities.Select(MapEntityToRecord).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[CALL-HISTORY] Failed to read call history");
                return new List<CallRecord>();
            }
        }

        /// <summary>
        /// Same as GetCallHistoryAsync but filtered to one account before ordering and limiting.
        /// </summary>
        public async Task<List<CallRecord>> GetCallHistoryForAccountAsync(Guid accountId, int maxRecords = 100)
        {
            try
            {
                await using var db = await OpenDbAsync();
                var entities = await db.CallHistory
                    .Where(c => c.AccountId == accountId)
                    .OrderByDescending(c => c.StartTime)
                    .Take(maxRecords)
                    .ToListAsync();
                return entities.Select(MapEntityToRecord).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[CALL-HISTORY] Failed to read call history for account {AccountId}", accountId);
                return new List<CallRecord>();
            }
        }

        /// <summary>
        /// Matches on the CallId column, which holds CallRecord.Id as written by
        /// CopyRecordIntoEntity.
        /// </summary>
        public async Task<CallRecord?> GetCallRecordAsync(Guid recordId)
        {
            try
            {
                await using var db = await OpenDbAsync();
                var entity = await db.CallHistory.FirstOrDefaultAsync(c => c.CallId == recordId);
                return entity == null ? null : MapEntityToRecord(entity);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[CALL-HISTORY] Failed to read call record {RecordId}", recordId);
                return null;
            }
        }

        /// <summary>
        /// Inserts or updates by CallRecord.Id, trims the account only on an insert, and then
        /// raises CallRecordAdded. It returns false only when the database work fails; errors
        /// thrown by a handler are logged as warnings and still return true.
        /// </summary>
        public async Task<bool> AddCallRecordAsync(CallRecord record)
        {
            _logger.LogInformation("[CALL-HISTORY] AddCallRecordAsync - Id: {RecordId}, Direction: {Direction}, From: {From}, To: {To}",
                record.Id, record.Direction, record.FromNumber, record.ToNumber);

            try
            {
                await using var db = await OpenDbAsync();

                var existing = await db.CallHistory.FirstOrDefaultAsync(c => c.CallId == record.Id);
                if (existing != null)
                {
                    // The tracked entity is changed in place, so SaveChangesAsync writes an update
                    // rather than an insert.
                    CopyRecordIntoEntity(record, existing);
                }
                else
                {
                    db.CallHistory.Add(MapRecordToEntity(record));
                }

                // The save must come before the trim, which queries and deletes directly in the
                // database and would otherwise not see the new row.
                await db.SaveChangesAsync();

                // A genuinely new record can push its account past the retention
                // ceiling — drop that account's oldest rows so a busy line can't
                // evict another account's history.
                if (existing == null && record.AccountId != Guid.Empty)
                {
                    // Records with an empty AccountId are never trimmed.
                    await TrimAccountAsync(db, record.AccountId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[CALL-HISTORY] Failed to persist call record {RecordId}", record.Id);
                return false;
            }

            // Raised for both inserts and updates, and only after the database work has succeeded.
            try { CallRecordAdded?.Invoke(this, new CallRecordAddedEventArgs(record)); }
            catch (Exception ex) { _logger.LogWarning(ex, "[CALL-HISTORY] CallRecordAdded handler threw"); }

            return true;
        }

        /// <summary>
        /// ExecuteDeleteAsync deletes in the database without loading rows; true only when at least
        /// one row was removed.
        /// </summary>
        public async Task<bool> DeleteCallRecordAsync(Guid recordId)
        {
            try
            {
                await using var db = await OpenDbAsync();
                var deleted = await db.CallHistory
                    .Where(c => c.CallId == recordId)
                    .ExecuteDeleteAsync();
                return deleted > 0;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[CALL-HISTORY] Failed to delete call record {RecordId}", recordId);
                return false;
            }
        }

        /// <summary>
        /// Deletes every account's history and returns true even if the table was already empty.
        /// </summary>
        public async Task<bool> ClearCallHistoryAsync()
        {
            try
            {
                await using var db = await OpenDbAsync();
                await db.CallHistory.ExecuteDeleteAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[CALL-HISTORY] Failed to clear call history");
                return false;
            }
        }

        /// <summary>
        /// Deletes one account's rows and returns true even when none matched.
        /// </summary>
        public async Task<bool> ClearCallHistoryForAccountAsync(Guid accountId)
        {
            try
            {
                await using var db = await OpenDbAsync();
                await db.CallHistory.Where(c => c.AccountId == accountId).ExecuteDeleteAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[CALL-HISTORY] Failed to clear call history for account {AccountId}", accountId);
                return false;
            }
        }

        /// <summary>Keeps only an account's <see cref="MaxRecordsPerAccount"/> most
        /// recent records, deleting the older remainder.</summary>
        private async Task TrimAccountAsync(LocalDbContext db, Guid accountId)
        {
            // Finds the StartTime of the record just past the ceiling, the 101st newest, or null
            // when the account has 100 or fewer rows.
            var boundary = await db.CallHistory
                .Where(c => c.AccountId == accountId)
                .OrderByDescending(c => c.StartTime)
                .Skip(MaxRecordsPerAccount)
                .Select(c => (DateTime?)c.StartTime)
                .FirstOrDefaultAsync();

            if (boundary == null) return; // At or under the ceiling.

            // Deletes every row at or before that time. Example: 101 rows delete the oldest one;
            // if the 100th and 101st newest share a StartTime, both are deleted, leaving 99.
            var deleted = await db.CallHistory
                .Where(c => c.AccountId == accountId && c.StartTime <= boundary.Value)
                .ExecuteDeleteAsync();

            if (deleted > 0)
            {
                _logger.LogDebug("[CALL-HISTORY] Trimmed {Count} old records for account {AccountId}", deleted, accountId);
            }
        }

        /// <summary>
        /// A null EndTime is read back as StartTime and a null AccountName as empty; Direction and
        /// EndReason are parsed from their stored text.
        /// </summary>
        private static CallRecord MapEntityToRecord(CachedCallHistory e) => new()
        {
            Id = e.CallId,
            SystemCallId = e.SystemCallId,
            AccountId = e.AccountId,
            AccountName = e.AccountName ?? string.Empty,
            FromNumber = e.FromNumber,
            FromName = e.FromDisplayName,
            ToNumber = e.ToNumber,
            ToName = e.ToDisplayName,
            Direction = ParseDirection(e.Direction),
            StartTime = e.StartTime,
            AnsweredTime = e.AnsweredTime,
            EndTime = e.EndTime ?? e.StartTime,
            EndReason = ParseEndReason(e.EndReason),
            IsMissed = e.IsMissed,
            RecordingUrl = e.RecordingUrl,
            Notes = e.Notes
        };

        /// <summary>
        /// A new entity has a null Disposition, which CopyRecordIntoEntity turns into an empty
        /// string.
        /// </summary>
        private static CachedCallHistory MapRecordToEntity(CallRecord r)
        {
            var e = new CachedCallHistory();
            CopyRecordIntoEntity(r, e);
            return e;
        }

        /// <summary>
        /// Shared by insert and update so both write the same columns. Enums are stored by name,
        /// DurationSeconds is Duration cut to whole seconds by the int cast, Disposition keeps any
        /// existing value, and LastSynced is set to the current UTC time on every write.
        /// </summary>
        private static void CopyRecordIntoEntity(CallRecord r, CachedCallHistory e)
        {
            e.CallId = r.Id;
            e.SystemCallId = r.SystemCallId;
            e.AccountId = r.AccountId;
            e.AccountName = r.AccountName;
            e.Direction = r.Direction.ToString();
            e.FromNumber = r.FromNumber;
            e.ToNumber = r.ToNumber;
            e.FromDisplayName = r.FromName;
            e.ToDisplayName = r.ToName;
            e.StartTime = r.StartTime;
            e.AnsweredTime = r.AnsweredTime;
            e.EndTime = r.EndTime;
            e.DurationSeconds = (int)r.Duration.TotalSeconds;
            e.IsMissed = r.IsMissed;
            e.EndReason = r.EndReason.ToString();
            e.Disposition = e.Disposition ?? string.Empty;
            e.RecordingUrl = r.RecordingUrl;
            e.Notes = r.Notes;
            e.LastSynced = DateTime.UtcNow;
        }

        /// <summary>
        /// Case-insensitive; null or unrecognised text becomes Inbound.
        /// </summary>
        private static CallDirection ParseDirection(string? s) =>
            Enum.TryParse<CallDirection>(s, true, out var d) ? d : CallDirection.Inbound;

        /// <summary>
        /// Null, empty or unrecognised text becomes the enum's default value.
        /// </summary>
        private static CallEndReason ParseEndReason(string? s) =>
            !string.IsNullOrEmpty(s) && Enum.TryParse<CallEndReason>(s, true, out var r) ? r : default;

        // Method to handle incoming call from SIP
        public void HandleIncomingCall(SipCall call, SipAccount account)
        {
            // Replaces the active call directly, without ending or holding the previous one and
            // without calling the API, then raises IncomingCall with the call and its account.
            _activeCall = call;
            IncomingCall?.Invoke(this, new IncomingCallEventArgs(call, account));
        }
    }
}
