#nullable disable
using Microsoft.EntityFrameworkCore.Metadata;
using HelperLib.Enums;
using Microsoft.EntityFrameworkCore.Migrations;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore;
using HelperLib.Enums;
using DataModels.Models;

namespace DataModels.Migrations.Permanent
{
    public partial class AddRetailIdentityAndSubscriptions : Migration
    {
    }
}
