using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

#pragma warning disable CA1861 // Avoid constant arrays as arguments
#pragma warning disable IDE1006

namespace DataModels.Migrations;

/// <inheritdoc />
[DbContext(typeof(DataModels.DbContext.SqlDbContext))]
[Migration("20260513090859_ServiceIsDemoFlag")]
public partial class ServiceIsDemoFlag : Migration
{
    
}
