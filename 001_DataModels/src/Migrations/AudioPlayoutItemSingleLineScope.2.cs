using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    [DbContext(typeof(SqlDbContext))]
    [Migration("20260106124110_AudioPlayoutItemSingleLineScope")]
    public partial class AudioPlayoutItemSingleLineScope : Migration
    {
    }
}
