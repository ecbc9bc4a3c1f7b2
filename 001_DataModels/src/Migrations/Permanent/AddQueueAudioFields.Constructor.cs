/*
 * Gives the AddQueueAudioFields migration an empty public parameterless constructor that performs
 * no setup.
 */
namespace DataModels.Migrations.Permanent;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

public partial class AddQueueAudioFields : Migration
{
    public AddQueueAudioFields()
    {
    }
}
