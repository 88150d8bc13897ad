using System;
using System.Collections.Generic;

namespace CyneTra.Core.License;

/// <summary>The signed-in user, as the licence server returns it, with the licences the user holds checked out.</summary>
public class User
{
    public string Id { get; set; }
    public UserRole Role { get; set; } = UserRole.TenantUser;
    public List<LicenseCheckOutDetails> LicenseCheckOutDetails { get; set; } = new List<LicenseCheckOutDetails>();
}

/// <summary>One licence checked out by a user: the product and until when it may be used.</summary>
public class LicenseCheckOutDetails
{
    public ProductType ProductId { get; set; }
    public DateTime ExpirationDateTime { get; set; }
}
