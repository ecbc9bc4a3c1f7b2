using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations;

public partial class AddIpAllocationPermittedChildTypes: Migration;
