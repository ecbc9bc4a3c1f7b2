/*
 * Directory variant whose constructor tags it "Internal", holding a static contact collection that
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform.Directories;

public class InternalDirectory : Directory
{
    public ICollection<StaticContact> StaticContacts { get; set; } = new List<StaticContact>();

    public InternalDirectory()
    {
        Type = "Internal";
    }
}
