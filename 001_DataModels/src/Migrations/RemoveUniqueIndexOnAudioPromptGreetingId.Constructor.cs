using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    public partial class RemoveUniqueIndexOnAudioPromptGreetingId : Migration
    {
        /// <inheritdoc />
        public RemoveUniqueIndexOnAudioPromptGreetingId()
        {
        }
    }
}
