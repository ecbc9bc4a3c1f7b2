using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    public partial class AddOpenIddict : Migration
    {
    }
}
