/*
 * Records one action on a parcel's box, optionally tied to a user, with an optional description, a
 * sync flag and its creation time.
 */
using System;
using IxdaFen.ParcelManagement.Enums;

namespace IxdaFen.ParcelManagement.Entities;

public class OfflineOpenBoxHistoryModel
{
    public Guid Id { get; set; }
    public Guid ParcelId { get; set; }
    public Guid BoxId { get; set; }
    public Guid? UserId { get; set; }
    public OpenBoxHistoryActions Action { get; set; }
    public string? Description { get; set; }
    public bool IsSync { get; set; }
    public DateTime CreatedAt { get; set; }
}
