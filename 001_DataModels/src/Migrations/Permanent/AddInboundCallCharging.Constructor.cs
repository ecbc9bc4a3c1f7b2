/*
 * Gives this Entity Framework Core migration a public parameterless constructor that only calls
 * the base Migration constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations.Permanent;

public partial class AddInboundCallCharging : Migration
{
    public AddInboundCallCharging()
        : base()
    {
    }
}
