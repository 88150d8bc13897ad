/*
 * Detail table kinds with several names per number: 0 conditions, 1 connections, 2 pipe score, 3
 * manhole score, 7 master.
 */
namespace CyneTra.Core.Info;

public enum DetailTableType
{
    Condition = Conditions,
    Milestone = Conditions,
    Conditions = 0,
    Connection = Connections,
    ManholeConnection = Connections,
    Connections = 1,
    PortableSpecialTable = PipeScore,
    Score = PipeScore,
    PipeScore = 2,
    Replace = ManholeScore,
    ManholeScore = 3,
    Master = 7,
    Standard = Conditions
}
