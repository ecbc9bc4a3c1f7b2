/*
 * Part of an EF Core migration class that holds one fixed identifier string.
 */
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    public partial class SeedYeastarTA100PhoneModel : Migration
    {
        /// <summary>
        /// A literal, so every run of this migration sees the same identifier.
        /// </summary>
        private static readonly string TA100Id = "55555555-0000-0000-0000-000000000001";
    }
}
