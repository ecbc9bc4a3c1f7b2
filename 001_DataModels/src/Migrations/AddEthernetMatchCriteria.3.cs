using Microsoft.EntityFrameworkCore.Migrations;

namespace DataModels.Migrations
{
    public partial class AddEthernetMatchCriteria : Migration
    {
        
    }
}
