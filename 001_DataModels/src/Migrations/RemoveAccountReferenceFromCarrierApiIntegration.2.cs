using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations;

[DbContext(typeof(SqlDbContext))]
[Migration("20260209094716_RemoveAccountReferenceFromCarrierApiIntegration")]
public partial class RemoveAccountReferenceFromCarrierApiIntegration : Migration
{
}
