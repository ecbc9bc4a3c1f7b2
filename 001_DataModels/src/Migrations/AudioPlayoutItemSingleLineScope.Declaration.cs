using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using DataModels.DbContext;

#nullable disable

namespace DataModels.Migrations
{
    public partial class AudioPlayoutItemSingleLineScope : Migration
    {
    }
}
