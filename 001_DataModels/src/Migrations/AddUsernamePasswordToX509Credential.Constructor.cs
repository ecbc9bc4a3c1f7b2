#pragma warning disable 1591

namespace DataModels.Migrations
{
    public partial class AddUsernamePasswordToX509Credential : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        public AddUsernamePasswordToX509Credential()
        {
        }
    }
}
