/*
 * Rewrites existing rows in the AspNetRoles table so that each listed role has one canonical Name
 * and a matching upper-case NormalizedName. Up does this with one raw SQL UPDATE per role, run in
 * sequence. Each UPDATE sets both columns together, because ASP.NET Core Identity finds roles by
 * NormalizedName; a row with a new Name but an old NormalizedName would not be found under its new
 * name. Rows that match no WHERE clause are left as they are. Down only prints a message, so
 * reverting the migration keeps the rewritten names.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20251128143848_UpdateRoleNamesToMatchConstants")]
    public partial class UpdateRoleNamesToMatchConstants : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Update system admin role to match Roles.SystemAdmin constant
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'SystemAdmin',
                    NormalizedName = 'SYSTEMADMIN'
                WHERE LOWER(Name) = 'systemadmin' OR Name = 'system.admin' OR Name = 'admin'
            ");

            // Update auth roles to match constants
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'auth.users.view',
                    NormalizedName = 'AUTH.USERS.VIEW'
                WHERE Name IN ('auth.users.view', 'Auth.Users.View', 'AUTH.USERS.VIEW')
                   OR LOWER(Name) = 'auth.users.view'
            ");

            // Any casing matches through LOWER. For example, 'Auth.Users.Manage' becomes
            // 'auth.users.manage' with NormalizedName 'AUTH.USERS.MANAGE'. A row already in that
            // form is written with the same values, so running the statement again leaves it
            // unchanged.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'auth.users.manage',
                    NormalizedName = 'AUTH.USERS.MANAGE'
                WHERE Name IN ('auth.users.manage', 'Auth.Users.Manage', 'AUTH.USERS.MANAGE')
                   OR LOWER(Name) = 'auth.users.manage'
            ");

            // As with the other auth roles, the stored Name keeps its lower-case dotted form and
            // only NormalizedName is upper case.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'auth.roles.manage',
                    NormalizedName = 'AUTH.ROLES.MANAGE'
                WHERE Name IN ('auth.roles.manage', 'Auth.Roles.Manage', 'AUTH.ROLES.MANAGE')
                   OR LOWER(Name) = 'auth.roles.manage'
            ");

            // Update organisations roles
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'organisations.view',
                    NormalizedName = 'ORGANISATIONS.VIEW'
                WHERE Name IN ('organisations.view', 'Organisations.View', 'ORGANISATIONS.VIEW', 'organizations.view')
                   OR LOWER(Name) = 'organisations.view'
            ");

            // The IN list also catches the American spelling 'organizations.create', which the
            // LOWER comparison alone would miss. Such a row is renamed to 'organisations.create'
            // with NormalizedName 'ORGANISATIONS.CREATE'.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'organisations.create',
                    NormalizedName = 'ORGANISATIONS.CREATE'
                WHERE Name IN ('organisations.create', 'Organisations.Create', 'ORGANISATIONS.CREATE', 'organizations.create')
                   OR LOWER(Name) = 'organisations.create'
            ");

            // In the standard Identity schema, AspNetUserRoles links users to roles by RoleId, so
            // renaming the row in place keeps existing assignments of this role.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'organisations.edit',
                    NormalizedName = 'ORGANISATIONS.EDIT'
                WHERE Name IN ('organisations.edit', 'Organisations.Edit', 'ORGANISATIONS.EDIT', 'organizations.edit')
                   OR LOWER(Name) = 'organisations.edit'
            ");

            // Like the other organisations statements, this one folds the spelling with a 'z' into
            // the British spelling given in SET.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'organisations.branding',
                    NormalizedName = 'ORGANISATIONS.BRANDING'
                WHERE Name IN ('organisations.branding', 'Organisations.Branding', 'ORGANISATIONS.BRANDING', 'organizations.branding')
                   OR LOWER(Name) = 'organisations.branding'
            ");

            // Update carriers and other roles
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'carriers.manage',
                    NormalizedName = 'CARRIERS.MANAGE'
                WHERE Name IN ('carriers.manage', 'Carriers.Manage', 'CARRIERS.MANAGE')
                   OR LOWER(Name) = 'carriers.manage'
            ");

            // A row named 'CARRIERS.INTEGRATIONS.MANAGE' matches through the IN list and keeps the
            // same letters. Only Name changes to lower case, and NormalizedName stays upper case.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'carriers.integrations.manage',
                    NormalizedName = 'CARRIERS.INTEGRATIONS.MANAGE'
                WHERE Name IN ('carriers.integrations.manage', 'Carriers.Integrations.Manage', 'CARRIERS.INTEGRATIONS.MANAGE')
                   OR LOWER(Name) = 'carriers.integrations.manage'
            ");

            // 'phone.systems.create' is also folded into 'phonesystems.create'. The LOWER
            // comparison would not catch it, because the extra dot changes the string itself, not
            // just its case.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'phonesystems.create',
                    NormalizedName = 'PHONESYSTEMS.CREATE'
                WHERE Name IN ('phonesystems.create', 'PhoneSystems.Create', 'PHONESYSTEMS.CREATE', 'phone.systems.create')
                   OR LOWER(Name) = 'phonesystems.create'
            ");

            // From here on, the statements match by LOWER(Name) alone. Only case variants of the
            // exact target name are renamed, and any other spelling of these roles stays as
            // stored.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'voice.domains.manage',
                    NormalizedName = 'VOICE.DOMAINS.MANAGE'
                WHERE LOWER(Name) = 'voice.domains.manage'
            ");

            // For example, 'Voice.SpendLimits.Manage' lowercases to the target and becomes
            // 'voice.spendlimits.manage' with NormalizedName 'VOICE.SPENDLIMITS.MANAGE'.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'voice.spendlimits.manage',
                    NormalizedName = 'VOICE.SPENDLIMITS.MANAGE'
                WHERE LOWER(Name) = 'voice.spendlimits.manage'
            ");

            // NormalizedName is set to the upper-case form of the new Name, which is what
            // Identity's default normalizer produces from that Name. Later lookups by role name
            // therefore find this row.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'voice.resourcelimits.manage',
                    NormalizedName = 'VOICE.RESOURCELIMITS.MANAGE'
                WHERE LOWER(Name) = 'voice.resourcelimits.manage'
            ");

            // The WHERE compares the whole lowercased name, so this statement and the earlier
            // 'carriers.manage' statement never touch each other's rows.
            migrationBuilder.Sql(@"
                UPDATE AspNetRoles
                SET Name = 'connectivity.carriers.manage',
                    NormalizedName = 'CONNECTIVITY.CARRIERS.MANAGE'
                WHERE LOWER(Name) = 'connectivity.carriers.manage'
            ");

            // Log the operation
            migrationBuilder.Sql(@"
                PRINT 'Role names have been standardized to match Roles.cs constants'
            ");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This migration is typically not rolled back as it's a data standardization
            // If rollback is needed, manual intervention would be required to determine
            // the original role names
            migrationBuilder.Sql(@"
                PRINT 'Rollback of role name standardization is not supported. Roles remain in their current state.'
            ");
        }
    }
}
