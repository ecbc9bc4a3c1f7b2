using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace DataModels.Migrations
{
    public partial class AddEthernetMatchCriteria : Migration
    {
    }
}
