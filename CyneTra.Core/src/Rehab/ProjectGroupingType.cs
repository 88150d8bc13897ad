namespace CyneTra.Core.Rehab;

/// <summary>
/// 项目分组类型, 包含管道网络拓扑, 按邻近度, 按属性
/// </summary>
public enum ProjectGroupingType
{
    /// <summary>
    /// 管道网络拓扑
    /// </summary>
    Connectivity,
    /// <summary>
    /// 按邻近度 
    /// </summary>
    Proximity,
    /// <summary>
    /// 按属性
    /// </summary>
    Attribute,
    Connected = 3,
    Same = 4
}
