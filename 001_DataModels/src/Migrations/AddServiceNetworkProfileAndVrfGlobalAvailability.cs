using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

#nullable disable

namespace DataModels.Migrations
{
    public partial class AddServiceNetworkProfileAndVrfGlobalAvailability : Migration
    {
    }
}
