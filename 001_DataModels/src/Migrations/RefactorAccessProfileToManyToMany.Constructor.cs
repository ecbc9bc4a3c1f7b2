/*
 * Supplies one part of a partial Entity Framework Core migration class: its explicit parameterless
 * constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    public partial class RefactorAccessProfileToManyToMany : Migration
    {
        /// <summary>
        /// Only runs the base Migration constructor; the body adds no setup.
        /// </summary>
        public RefactorAccessProfileToManyToMany()
        {
        }
    }
}
