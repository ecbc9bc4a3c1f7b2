using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class AddOrganisationIdToAccessProfile : Migration
    {
    }
}
