/*
 * Declares an Entity Framework Core migration class with an empty public parameterless
 * constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    public partial class AddIsInternalToOrderMetadata : Migration
    {
        /// <summary>
        /// Adds no setup of its own, so construction runs only the base Migration constructor.
        /// </summary>
        public AddIsInternalToOrderMetadata()
        {
        }
    }
}
