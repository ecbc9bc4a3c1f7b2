/*
 * Seeds the AreaCodes table with United States area codes under country dialing code "1", and
 * removes them again on rollback. Up lists each code as a tuple of dialing code, prefix,
 * description and chargeband, then turns every tuple into its own InsertData operation, so a row's
 * values come straight from its tuple's position. One timestamp is read before the loop and shared
 * by all inserted rows. Down does not use the inserted Ids; it deletes by dialing code. The
 * attributes tie the migration to SqlDbContext and give Entity Framework the migration id it uses
 * to order this step among the others.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataModels.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(DataModels.DbContext.SqlDbContext))]
    [Migration("20251210124529_SeedUSAAreaCodes")]
    public partial class SeedUSAAreaCodes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Insert US area codes (NANP - North American Numbering Plan)
            // This migration seeds a selection of NANP area codes for the USA (country dialing code "1")
            var utcNow = DateTime.UtcNow;

            // North America - Most major US area codes
            var areaCodes = new[]
            {
                // Major metropolitan areas
                ("1", "201", "New Jersey (Jersey City, Hackensack)", "geographic"),
                ("1", "202", "Washington, DC", "geographic"),
                ("1", "203", "Connecticut (Bridgeport, New Haven)", "geographic"),
                ("1", "205", "Alabama (Birmingham, Tuscaloosa)", "geographic"),
                ("1", "206", "Washington (Seattle)", "geographic"),
                ("1", "207", "Maine", "geographic"),
                ("1", "212", "New York (Manhattan)", "geographic"),
                ("1", "213", "California (Los Angeles)", "geographic"),
                ("1", "214", "Texas (Dallas)", "geographic"),
                ("1", "215", "Pennsylvania (Philadelphia)", "geographic"),
                ("1", "216", "Ohio (Cleveland)", "geographic"),
                ("1", "217", "Illinois (Springfield, Champaign)", "geographic"),
                ("1", "224", "Illinois (Evanston, Waukegan)", "geographic"),
                ("1", "225", "Louisiana (Baton Rouge)", "geographic"),
                ("1", "228", "Mississippi (Gulf Coast)", "geographic"),
                ("1", "240", "Maryland (Rockville, Frederick)", "geographic"),
                ("1", "248", "Michigan (Troy, Pontiac)", "geographic"),
                ("1", "267", "Pennsylvania (Philadelphia)", "geographic"),
                ("1", "281", "Texas (Houston)", "geographic"),
                ("1", "301", "Maryland (Silver Spring, Frederick)", "geographic"),
                ("1", "302", "Delaware", "geographic"),
                ("1", "303", "Colorado (Denver, Boulder)", "geographic"),
                ("1", "304", "West Virginia", "geographic"),
                ("1", "305", "Florida (Miami)", "geographic"),
                ("1", "310", "California (Los Angeles - West)", "geographic"),
                ("1", "312", "Illinois (Chicago)", "geographic"),
                ("1", "313", "Michigan (Detroit)", "geographic"),
                ("1", "314", "Missouri (St. Louis)", "geographic"),
                ("1", "315", "New York (Syracuse)", "geographic"),
                ("1", "316", "Kansas (Wichita)", "geographic"),
                ("1", "317", "Indiana (Indianapolis)", "geographic"),
                ("1", "318", "Louisiana (Shreveport)", "geographic"),
                ("1", "323", "California (Los Angeles)", "geographic"),
                ("1", "404", "Georgia (Atlanta)", "geographic"),
                ("1", "405", "Oklahoma (Oklahoma City)", "geographic"),
                ("1", "407", "Florida (Orlando)", "geographic"),
                ("1", "408", "California (San Jose)", "geographic"),
                ("1", "410", "Maryland (Baltimore)", "geographic"),
                ("1", "412", "Pennsylvania (Pittsburgh)", "geographic"),
                ("1", "413", "Massachusetts (Springfield)", "geographic"),
                ("1", "414", "Wisconsin (Milwaukee)", "geographic"),
                ("1", "415", "California (San Francisco)", "geographic"),
                ("1", "417", "Missouri (Springfield)", "geographic"),
                ("1", "419", "Ohio (Toledo)", "geographic"),
                ("1", "425", "Washington (Bellevue, Everett)", "geographic"),
                ("1", "480", "Arizona (Tempe, Scottsdale)", "geographic"),
                ("1", "502", "Kentucky (Louisville)", "geographic"),
                ("1", "503", "Oregon (Portland)", "geographic"),
                ("1", "504", "Louisiana (New Orleans)", "geographic"),
                ("1", "505", "New Mexico (Albuquerque)", "geographic"),
                ("1", "510", "California (Oakland)", "geographic"),
                ("1", "512", "Texas (Austin)", "geographic"),
                ("1", "513", "Ohio (Cincinnati)", "geographic"),
                ("1", "515", "Iowa (Des Moines)", "geographic"),
                ("1", "516", "New York (Long Island - Nassau)", "geographic"),
                ("1", "562", "California (Long Beach)", "geographic"),
                ("1", "602", "Arizona (Phoenix)", "geographic"),
                ("1", "603", "New Hampshire", "geographic"),
                ("1", "607", "New York (Binghamton)", "geographic"),
                ("1", "608", "Wisconsin (Madison)", "geographic"),
                ("1", "609", "New Jersey (Trenton)", "geographic"),
                ("1", "610", "Pennsylvania (Allentown)", "geographic"),
                ("1", "612", "Minnesota (Minneapolis)", "geographic"),
                ("1", "614", "Ohio (Columbus)", "geographic"),
                ("1", "615", "Tennessee (Nashville)", "geographic"),
                ("1", "616", "Michigan (Grand Rapids)", "geographic"),
                ("1", "617", "Massachusetts (Boston)", "geographic"),
                ("1", "618", "Illinois (Southern Illinois)", "geographic"),
                ("1", "619", "California (San Diego)", "geographic"),
                ("1", "626", "California (Pasadena)", "geographic"),
                ("1", "630", "Illinois (Western Suburbs)", "geographic"),
                ("1", "646", "New York (Manhattan)", "geographic"),
                ("1", "702", "Nevada (Las Vegas)", "geographic"),
                ("1", "703", "Virginia (Northern Virginia)", "geographic"),
                ("1", "704", "North Carolina (Charlotte)", "geographic"),
                ("1", "707", "California (Santa Rosa, Napa)", "geographic"),
                ("1", "708", "Illinois (Southern Suburbs)", "geographic"),
                ("1", "713", "Texas (Houston)", "geographic"),
                ("1", "714", "California (Orange County)", "geographic"),
                ("1", "716", "New York (Buffalo)", "geographic"),
                ("1", "718", "New York (Brooklyn, Queens, Bronx)", "geographic"),
                ("1", "720", "Colorado (Denver)", "geographic"),
                ("1", "757", "Virginia (Hampton Roads)", "geographic"),
                
                // Toll-free area codes
                ("1", "800", "Toll Free", "freephone"),
                ("1", "888", "Toll Free", "freephone"),
                ("1", "877", "Toll Free", "freephone"),
                ("1", "866", "Toll Free", "freephone"),
                ("1", "855", "Toll Free", "freephone"),
                ("1", "844", "Toll Free", "freephone"),
                ("1", "833", "Toll Free", "freephone"),

                // Additional area codes
                ("1", "801", "Utah (Salt Lake City)", "geographic"),
                ("1", "802", "Vermont", "geographic"),
                ("1", "803", "South Carolina (Columbia)", "geographic"),
                ("1", "804", "Virginia (Richmond)", "geographic"),
                ("1", "805", "California (Santa Barbara, Ventura)", "geographic"),
                ("1", "810", "Michigan (Flint)", "geographic"),
                ("1", "812", "Indiana (Southern Indiana)", "geographic"),
                ("1", "813", "Florida (Tampa)", "geographic"),
                ("1", "814", "Pennsylvania (Erie)", "geographic"),
                ("1", "815", "Illinois (Rockford)", "geographic"),
                ("1", "816", "Missouri (Kansas City)", "geographic"),
                ("1", "817", "Texas (Fort Worth)", "geographic"),
                ("1", "818", "California (San Fernando Valley)", "geographic"),
                ("1", "828", "North Carolina (Asheville)", "geographic"),
                ("1", "831", "California (Monterey, Santa Cruz)", "geographic"),
                ("1", "832", "Texas (Houston)", "geographic"),
                ("1", "843", "South Carolina (Charleston)", "geographic"),
                ("1", "845", "New York (Poughkeepsie)", "geographic"),
                ("1", "847", "Illinois (Northern Suburbs)", "geographic"),
                ("1", "850", "Florida (Tallahassee, Pensacola)", "geographic"),
                ("1", "860", "Connecticut (Hartford)", "geographic"),
                ("1", "901", "Tennessee (Memphis)", "geographic"),
                ("1", "903", "Texas (Tyler)", "geographic"),
                ("1", "904", "Florida (Jacksonville)", "geographic"),
                ("1", "907", "Alaska", "geographic"),
                ("1", "908", "New Jersey (Elizabeth)", "geographic"),
                ("1", "909", "California (Inland Empire)", "geographic"),
                ("1", "910", "North Carolina (Wilmington, Fayetteville)", "geographic"),
                ("1", "912", "Georgia (Savannah)", "geographic"),
                ("1", "913", "Kansas (Kansas City)", "geographic"),
                ("1", "914", "New York (Westchester County)", "geographic"),
                ("1", "915", "Texas (El Paso)", "geographic"),
                ("1", "916", "California (Sacramento)", "geographic"),
                ("1", "917", "New York (Wireless/Mobile)", "geographic"),
                ("1", "918", "Oklahoma (Tulsa)", "geographic"),
                ("1", "919", "North Carolina (Raleigh, Durham)", "geographic"),
                ("1", "920", "Wisconsin (Green Bay)", "geographic"),
                ("1", "925", "California (Concord)", "geographic"),
                ("1", "928", "Arizona (Flagstaff, Yuma)", "geographic"),
                ("1", "931", "Tennessee (Clarksville)", "geographic"),
                ("1", "936", "Texas (Conroe)", "geographic"),
                ("1", "937", "Ohio (Dayton)", "geographic"),
                ("1", "940", "Texas (Wichita Falls)", "geographic"),
                ("1", "941", "Florida (Sarasota)", "geographic"),
                ("1", "949", "California (Irvine)", "geographic"),
                ("1", "952", "Minnesota (Bloomington)", "geographic"),
                ("1", "954", "Florida (Fort Lauderdale)", "geographic"),
                ("1", "956", "Texas (Laredo)", "geographic"),
                ("1", "970", "Colorado (Fort Collins)", "geographic"),
                ("1", "972", "Texas (Dallas)", "geographic"),
                ("1", "973", "New Jersey (Newark)", "geographic"),
                ("1", "978", "Massachusetts (Lowell)", "geographic"),
                ("1", "979", "Texas (Bryan)", "geographic"),
                ("1", "980", "North Carolina (Charlotte)", "geographic"),
            };

            // The deconstruction maps tuple fields by position, not by name. Swapping two strings
            // in a tuple above would silently put, for example, a description into the Prefix
            // column, because all four fields are strings and nothing here checks them. The
            // chargeband is "freephone" only for the toll-free group and "geographic" for every
            // other entry. Entries are inserted in array order. The array holds no check for
            // repeated prefixes, so a duplicated entry would become a second row unless the
            // table's own constraints reject it.
            foreach ((string countryCode, string prefix, string description, string chargeband) in areaCodes)
            {
                // Each call queues one insert operation, and nothing reaches the database until
                // the migration runs. Id comes from Guid.NewGuid() at the moment Up is called, so
                // every build of the operations, including each generated SQL script, holds
                // different Ids. CreatedAtUtc uses utcNow, which was taken once before the loop,
                // so all rows carry the same time, and that time is when Up ran rather than when a
                // generated script is later run. SupportedByCarrierIds is written as the text
                // "[]", an empty JSON array, for every row. ModifiedAtUtc starts as null to mark a
                // row that has not been changed since it was seeded.
                migrationBuilder.InsertData(
                    table: "AreaCodes",
                    columns: new[]
                    {
                        "Id",
                        "CountryDialingCode",
                        "Prefix",
                        "Description",
                        "Chargeband",
                        "SupportedByCarrierIds",
                        "CreatedAtUtc",
                        "ModifiedAtUtc"
                    },
                    values: new object[]
                    {
                        Guid.NewGuid(),
                        countryCode,
                        prefix,
                        description,
                        chargeband,
                        "[]", // SupportedByCarrierIds - empty array for all US area codes
                        utcNow,
                        (DateTime?)null
                    });
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback removes every AreaCodes row whose CountryDialingCode is '1', not just the
            // rows Up inserted. The Ids from Up are random and not stored, so this statement
            // matches on the dialing code instead. Any other dialing-code-1 rows added later by
            // other migrations or by the application are deleted too, and rows under other dialing
            // codes are left untouched. Running it when no such rows exist deletes nothing. It
            // runs as raw SQL, so it depends on the table and column names matching the names used
            // in Up.
            migrationBuilder.Sql("DELETE FROM AreaCodes WHERE CountryDialingCode = '1'");
        }
    }
}
