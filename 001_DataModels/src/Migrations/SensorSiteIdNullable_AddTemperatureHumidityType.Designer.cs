#pragma warning disable
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260218193444_SensorSiteIdNullable_AddTemperatureHumidityType")]
    public partial class SensorSiteIdNullable_AddTemperatureHumidityType : Migration
    {
    }
}
