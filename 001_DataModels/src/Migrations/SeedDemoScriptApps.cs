/*
 * Inserts three demo script apps into ScriptApps on upgrade and deletes them by Id on rollback.
 * Each row holds a Lua script, a JSON array of the outcome names the script returns, and a JSON
 * object describing the config keys the script reads. Every insert is wrapped in an IF NOT EXISTS
 * check on its fixed Guid, so a repeat run of Up skips rows that are already there. All three rows
 * are published, active, not admin-only, have no owner organisation, and have UsesAI set to 0 with
 * the four AI-related columns left NULL.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260202140000_SeedDemoScriptApps")]
    public partial class SeedDemoScriptApps : Migration
    {
        /// <summary>
        /// Each row is sent with migrationBuilder.Sql as an interpolated verbatim string, so the
        /// stored text differs from what is written here: {{ and }} become single braces for the
        /// Lua tables and JSON objects, a doubled double quote becomes one double quote, and only
        /// the Guid placeholders are substituted. Inside the N'...' literals a doubled single quote
        /// is SQL's escape, so we''re is stored as we're. GETUTCDATE() runs on the server, so both
        /// timestamps come from the database clock rather than the application.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Demo Script Apps for IVR Demo
            var demoAppId1 = new Guid("10000000-0000-0000-0000-000000000001");
            // The three Ids are fixed and differ only in their last digit, and Down rebuilds the
            // same three literals. The IF NOT EXISTS guards and the DELETE in Down both find rows
            // by these Ids. If an Id is changed in only one method, rollback leaves that seeded
            // row behind.
            var demoAppId2 = new Guid("10000000-0000-0000-0000-000000000002");
            // Each script ends by returning a string from its DeclaredOutputs. The balance app
            // returns has_balance when balance >= minimum_balance: a balance of 12.5 with a
            // minimum of 10 gives has_balance, and 5 gives no_balance. It returns api_error on a
            // failed call or a reply without balance. The menu maps digits 1 to 3 to option_1 to
            // option_3 and any other digit to invalid. Numeric settings are read with tonumber and
            // a string fallback that matches the schema default, so an unset timeout_seconds waits
            // 5 seconds and an unset pin_length asks for 4 digits.
            var demoAppId3 = new Guid("10000000-0000-0000-0000-000000000003");

            // Script App 1: Account Balance Lookup (API + Branch)
            migrationBuilder.Sql($@"
                IF NOT EXISTS (SELECT 1 FROM ScriptApps WHERE Id = '{demoAppId1}')
                BEGIN
                    INSERT INTO ScriptApps (
                        Id, Name, Description, ScriptCode, DeclaredOutputs, ConfigurationSchema,
                        OwnerOrganisationId, IsPublished, IsActive, IsAdminOnly, PermittedOrganisationIds,
                        Version, Category, IconUrl, Tags,
                        UsesAI, IntentDefinitionFile, PromptTemplateFile, MaxConversationTurns, MaxTokensPerConversation,
                        CreatedAtUtc, ModifiedAtUtc, CreatedBy, ModifiedBy, IsDeleted, DeletedAtUtc
                    )
                    VALUES (
                        '{demoAppId1}',
                        'Account Balance Lookup',
                        'Calls an external API to check account balance and routes based on result',
                        N'-- Account Balance Lookup Script
-- Checks customer balance via API and routes accordingly

log.info(""Starting account balance lookup"")

-- Get caller information
local caller = call.get_caller_id()
log.info(""Caller: "" .. caller.number)

-- Announce what we''re doing
call.play_tts(""Please wait while we check your account balance"", {{
  voice = ""en-US-JennyNeural"",
  language = ""en-US""
}})

-- Call the balance API
local response = http.post(config.api_url, json.encode({{
  phone_number = caller.number,
  api_key = config.api_key
}}), {{
  [""Content-Type""] = ""application/json"",
  [""Authorization""] = ""Bearer "" .. config.api_key
}})

if not response.success then
  log.error(""API call failed: "" .. (response.error or ""Unknown error""))
  call.play_tts(""We''re sorry, we cannot check your balance at this time. Please try again later."")
  return ""api_error""
end

-- Parse response
local data = json.decode(response.body)

if not data or not data.balance then
  log.error(""Invalid API response: missing balance field"")
  return ""api_error""
end

local balance = tonumber(data.balance)
local min_balance = tonumber(config.minimum_balance or ""0"")

log.info(""Balance: "" .. tostring(balance) .. "", Minimum required: "" .. tostring(min_balance))

-- Check balance and route
if balance >= min_balance then
  log.info(""Customer has sufficient balance"")
  call.play_tts(""Your current balance is "" .. tostring(balance) .. "" dollars. Thank you."")
  return ""has_balance""
else
  log.warn(""Customer balance insufficient: "" .. tostring(balance))
  call.play_tts(""Your current balance is "" .. tostring(balance) .. "" dollars. Please add funds to continue."")
  return ""no_balance""
end',
                        '[""has_balance"",""no_balance"",""api_error""]',
                        N'{{""api_url"":{{""type"":""string"",""label"":""API URL"",""description"":""Full HTTPS URL to the balance check API endpoint"",""required"":true,""defaultValue"":""https://api.example.com/balance""}},""api_key"":{{""type"":""string"",""label"":""API Key"",""description"":""Authentication key for the API"",""required"":true}},""minimum_balance"":{{""type"":""number"",""label"":""Minimum Balance"",""description"":""Minimum balance required (e.g., 10.00)"",""required"":false,""defaultValue"":""0""}}}}',
                        NULL,
                        1,
                        1,
                        0,
                        NULL,
                        '1.0.0',
                        'API Integration',
                        NULL,
                        'api,balance,verification',
                        0, NULL, NULL, NULL, NULL,
                        GETUTCDATE(), GETUTCDATE(), 'System', 'System', 0, NULL
                    )
                END
            ");

            // Script App 2: Simple Menu (DTMF Input + Branch)
            migrationBuilder.Sql($@"
                IF NOT EXISTS (SELECT 1 FROM ScriptApps WHERE Id = '{demoAppId2}')
                BEGIN
                    INSERT INTO ScriptApps (
                        Id, Name, Description, ScriptCode, DeclaredOutputs, ConfigurationSchema,
                        OwnerOrganisationId, IsPublished, IsActive, IsAdminOnly, PermittedOrganisationIds,
                        Version, Category, IconUrl, Tags,
                        UsesAI, IntentDefinitionFile, PromptTemplateFile, MaxConversationTurns, MaxTokensPerConversation,
                        CreatedAtUtc, ModifiedAtUtc, CreatedBy, ModifiedBy, IsDeleted, DeletedAtUtc
                    )
                    VALUES (
                        '{demoAppId2}',
                        'Simple DTMF Menu',
                        'Collects a digit and routes based on selection',
                        N'-- Simple DTMF Menu Script
log.info(""Starting DTMF menu"")

-- Play menu prompt
call.play_tts(config.prompt_text)

-- Collect single digit
local timeout = tonumber(config.timeout_seconds or ""5"")
local result = call.get_dtmf({{
  min = 1,
  max = 1,
  timeout = timeout,
  terminators = ""#""
}})

if result.timed_out then
  log.warn(""Menu timed out"")
  call.play_tts(""We didn''t receive your selection. Goodbye."")
  return ""timeout""
end

local digit = result.digits

log.info(""User pressed: "" .. digit)

-- Route based on selection
if digit == ""1"" then
  return ""option_1""
elseif digit == ""2"" then
  return ""option_2""
elseif digit == ""3"" then
  return ""option_3""
else
  log.warn(""Invalid selection: "" .. digit)
  call.play_tts(""Invalid selection. Please try again."")
  return ""invalid""
end',
                        '[""option_1"",""option_2"",""option_3"",""timeout"",""invalid""]',
                        N'{{""prompt_text"":{{""type"":""string"",""label"":""Menu Prompt"",""description"":""Text to speak for the menu"",""required"":true,""defaultValue"":""Press 1 for sales, 2 for support, or 3 for billing""}},""timeout_seconds"":{{""type"":""number"",""label"":""Timeout (seconds)"",""description"":""Seconds to wait for input"",""required"":false,""defaultValue"":""5""}}}}',
                        NULL,
                        1,
                        1,
                        0,
                        NULL,
                        '1.0.0',
                        'IVR',
                        NULL,
                        'dtmf,menu,ivr',
                        0, NULL, NULL, NULL, NULL,
                        GETUTCDATE(), GETUTCDATE(), 'System', 'System', 0, NULL
                    )
                END
            ");

            // Script App 3: PIN Verification (DTMF Input + API)
            migrationBuilder.Sql($@"
                IF NOT EXISTS (SELECT 1 FROM ScriptApps WHERE Id = '{demoAppId3}')
                BEGIN
                    INSERT INTO ScriptApps (
                        Id, Name, Description, ScriptCode, DeclaredOutputs, ConfigurationSchema,
                        OwnerOrganisationId, IsPublished, IsActive, IsAdminOnly, PermittedOrganisationIds,
                        Version, Category, IconUrl, Tags,
                        UsesAI, IntentDefinitionFile, PromptTemplateFile, MaxConversationTurns, MaxTokensPerConversation,
                        CreatedAtUtc, ModifiedAtUtc, CreatedBy, ModifiedBy, IsDeleted, DeletedAtUtc
                    )
                    VALUES (
                        '{demoAppId3}',
                        'Customer Verification',
                        'Verifies customer via PIN code entry',
                        N'-- Customer Verification Script
log.info(""Starting customer verification"")

local caller = call.get_caller_id()
local max_attempts = tonumber(config.max_attempts or ""3"")
local pin_length = tonumber(config.pin_length or ""4"")
local attempts = 0

while attempts < max_attempts do
  attempts = attempts + 1

  log.info(""Verification attempt "" .. tostring(attempts) .. "" of "" .. tostring(max_attempts))

  -- Prompt for PIN
  call.play_tts(""Please enter your "" .. tostring(pin_length) .. "" digit PIN code"")

  -- Collect PIN
  local result = call.get_dtmf({{
    min = pin_length,
    max = pin_length,
    timeout = 10,
    terminators = ""#""
  }})

  if result.timed_out then
    log.warn(""PIN entry timed out"")
    return ""timeout""
  end

  local pin = result.digits
  log.info(""PIN entered (length: "" .. string.len(pin) .. "")"")

  -- Verify PIN via API
  local response = http.post(config.verification_api_url, json.encode({{
    phone_number = caller.number,
    pin = pin
  }}), {{
    [""Content-Type""] = ""application/json""
  }})

  if response.success then
    local data = json.decode(response.body)

    if data and data.verified == true then
      log.info(""Verification successful"")
      call.play_tts(""Thank you. Your identity has been verified."")
      return ""verified""
    end
  end

  -- Failed attempt
  if attempts < max_attempts then
    call.play_tts(""Incorrect PIN. Please try again."")
  end
end

-- Max attempts reached
log.warn(""Maximum verification attempts exceeded"")
call.play_tts(""Too many failed attempts. Your account has been locked. Please contact support."")
return ""locked""',
                        '[""verified"",""failed"",""timeout"",""locked""]',
                        N'{{""max_attempts"":{{""type"":""number"",""label"":""Maximum Attempts"",""description"":""Maximum number of PIN entry attempts"",""required"":false,""defaultValue"":""3""}},""pin_length"":{{""type"":""number"",""label"":""PIN Length"",""description"":""Expected length of PIN code"",""required"":false,""defaultValue"":""4""}},""verification_api_url"":{{""type"":""string"",""label"":""Verification API URL"",""description"":""API endpoint to verify PIN"",""required"":true}}}}',
                        NULL,
                        1,
                        1,
                        0,
                        NULL,
                        '1.0.0',
                        'Authentication',
                        NULL,
                        'verification,pin,security',
                        0, NULL, NULL, NULL, NULL,
                        GETUTCDATE(), GETUTCDATE(), 'System', 'System', 0, NULL
                    )
                END
            ");
        }

        /// <summary>
        /// Removes the seeded rows with a hard DELETE on the three Ids instead of setting
        /// IsDeleted. Ids that are already absent simply match nothing. A row edited after seeding
        /// is deleted as well, because only the Id is checked.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These must match the Ids in Up, because the quoted string form of each Guid is what
            // both the existence checks and this DELETE compare against Id.
            var demoAppId1 = new Guid("10000000-0000-0000-0000-000000000001");
            var demoAppId2 = new Guid("10000000-0000-0000-0000-000000000002");
            var demoAppId3 = new Guid("10000000-0000-0000-0000-000000000003");

            // One statement removes all three rows, so there is no per-row existence check here as
            // there is in Up.
            migrationBuilder.Sql($@"
                DELETE FROM ScriptApps WHERE Id IN (
                    '{demoAppId1}',
                    '{demoAppId2}',
                    '{demoAppId3}'
                )
            ");
        }

        /// <summary>
        /// Same target model as the other migration: annotations and the identity-column default
        /// only, with no entity types.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "9.0.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets SQL Server IDENTITY as the default value-generation strategy for key columns in
            // this target model.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);
        }
    }
}
