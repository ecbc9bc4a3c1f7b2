/*
 * Gives each access profile an optional link to an organisation, and removes that link again on
 * rollback. Up adds a nullable GUID column, indexes it and ties it by foreign key to the
 * organisations' Id. Down undoes the same three steps in reverse order.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(SqlDbContext))]
    [Migration("20251215072409_AddOrganisationIdToAccessProfile")]
    public partial class AddOrganisationIdToAccessProfile : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing profile rows stay valid without an organisation.
            migrationBuilder.AddColumn<Guid>(
                name: "OrganisationId",
                table: "AccessProfiles",
                type: "uniqueidentifier",
                nullable: true);

            // The index speeds lookups of profiles by organisation and checks against the foreign
            // key.
            migrationBuilder.CreateIndex(
                name: "IX_AccessProfiles_OrganisationId",
                table: "AccessProfiles",
                column: "OrganisationId");

            // Restrict makes deleting an organisation fail while any profile still references it,
            // instead of cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_AccessProfiles_Organisations_OrganisationId",
                table: "AccessProfiles",
                column: "OrganisationId",
                principalTable: "Organisations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint and index go first, because both depend on the column dropped last.
            migrationBuilder.DropForeignKey(
                name: "FK_AccessProfiles_Organisations_OrganisationId",
                table: "AccessProfiles");

            migrationBuilder.DropIndex(
                name: "IX_AccessProfiles_OrganisationId",
                table: "AccessProfiles");

            migrationBuilder.DropColumn(
                name: "OrganisationId",
                table: "AccessProfiles");
        }
    }
}
