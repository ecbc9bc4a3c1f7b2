#pragma warning disable SA1028
#pragma warning disable 0105
using System.Text.Json;
using DataModels.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace DataModels.Migrations
{
	/// <summary>
	/// Partial migration for RemoveDynamicFieldsFromAcsDevice class.
	/// </summary>
	#pragma warning disable CS1573
	public partial class RemoveDynamicFieldsFromAcsDevice : Migration
	#pragma warning restore CS1573
	{
	}
}
#pragma warning restore 0105
#pragma warning restore SA1028
