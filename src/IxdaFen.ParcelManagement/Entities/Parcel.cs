/*
 * Parcel entity that adds audit fields, a customer code, an extension parameter string and the
 * item list to ParcelBase; ParcelService loads and saves those items in separate calls.
 */
using System;
using System.Collections.Generic;

namespace IxdaFen.ParcelManagement.Entities;

public class Parcel : ParcelBase
{
    public DateTime CreatedAt { get; set; }
    
    public Guid CreatedBy { get; set; }
    
    public DateTime UpdatedAt { get; set; }
    
    public string CustomerCode { get; set; }
    
    public Guid UpdatedBy { get; set; }
    
    public List<ParcelItem> ParcelItems { get; set; }
    
    public string ExtensionParameter { get; set; }
}
