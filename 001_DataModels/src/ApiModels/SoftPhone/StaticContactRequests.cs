namespace DataModels.ApiModels.Directories;

// Bodies the softphone sends to add or edit a static contact in a shared address book
// (POST/PUT /api/directories/{directoryId}/contacts[/{contactId}]).

public class CreateStaticContactRequest
{
    public string Name { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
}

public class UpdateStaticContactRequest
{
    public string Name { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
}
