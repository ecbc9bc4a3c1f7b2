using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

namespace DataModels.Migrations
{
    public partial class AddDualLogoSupport : Migration
    {
    }
}
