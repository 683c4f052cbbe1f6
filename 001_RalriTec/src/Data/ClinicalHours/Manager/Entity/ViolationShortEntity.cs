/*
 * Short violation summary with an id, name, description and status. Clone returns a field-by-field
 * copy in which the immutable strings are shared.
 */
using RalriTec.Data.ClinicalHours.Api.Dto;

namespace RalriTec.Data.ClinicalHours.Manager.Entity;

public class ViolationShortEntity
{
    public int ViolationId { get; set; }
    public string? Name { get; set; }

    public string? Description { get; set; }

    public ViolationStatus ViolationStatus { get; set; }

    public ViolationShortEntity Clone()
    {
        return new ViolationShortEntity
        {
            ViolationId = ViolationId,
            Name = Name,
            Description = Description,
            ViolationStatus = ViolationStatus
        };
    }
}
