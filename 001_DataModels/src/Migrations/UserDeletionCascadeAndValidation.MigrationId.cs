using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20260225091235_UserDeletionCascadeAndValidation")]
    public partial class UserDeletionCascadeAndValidation : Migration
    {
    }
}
