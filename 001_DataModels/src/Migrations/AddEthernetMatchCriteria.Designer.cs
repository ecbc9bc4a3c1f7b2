using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260313143740_AddEthernetMatchCriteria")]
    public partial class AddEthernetMatchCriteria : Migration
    {
    }
}
