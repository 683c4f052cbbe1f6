/*
 * Embedded inside a timesheet; the status enum is stored as its int value.
 */
using Realms;

namespace RalriTec.Data.ClinicalHours.Cache;

public class ViolationShort : EmbeddedObject
{
    public int ViolationId { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public int ViolationStatus { get; set; }
}
