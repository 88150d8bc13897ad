/*
 * Declares a delegate type that takes a model WKID and a list of 2D points and returns an
 * AquaViewMapDisplayCoordinateNormalization for them.
 */
using System.Collections.Generic;
using AquaTwinAPI.Clients.AquaView;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal delegate AquaViewMapDisplayCoordinateNormalization AquaViewMapDisplayCoordinateNormalizer(
    int modelWkid,
    IReadOnlyList<AquaViewMapDisplayPoint2D> coordinates);
