using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260208204048_AddAccountReferenceToCarrierApiIntegration")]
    public partial class AddAccountReferenceToCarrierApiIntegration : Migration
    {
    }
}
