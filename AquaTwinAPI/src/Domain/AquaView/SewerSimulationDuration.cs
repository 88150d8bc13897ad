/*
 * Holds a simulation's optional start and end times alongside display text.
 */
using System;

namespace AquaTwinAPI.Domain.AquaView;

public sealed record SewerSimulationDuration(
    DateTime? Start,
    DateTime? End,
    string Display);
