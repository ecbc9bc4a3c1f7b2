/*
 * Maps call records, billing, recordings, transcripts, voicemail, queue tracking, logs and
 * connectivity checks onto one Entity Framework Core context. The constructor takes provider and
 * connection settings from the options it is given, and each DbSet exposes one entity's table.
 * OnModelCreating adds what the entity classes alone don't say: ignored properties, foreign keys
 * with their delete rules, decimal precision, a table-per-hierarchy discriminator, a JSON-stored
 * owned collection and explicitly named indexes. The delete rules chain parents to children, so
 * removing one parent row can remove several levels of dependants in a single SaveChanges.
 */
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Records;
using Microsoft.EntityFrameworkCore;

namespace DataModels.DbContext
{
    /// <summary>
    /// A context instance tracks the entities it loads or adds and writes their changes in
    /// SaveChanges; EF Core contexts are not thread-safe, so one instance cannot run two database
    /// operations at the same time.
    /// </summary>
    public class RecordsDbContext : Microsoft.EntityFrameworkCore.DbContext
    {
        /// <summary>
        /// The caller supplies the options, which carry the database provider and connection; the
        /// typed DbContextOptions&lt;RecordsDbContext&gt; prevents options built for another
        /// context type from being passed here.
        /// </summary>
        public RecordsDbContext(DbContextOptions<RecordsDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// CallDetailRecord rows are parents of CallCharge and QueueCallRecord rows, and both
        /// relationships cascade, so deleting a call record also deletes its charges and queue
        /// records. Its Recording and RecordingId properties are ignored in OnModelCreating, so EF
        /// gives them no column, never fills them when loading, and cannot translate a LINQ filter
        /// on them to SQL.
        /// </summary>
        public DbSet<CallDetailRecord> CallDetailRecords { get; set; }
        /// <summary>
        /// A CallCharge is deleted with its CallDetailRecord. Its link to AccountTransaction uses
        /// Restrict, so an account transaction that a charge still points to cannot be deleted
        /// until that charge is removed or repointed.
        /// </summary>
        public DbSet<CallCharge> CallCharges { get; set; }
        /// <summary>
        /// AccountTransaction rows point at other rows of the same table through
        /// CreditedTransactionId and CreditTransactionId. Both links are optional and use Restrict,
        /// so a transaction that another one references by either key cannot be deleted first.
        /// Quantity is stored as decimal(18, 4): up to 14 digits before the point and 4 after, so
        /// 12.5 is kept as 12.5000.
        /// </summary>
        public DbSet<AccountTransaction> AccountTransactions { get; set; }
        /// <summary>
        /// Invoice is the parent of InvoiceLineItem and InvoiceDetailExport rows, and both links
        /// cascade, so deleting an invoice removes its line items and exports. VatRate uses
        /// precision (5, 4): one digit before the point and four after, so a rate of 0.2 is stored
        /// as 0.2000 and the largest value is 9.9999.
        /// </summary>
        public DbSet<Invoice> Invoices { get; set; }
        /// <summary>
        /// Line items are reached by invoice both through the Invoice.LineItems navigation and
        /// through the InvoiceId index configured below.
        /// </summary>
        public DbSet<InvoiceLineItem> InvoiceLineItems { get; set; }
        /// <summary>
        /// Exports are indexed separately by invoice, export type and generation time, so each of
        /// those filters can use an index instead of scanning the table.
        /// </summary>
        public DbSet<InvoiceDetailExport> InvoiceDetailExports { get; set; }

        // Recording entities (Phase 8 - US-6.1, US-6.2, US-6.3)
        public DbSet<Recording> Recordings { get; set; }
        /// <summary>
        /// Each access log belongs to one Recording and is deleted with it. The AccessedByUserId
        /// index lets one user's access history be read across all recordings.
        /// </summary>
        public DbSet<RecordingAccessLog> RecordingAccessLogs { get; set; }

        // Transcription entities (Phase 8 - US-6.4, US-6.5)
        public DbSet<CallTranscript> CallTranscripts { get; set; }
        /// <summary>
        /// Deletes chain through three levels here. Removing a Recording cascades to its one
        /// CallTranscript, and removing that transcript cascades to its CallFollowUpAction rows.
        /// </summary>
        public DbSet<CallFollowUpAction> CallFollowUpActions { get; set; }

        // Voicemail entities
        public DbSet<VoicemailItem> VoicemailItems { get; set; }

        // Queue call tracking entities (US-1.3: Queue Service - Call Tracking)
        public DbSet<QueueCallRecord> QueueCallRecords { get; set; }

        // Logging and monitoring entities
        public DbSet<AuditLog> AuditLogs { get; set; }
        /// <summary>
        /// RoutingApiLog, CallMonitoringAudit, AuditLog and HardwarePhoneActionLog each have a
        /// DateOnly property with its own index, so an equality filter on a stored calendar day can
        /// seek that index.
        /// </summary>
        public DbSet<RoutingApiLog> RoutingApiLogs { get; set; }
        public DbSet<CallMonitoringAudit> CallMonitoringAudits { get; set; }
        /// <summary>
        /// No relationships are configured for script execution logs in OnModelCreating. They are
        /// found by call, organisation, start time or either script app id through indexes near the
        /// end of the method.
        /// </summary>
        public DbSet<ScriptExecutionLog> ScriptExecutionLogs { get; set; }
        public DbSet<HardwarePhoneActionLog> HardwarePhoneActionLogs { get; set; }

        // Connectivity Availability Check entities
        public DbSet<ConnectivityAvailabilityCheck> ConnectivityAvailabilityChecks { get; set; }
        /// <summary>
        /// Each ConnectivityAvailabilityResult belongs to one ConnectivityAvailabilityCheck and is
        /// deleted with it. The relationship is configured with no navigation on the check side, so
        /// a check's results are found by querying this set on AvailabilityCheckId.
        /// </summary>
        public DbSet<ConnectivityAvailabilityResult> ConnectivityAvailabilityResults { get; set; }

        /// <summary>
        /// EF Core runs this when it first builds the model for this context type and then caches
        /// that model, so these settings apply to every instance. The database schema reflects them
        /// only after a migration or schema creation applies them.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base call runs first, so each configuration below is applied on top of it and
            // takes precedence where both set the same element.
            base.OnModelCreating(modelBuilder);

            // =====================================================
            // CallDetailRecord Configuration
            // =====================================================

            // Ignore the computed property RecordingId (reads from Recording.Id)
            modelBuilder.Entity<CallDetailRecord>()
                .Ignore(cdr => cdr.RecordingId);

            // Ignore Recording navigation (no FK relationship defined)
            modelBuilder.Entity<CallDetailRecord>()
                .Ignore(cdr => cdr.Recording);

            // Indexes for common queries
            modelBuilder.Entity<CallDetailRecord>()
                .HasIndex(cdr => cdr.CallId)
                .HasDatabaseName("IX_CallDetailRecord_CallId");

            // A composite index is read from its leftmost column. This one serves filters on
            // CallDateUtc alone or on CallDateUtc plus PhoneSystemId, but not filters on
            // PhoneSystemId alone; that case uses the PhoneSystemId index below.
            modelBuilder.Entity<CallDetailRecord>()
                .HasIndex(cdr => new { cdr.CallDateUtc, cdr.PhoneSystemId })
                .HasDatabaseName("IX_CallDetailRecord_CallDateUtc_PhoneSystemId");

            // Index for memory monitoring queries (ExtensionId + CallDateUtc)
            modelBuilder.Entity<CallDetailRecord>()
                .HasIndex(cdr => new { cdr.ExtensionId, cdr.CallDateUtc })
                .HasDatabaseName("IX_CallDetailRecord_ExtensionId_CallDateUtc");

            // Every index in this method is given an explicit name, so the name does not depend on
            // EF's naming convention. Changing a name or a column list here makes the next
            // migration drop and re-create that index.
            modelBuilder.Entity<CallDetailRecord>()
                .HasIndex(cdr => cdr.CallDateUtc)
                .HasDatabaseName("IX_CallDetailRecord_CallDateUtc");

            modelBuilder.Entity<CallDetailRecord>()
                .HasIndex(cdr => cdr.PhoneSystemId)
                .HasDatabaseName("IX_CallDetailRecord_PhoneSystemId");

            // Index for routing engine queries (populated by Usage Processor)
            modelBuilder.Entity<CallDetailRecord>()
                .HasIndex(cdr => cdr.TrunkGroupId)
                .HasDatabaseName("IX_CallDetailRecord_TrunkGroupId");

            // TrunkGroupId and CustomerSipTrunkId are only indexed; no relationship is configured
            // for them in this method, so no delete rule from here links call records to those
            // ids.
            modelBuilder.Entity<CallDetailRecord>()
                .HasIndex(cdr => cdr.CustomerSipTrunkId)
                .HasDatabaseName("IX_CallDetailRecord_CustomerSipTrunkId");

            // =====================================================
            // CallCharge Configuration
            // =====================================================

            // Relationship with CallDetailRecord
            modelBuilder.Entity<CallCharge>()
                .HasOne(cc => cc.CallDetailRecord)
                .WithMany(cdr => cdr.CallCharges)
                .HasForeignKey(cc => cc.CallDetailRecordId)
                .OnDelete(DeleteBehavior.Cascade);

            // Indexes for billing queries
            modelBuilder.Entity<CallCharge>()
                .HasIndex(cc => cc.OrganisationId)
                .HasDatabaseName("IX_CallCharge_OrganisationId");

            // BillingPeriodStart lets one billing period's charges be selected through an index.
            // The AggregatedAt index below serves lookups on whether, or when, a charge was
            // aggregated.
            modelBuilder.Entity<CallCharge>()
                .HasIndex(cc => cc.BillingPeriodStart)
                .HasDatabaseName("IX_CallCharge_BillingPeriodStart");

            // Configure relationship to AccountTransaction
            modelBuilder.Entity<CallCharge>()
                .HasOne(cc => cc.AccountTransaction)
                .WithMany() // No navigation back from AccountTransaction
                .HasForeignKey(cc => cc.AccountTransactionId)
                .OnDelete(DeleteBehavior.Restrict);

            // Index for querying by account transaction
            modelBuilder.Entity<CallCharge>()
                .HasIndex(cc => cc.AccountTransactionId)
                .HasDatabaseName("IX_CallCharge_AccountTransactionId");

            // Index for finding unaggregated charges
            modelBuilder.Entity<CallCharge>()
                .HasIndex(cc => cc.AggregatedAt)
                .HasDatabaseName("IX_CallCharge_AggregatedAt");

            // =====================================================
            // AccountTransaction Configuration
            // =====================================================

            // Configure decimal precision
            modelBuilder.Entity<AccountTransaction>()
                .Property(at => at.Quantity)
                .HasColumnType("decimal(18, 4)");

            // Indexes for billing queries
            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => at.OrganisationId)
                .HasDatabaseName("IX_AccountTransaction_OrganisationId");

            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => at.PeriodFrom)
                .HasDatabaseName("IX_AccountTransaction_PeriodFrom");

            // OrganisationId leads this pair, so it serves an organisation's transactions within a
            // PeriodFrom range. A filter on PeriodFrom alone relies on the single-column index
            // above instead.
            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => new { at.OrganisationId, at.PeriodFrom })
                .HasDatabaseName("IX_AccountTransaction_OrganisationId_PeriodFrom");

            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => at.Status)
                .HasDatabaseName("IX_AccountTransaction_Status");

            // InvoiceId is indexed, but this method configures no Invoice relationship for
            // AccountTransaction, so deleting an invoice applies no delete rule from here to these
            // rows.
            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => at.InvoiceId)
                .HasDatabaseName("IX_AccountTransaction_InvoiceId");

            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => at.TransactionType)
                .HasDatabaseName("IX_AccountTransaction_TransactionType");

            // AssetType leads this index, so looking up one asset supplies both values. A query on
            // AssetId alone cannot seek this index.
            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => new { at.AssetType, at.AssetId })
                .HasDatabaseName("IX_AccountTransaction_AssetType_AssetId");

            // InvoiceLineItem also has an index on AggregationReference, so matching transactions
            // to line items by that value can use an index on both tables.
            modelBuilder.Entity<AccountTransaction>()
                .HasIndex(at => at.AggregationReference)
                .HasDatabaseName("IX_AccountTransaction_AggregationReference");

            // Self-referencing relationships
            modelBuilder.Entity<AccountTransaction>()
                .HasOne(at => at.CreditedTransaction)
                .WithMany()
                .HasForeignKey(at => at.CreditedTransactionId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // This link and the CreditedTransaction link above target the same table through
            // different keys. WithMany() with no argument gives no reverse collection, so finding
            // which transactions point at a given one needs a query on CreditedTransactionId or
            // CreditTransactionId.
            modelBuilder.Entity<AccountTransaction>()
                .HasOne(at => at.CreditTransaction)
                .WithMany()
                .HasForeignKey(at => at.CreditTransactionId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // =====================================================
            // Invoice Configuration
            // =====================================================

            // Configure decimal precision for VAT rate
            modelBuilder.Entity<Invoice>()
                .Property(i => i.VatRate)
                .HasPrecision(5, 4);

            // Indexes for billing queries
            modelBuilder.Entity<Invoice>()
                .HasIndex(i => i.OrganisationId)
                .HasDatabaseName("IX_Invoice_OrganisationId");

            modelBuilder.Entity<Invoice>()
                .HasIndex(i => i.GeneratedAt)
                .HasDatabaseName("IX_Invoice_GeneratedAt");

            // Status has its own index, so a status-only filter across all organisations can seek
            // it without the OrganisationId index.
            modelBuilder.Entity<Invoice>()
                .HasIndex(i => i.Status)
                .HasDatabaseName("IX_Invoice_Status");

            // PeriodFrom leads this index, so a PeriodFrom range, optionally narrowed by PeriodTo,
            // can use it. A filter on PeriodTo alone cannot.
            modelBuilder.Entity<Invoice>()
                .HasIndex(i => new { i.PeriodFrom, i.PeriodTo })
                .HasDatabaseName("IX_Invoice_PeriodFrom_PeriodTo");

            // The pair must be unique. Two organisations may both use invoice number 1001, but a
            // second invoice 1001 in the same organisation makes SaveChanges fail with a
            // DbUpdateException.
            modelBuilder.Entity<Invoice>()
                .HasIndex(i => new { i.OrganisationId, i.InvoiceNumber })
                .IsUnique()
                .HasDatabaseName("IX_Invoice_OrganisationId_InvoiceNumber");

            // ExternalSystemId is not unique, so several invoices may share a value and a lookup
            // by it can return more than one row.
            modelBuilder.Entity<Invoice>()
                .HasIndex(i => i.ExternalSystemId)
                .HasDatabaseName("IX_Invoice_ExternalSystemId");

            // =====================================================
            // InvoiceLineItem Configuration
            // =====================================================

            // Relationship with Invoice
            modelBuilder.Entity<InvoiceLineItem>()
                .HasOne(ili => ili.Invoice)
                .WithMany(i => i.LineItems)
                .HasForeignKey(ili => ili.InvoiceId)
                .OnDelete(DeleteBehavior.Cascade);

            // Indexes for queries
            modelBuilder.Entity<InvoiceLineItem>()
                .HasIndex(ili => ili.InvoiceId)
                .HasDatabaseName("IX_InvoiceLineItem_InvoiceId");

            modelBuilder.Entity<InvoiceLineItem>()
                .HasIndex(ili => ili.AggregationReference)
                .HasDatabaseName("IX_InvoiceLineItem_AggregationReference");

            // =====================================================
            // InvoiceDetailExport Configuration
            // =====================================================

            // Relationship with Invoice
            modelBuilder.Entity<InvoiceDetailExport>()
                .HasOne(ide => ide.Invoice)
                .WithMany(i => i.DetailExports)
                .HasForeignKey(ide => ide.InvoiceId)
                .OnDelete(DeleteBehavior.Cascade);

            // Indexes for queries
            modelBuilder.Entity<InvoiceDetailExport>()
                .HasIndex(ide => ide.InvoiceId)
                .HasDatabaseName("IX_InvoiceDetailExport_InvoiceId");

            modelBuilder.Entity<InvoiceDetailExport>()
                .HasIndex(ide => ide.ExportType)
                .HasDatabaseName("IX_InvoiceDetailExport_ExportType");

            // GeneratedAt has its own index, so selecting exports by time across all invoices does
            // not depend on the InvoiceId index.
            modelBuilder.Entity<InvoiceDetailExport>()
                .HasIndex(ide => ide.GeneratedAt)
                .HasDatabaseName("IX_InvoiceDetailExport_GeneratedAt");

            // =====================================================
            // Recording Configuration (Phase 8)
            // =====================================================

            // Indexes for recording queries
            modelBuilder.Entity<Recording>()
                .HasIndex(r => r.PhoneSystemId)
                .HasDatabaseName("IX_Recording_PhoneSystemId");

            // This method configures no relationship between Recording and CallDetailRecord. Both
            // tables index CallId, so a call's recordings and its detail record can each be found
            // by that value.
            modelBuilder.Entity<Recording>()
                .HasIndex(r => r.RecordedAtUtc)
                .HasDatabaseName("IX_Recording_RecordedAtUtc");

            modelBuilder.Entity<Recording>()
                .HasIndex(r => r.CallId)
                .HasDatabaseName("IX_Recording_CallId");

            // VoicemailItemId on Recording and RecordingId on VoicemailItem are both indexed, but
            // neither is configured here as a foreign key. Lookups work in either direction, with
            // no delete rule between the two tables.
            modelBuilder.Entity<Recording>()
                .HasIndex(r => r.VoicemailItemId)
                .HasDatabaseName("IX_Recording_VoicemailItemId");

            // =====================================================
            // RecordingAccessLog Configuration (Phase 8)
            // =====================================================

            // Relationship with Recording
            modelBuilder.Entity<RecordingAccessLog>()
                .HasOne(ral => ral.Recording)
                .WithMany(r => r.AccessLogs)
                .HasForeignKey(ral => ral.RecordingId)
                .OnDelete(DeleteBehavior.Cascade);

            // Index for user access queries
            modelBuilder.Entity<RecordingAccessLog>()
                .HasIndex(ral => ral.AccessedByUserId)
                .HasDatabaseName("IX_RecordingAccessLog_AccessedByUserId");

            // =====================================================
            // CallTranscript Configuration (Phase 8)
            // =====================================================

            // Serialize Utterances collection to JSON
            modelBuilder.Entity<CallTranscript>()
                .OwnsMany(ct => ct.Utterances, utterance =>
                {
                    // ToJson stores the whole Utterances collection in one JSON column on the
                    // CallTranscript row instead of a separate table. Utterances are therefore
                    // loaded and saved together with their transcript and have no key of their
                    // own.
                    utterance.ToJson();
                });

            // Relationship with Recording (one-to-one)
            modelBuilder.Entity<CallTranscript>()
                .HasOne(ct => ct.Recording)
                .WithOne(r => r.CallTranscript)
                .HasForeignKey<CallTranscript>(ct => ct.RecordingId)
                .OnDelete(DeleteBehavior.Cascade);

            // Indexes for transcript queries
            modelBuilder.Entity<CallTranscript>()
                .HasIndex(ct => ct.RecordingId)
                .HasDatabaseName("IX_CallTranscript_RecordingId");

            // The one-to-one above puts the foreign key on CallTranscript, so RecordingId is the
            // link column and a Recording has at most one transcript. The indexes here add lookup
            // by transcription time and by CallId.
            modelBuilder.Entity<CallTranscript>()
                .HasIndex(ct => ct.TranscribedAtUtc)
                .HasDatabaseName("IX_CallTranscript_TranscribedAtUtc");

            modelBuilder.Entity<CallTranscript>()
                .HasIndex(ct => ct.CallId)
                .HasDatabaseName("IX_CallTranscript_CallId");

            // =====================================================
            // CallFollowUpAction Configuration (Phase 8)
            // =====================================================

            // Relationship with CallTranscript
            modelBuilder.Entity<CallFollowUpAction>()
                .HasOne(cfua => cfua.CallTranscript)
                .WithMany(ct => ct.FollowUpActions)
                .HasForeignKey(cfua => cfua.CallTranscriptId)
                .OnDelete(DeleteBehavior.Cascade);

            // Index for follow-up action queries
            modelBuilder.Entity<CallFollowUpAction>()
                .HasIndex(cfua => cfua.CallTranscriptId)
                .HasDatabaseName("IX_CallFollowUpAction_CallTranscriptId");

            // AssignedTo has its own index and also leads the composite below.
            modelBuilder.Entity<CallFollowUpAction>()
                .HasIndex(cfua => cfua.AssignedTo)
                .HasDatabaseName("IX_CallFollowUpAction_AssignedTo");

            // IsCompleted has its own index. The composite that follows pairs it with AssignedTo,
            // so one person's open tasks (AssignedTo equal to that value and IsCompleted false)
            // come from a single index range.
            modelBuilder.Entity<CallFollowUpAction>()
                .HasIndex(cfua => cfua.IsCompleted)
                .HasDatabaseName("IX_CallFollowUpAction_IsCompleted");

            // Composite index for user task queue (AssignedTo + IsCompleted)
            modelBuilder.Entity<CallFollowUpAction>()
                .HasIndex(cfua => new { cfua.AssignedTo, cfua.IsCompleted })
                .HasDatabaseName("IX_CallFollowUpAction_AssignedTo_IsCompleted");

            // =====================================================
            // VoicemailItem Configuration
            // =====================================================

            // Indexes for voicemail queries
            modelBuilder.Entity<VoicemailItem>()
                .HasIndex(vi => vi.VoicemailId)
                .HasDatabaseName("IX_VoicemailItem_VoicemailId");

            modelBuilder.Entity<VoicemailItem>()
                .HasIndex(vi => vi.RecordedAt)
                .HasDatabaseName("IX_VoicemailItem_RecordedAt");

            modelBuilder.Entity<VoicemailItem>()
                .HasIndex(vi => vi.RecordingId)
                .HasDatabaseName("IX_VoicemailItem_RecordingId");

            // Voicemail items are indexed by VoicemailId, RecordedAt, RecordingId and CallId, so
            // each of those single-column filters can seek. No foreign keys are configured for
            // them in this method.
            modelBuilder.Entity<VoicemailItem>()
                .HasIndex(vi => vi.CallId)
                .HasDatabaseName("IX_VoicemailItem_CallId");

            // =====================================================
            // QueueCallRecord Configuration (US-1.3: Queue Service - Call Tracking)
            // =====================================================

            // Relationship with CallDetailRecord (optional)
            modelBuilder.Entity<QueueCallRecord>()
                .HasOne(qcr => qcr.CallDetailRecord)
                .WithMany()
                .HasForeignKey(qcr => qcr.CallDetailRecordId)
                .OnDelete(DeleteBehavior.Cascade);

            // Indexes for queue call tracking queries
            modelBuilder.Entity<QueueCallRecord>()
                .HasIndex(qcr => qcr.CallDetailRecordId)
                .HasDatabaseName("IX_QueueCallRecord_CallDetailRecordId");

            modelBuilder.Entity<QueueCallRecord>()
                .HasIndex(qcr => qcr.QueueId)
                .HasDatabaseName("IX_QueueCallRecord_QueueId");

            // QueueId leads, so one queue's records in an EnterTimeUtc range are read from a
            // contiguous part of the index, for example QueueId 7 with EnterTimeUtc between 09:00
            // and 10:00 UTC.
            modelBuilder.Entity<QueueCallRecord>()
                .HasIndex(qcr => new { qcr.QueueId, qcr.EnterTimeUtc })
                .HasDatabaseName("IX_QueueCallRecord_QueueId_EnterTimeUtc");

            // AssignedAgentCallingPointId lets the calls handled by one agent calling point be
            // listed through an index.
            modelBuilder.Entity<QueueCallRecord>()
                .HasIndex(qcr => qcr.AssignedAgentCallingPointId)
                .HasDatabaseName("IX_QueueCallRecord_AssignedAgentCallingPointId");

            // =====================================================
            // AuditLog Configuration (Flow and blacklist change tracking)
            // =====================================================

            // Indexes for audit log queries
            modelBuilder.Entity<AuditLog>()
                .HasIndex(al => al.TimestampUtc)
                .HasDatabaseName("IX_AuditLog_TimestampUtc");

            modelBuilder.Entity<AuditLog>()
                .HasIndex(al => al.UserId)
                .HasDatabaseName("IX_AuditLog_UserId");

            // TimestampUtc, UserId and OrganisationId each have their own index, so audit entries
            // can be listed by time, per user or per organisation.
            modelBuilder.Entity<AuditLog>()
                .HasIndex(al => al.OrganisationId)
                .HasDatabaseName("IX_AuditLog_OrganisationId");

            // EntityType leads, so one entity's history is found by giving both values. All
            // entries for one entity type need only EntityType.
            modelBuilder.Entity<AuditLog>()
                .HasIndex(al => new { al.EntityType, al.EntityId })
                .HasDatabaseName("IX_AuditLog_EntityType_EntityId");

            modelBuilder.Entity<AuditLog>()
                .HasIndex(al => al.DateOnly)
                .HasDatabaseName("IX_AuditLog_DateOnly");

            // =====================================================
            // RoutingApiLog Configuration (Routing API performance monitoring)
            // =====================================================

            // Indexes for routing API log queries
            modelBuilder.Entity<RoutingApiLog>()
                .HasIndex(ral => ral.TimestampUtc)
                .HasDatabaseName("IX_RoutingApiLog_TimestampUtc");

            modelBuilder.Entity<RoutingApiLog>()
                .HasIndex(ral => ral.ServerId)
                .HasDatabaseName("IX_RoutingApiLog_ServerId");

            modelBuilder.Entity<RoutingApiLog>()
                .HasIndex(ral => ral.PhoneSystemId)
                .HasDatabaseName("IX_RoutingApiLog_PhoneSystemId");

            // The single DateOnly index and the (DateOnly, HourOfDay) index that follows both lead
            // with the day. The second lets one day's entries be grouped by HourOfDay, 0 to 23,
            // from the index itself.
            modelBuilder.Entity<RoutingApiLog>()
                .HasIndex(ral => ral.DateOnly)
                .HasDatabaseName("IX_RoutingApiLog_DateOnly");

            // Composite index for metrics queries (DateOnly, HourOfDay)
            modelBuilder.Entity<RoutingApiLog>()
                .HasIndex(ral => new { ral.DateOnly, ral.HourOfDay })
                .HasDatabaseName("IX_RoutingApiLog_DateOnly_HourOfDay");

            // =====================================================
            // CallMonitoringAudit Configuration (Monitoring Service)
            // =====================================================

            // Indexes for call monitoring audit queries
            modelBuilder.Entity<CallMonitoringAudit>()
                .HasIndex(cma => cma.CallId)
                .HasDatabaseName("IX_CallMonitoringAudit_CallId");

            modelBuilder.Entity<CallMonitoringAudit>()
                .HasIndex(cma => cma.UserId)
                .HasDatabaseName("IX_CallMonitoringAudit_UserId");

            modelBuilder.Entity<CallMonitoringAudit>()
                .HasIndex(cma => cma.SessionId)
                .HasDatabaseName("IX_CallMonitoringAudit_SessionId");

            // CallId, UserId, SessionId, StartedAtUtc, PhoneSystemId and DateOnly each have their
            // own single-column index. No composite index combines them for monitoring audits.
            modelBuilder.Entity<CallMonitoringAudit>()
                .HasIndex(cma => cma.StartedAtUtc)
                .HasDatabaseName("IX_CallMonitoringAudit_StartedAtUtc");

            modelBuilder.Entity<CallMonitoringAudit>()
                .HasIndex(cma => cma.PhoneSystemId)
                .HasDatabaseName("IX_CallMonitoringAudit_PhoneSystemId");

            modelBuilder.Entity<CallMonitoringAudit>()
                .HasIndex(cma => cma.DateOnly)
                .HasDatabaseName("IX_CallMonitoringAudit_DateOnly");

            // =====================================================
            // Connectivity Availability Check Configuration
            // =====================================================

            // Configure TPH inheritance for ConnectivityAvailabilityCheck
            modelBuilder.Entity<ConnectivityAvailabilityCheck>()
                .HasDiscriminator<string>("ServiceType")
                .HasValue<EthernetAvailabilityCheck>("Ethernet")
                .HasValue<FttxAvailabilityCheck>("FTTx");

            // Indexes for availability check queries
            modelBuilder.Entity<ConnectivityAvailabilityCheck>()
                .HasIndex(c => new { c.OrganisationId, c.RequestedAtUtc })
                .HasDatabaseName("IX_ConnectivityAvailabilityCheck_OrganisationId_RequestedAtUtc");

            // RequestedAtUtc has its own index for time ranges across all organisations. The
            // composite above serves the same range within one organisation.
            modelBuilder.Entity<ConnectivityAvailabilityCheck>()
                .HasIndex(c => c.RequestedAtUtc)
                .HasDatabaseName("IX_ConnectivityAvailabilityCheck_RequestedAtUtc");

            modelBuilder.Entity<ConnectivityAvailabilityCheck>()
                .HasIndex(c => c.RequestedByUserId)
                .HasDatabaseName("IX_ConnectivityAvailabilityCheck_RequestedByUserId");

            // ServiceType is the discriminator set above, so Ethernet and FTTx checks share one
            // table. Rows holding "Ethernet" load as EthernetAvailabilityCheck and rows holding
            // "FTTx" as FttxAvailabilityCheck, and this index lets a query for one service type
            // seek on that column.
            modelBuilder.Entity<ConnectivityAvailabilityCheck>()
                .HasIndex(c => c.ServiceType)
                .HasDatabaseName("IX_ConnectivityAvailabilityCheck_ServiceType");

            // Configure decimal precision for ConnectivityAvailabilityResult pricing fields
            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .Property(r => r.CustomerSellMrc)
                .HasPrecision(18, 2);

            // The four price fields keep two decimal places within 18 total digits, so a value of
            // 1234.5 is stored as 1234.50.
            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .Property(r => r.CustomerSellNrc)
                .HasPrecision(18, 2);

            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .Property(r => r.QuotingOrgBuyMrc)
                .HasPrecision(18, 2);

            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .Property(r => r.QuotingOrgBuyNrc)
                .HasPrecision(18, 2);

            // Relationship with ConnectivityAvailabilityCheck
            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .HasOne(r => r.AvailabilityCheck)
                .WithMany()
                .HasForeignKey(r => r.AvailabilityCheckId)
                .OnDelete(DeleteBehavior.Cascade);

            // Indexes for availability result queries
            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .HasIndex(r => r.AvailabilityCheckId)
                .HasDatabaseName("IX_ConnectivityAvailabilityResult_AvailabilityCheckId");

            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .HasIndex(r => r.CarrierId)
                .HasDatabaseName("IX_ConnectivityAvailabilityResult_CarrierId");

            // CarrierId leads, so one carrier's results in a RespondedAtUtc range come from a
            // single index range. Carrier-only filters can also use the single-column index above.
            modelBuilder.Entity<ConnectivityAvailabilityResult>()
                .HasIndex(r => new { r.CarrierId, r.RespondedAtUtc })
                .HasDatabaseName("IX_ConnectivityAvailabilityResult_CarrierId_RespondedAtUtc");

            // =====================================================
            // ScriptExecutionLog Configuration (US-9.2: IVR Script Execution Log)
            // =====================================================

            // Indexes for script execution log queries
            modelBuilder.Entity<ScriptExecutionLog>()
                .HasIndex(sel => sel.CallUuid)
                .HasDatabaseName("IX_ScriptExecutionLog_CallUuid");

            modelBuilder.Entity<ScriptExecutionLog>()
                .HasIndex(sel => sel.OrganisationId)
                .HasDatabaseName("IX_ScriptExecutionLog_OrganisationId");

            modelBuilder.Entity<ScriptExecutionLog>()
                .HasIndex(sel => sel.StartedAt)
                .HasDatabaseName("IX_ScriptExecutionLog_StartedAt");

            // OrganisationId leads, so one organisation's executions over a StartedAt range can be
            // read in time order from this index.
            modelBuilder.Entity<ScriptExecutionLog>()
                .HasIndex(sel => new { sel.OrganisationId, sel.StartedAt })
                .HasDatabaseName("IX_ScriptExecutionLog_OrganisationId_StartedAt");

            modelBuilder.Entity<ScriptExecutionLog>()
                .HasIndex(sel => sel.PlatformScriptAppId)
                .HasDatabaseName("IX_ScriptExecutionLog_PlatformScriptAppId");

            // PlatformScriptAppId and CustomerScriptAppId are indexed separately, so a query on
            // either one can use the index for that column.
            modelBuilder.Entity<ScriptExecutionLog>()
                .HasIndex(sel => sel.CustomerScriptAppId)
                .HasDatabaseName("IX_ScriptExecutionLog_CustomerScriptAppId");

            // =====================================================
            // HardwarePhoneActionLog Configuration (US-12.2: Hardware Phone Action Log)
            // =====================================================

            // Indexes for hardware phone action log queries
            modelBuilder.Entity<HardwarePhoneActionLog>()
                .HasIndex(l => new { l.HardwarePhoneId, l.TimestampUtc })
                .IsDescending(false, true)
                .HasDatabaseName("IX_HardwarePhoneActionLog_HardwarePhoneId_TimestampUtc");

            // IsDescending takes one flag per column, in order. In this index HardwarePhoneId and
            // EventType ascend and TimestampUtc descends, as in the two-column index above, so the
            // newest entries for one phone, or one phone and event type, come first. Reading the
            // latest 20 such events therefore needs no sort.
            modelBuilder.Entity<HardwarePhoneActionLog>()
                .HasIndex(l => new { l.HardwarePhoneId, l.EventType, l.TimestampUtc })
                .IsDescending(false, false, true)
                .HasDatabaseName("IX_HardwarePhoneActionLog_HardwarePhoneId_EventType_TimestampUtc");

            // The DateOnly index serves queries by calendar day across all phones, which the two
            // indexes above cannot seek because HardwarePhoneId leads them.
            modelBuilder.Entity<HardwarePhoneActionLog>()
                .HasIndex(l => l.DateOnly)
                .HasDatabaseName("IX_HardwarePhoneActionLog_DateOnly");
        }
    }
}
