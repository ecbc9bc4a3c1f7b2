/*
 * Directory variant whose constructor tags it "External", with a cache time defaulting to 300
 * seconds.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform.Directories;

public class ExternalDirectory : Directory
{
    public int CacheTimeSeconds { get; set; } = 300;

    public ExternalDirectory()
    {
        Type = "External";
    }
}
