/*
 * Reshapes the OrganisationAccessRestrictions table. Up drops the integer AppliesTo and Mode
 * columns and adds a nullable TargetOrganisationId, indexed and tied by a foreign key to
 * Organisations.Id. Down undoes these steps in reverse order. Dropping a column discards its
 * stored values, so Down recreates AppliesTo and Mode with a default of 0 rather than the values
 * held before Up ran.
 */
using System;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(SqlDbContext))]
    [MigrationAttribute("20260223120303_RefactorAccessRestrictionsWithTargetOrganisation")]
    public partial class RefactorAccessRestrictionsWithTargetOrganisation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AppliesTo",
                table: "OrganisationAccessRestrictions");

            migrationBuilder.DropColumn(
                name: "Mode",
                table: "OrganisationAccessRestrictions");

            // Nullable, so rows already in the table can take the new column without a default
            // value and start with no target organisation.
            migrationBuilder.AddColumn<Guid>(
                name: "TargetOrganisationId",
                table: "OrganisationAccessRestrictions",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AccessRestrictions_TargetOrgId",
                table: "OrganisationAccessRestrictions",
                column: "TargetOrganisationId");

            // Restrict makes the database refuse to delete an organisation while any restriction
            // row still points to it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrganisationAccessRestrictions_Organisations_TargetOrganisationId",
                table: "OrganisationAccessRestrictions",
                column: "TargetOrganisationId",
                principalTable: "Organisations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key and the index both depend on TargetOrganisationId, so they must be
            // removed before that column can be dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_OrganisationAccessRestrictions_Organisations_TargetOrganisationId",
                table: "OrganisationAccessRestrictions");

            migrationBuilder.DropIndex(
                name: "IX_AccessRestrictions_TargetOrgId",
                table: "OrganisationAccessRestrictions");

            migrationBuilder.DropColumn(
                name: "TargetOrganisationId",
                table: "OrganisationAccessRestrictions");

            // Non-nullable with a default of 0, so each existing row gets a value; every row comes
            // back with 0 in both restored columns.
            migrationBuilder.AddColumn<int>(
                name: "AppliesTo",
                table: "OrganisationAccessRestrictions",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Mode",
                table: "OrganisationAccessRestrictions",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
