namespace DataModels.EntityModels.Platform.Acs;

/// <summary>
/// One parameter value of a configuration template.
/// </summary>
public class AcsConfigTemplateEntry
{
    public Guid Id { get; set; }
    public virtual AcsConfigTemplate? ConfigTemplate { get; set; }
    public virtual AcsParameterMapping? ParameterMapping { get; set; }
    public Guid? ParameterMappingId { get; set; }
    public Guid ConfigTemplateId { get; set; }
}
