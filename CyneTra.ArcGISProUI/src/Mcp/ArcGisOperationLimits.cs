/*
 * Holds caps on operation count, message count, message and result sizes, and retention, and
 * rejects settings outside allowed ranges.
 */
using System;
namespace CyneTra.ArcGISProUI.Mcp;
/// <summary>
/// A null Retention gives a 15-minute Lifetime.
/// </summary>
internal sealed record ArcGisOperationLimits(int Capacity=32,int MessageCapacity=1024,int MessageBytes=1048576,
int ResultBytes=4194304,TimeSpan? Retention=null){public TimeSpan Lifetime=>Retention??TimeSpan.FromMinutes(15);
/// <summary>
/// Byte caps can be lowered but never raised above their defaults.
/// </summary>
public void Validate(){if(Capacity<1||MessageCapacity<1||MessageBytes<256||MessageBytes>1048576||ResultBytes<1024||ResultBytes>4194304||Lifetime<=TimeSpan.Zero)
throw new ArgumentOutOfRangeException(nameof(ArcGisOperationLimits));}}
