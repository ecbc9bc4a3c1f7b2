using DataModels.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations { 
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260519120000_PhoneSystemIsDemo")]
    public partial class PhoneSystemIsDemo : Migration { }

}
