namespace DataModels.EntityModels.Platform.Acs;
