using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace DataModels.Migrations
{
/// <inheritdoc />
public partial class AddBrandingPortalName : Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
}
