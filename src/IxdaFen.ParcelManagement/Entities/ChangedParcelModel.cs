/*
 * Marks a parcel, by ParcelId, as changed, with a sync flag and timestamps.
 */
using System;

namespace IxdaFen.ParcelManagement.Entities;

public class ChangedParcelModel
{
    public Guid Id { get; set; }
    public Guid ParcelId { get; set; }
    public bool IsSync { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
