/*
 * Declares the contracts for network assets. IAsset is the general form, with IsNode, IsArea and
 * IsLink flags; ILink adds end-node IDs and vertex points, and INode adds coordinates and
 * elevation. All three expose output as a list of dictionaries mapping names to float values,
 * along with a time step, a flow unit and a display-unit flag. Each of these has a matching Set
 * method, and GetOutputValue formats one output parameter.
 */
using System.Collections.Generic;
using CyneTra.Core.Water;

namespace CyneTra.Core.Common
{
    public  interface IAsset
    {
        string AssetId { get; set; }
        bool Active { get; set; }
        string Description { get; set; }
        int NetworkIndex { get; set; }

        List<Dictionary<string, float>> Output { get; set; }

        double[] Summary { get; set; }

        int TimeStep { get; set; }
        /// <summary>
        /// IAsset types the flow unit as int, while ILink and INode use the FlowUnit type. A class
        /// implementing IAsset together with ILink or INode must therefore implement one of the
        /// FlowUnit members explicitly.
        /// </summary>
        int FlowUnit { get; set; }

        bool DisplayUnit { get; set; }

        void SetTimeStep(int nTimeStep);
        void SetFlowUnit(int flowUnit);
        void SetDisplayUnit(bool displayUnit);

        string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "");
        bool IsNode { get;}

        bool IsArea { get;}

        bool IsLink { get;}
    }



    public interface ILink
    {
        string AssetId { get; set; }
        bool Active { get; set; }
        string Description { get; set; }
        int NetworkIndex { get; set; }

        string FromNodeId { get; set; }
        string ToNodeId { get; set; }
        List<Dictionary<string, float>> Output { get; set; }
        List<Vertix> Points { get; set; }
        int TimeStep { get; set; }

        FlowUnit FlowUnit { get; set; }

        bool DisplayUnit { get; set; }

        void SetTimeStep(int nTimeStep);
        void SetFlowUnit(FlowUnit flowUnit);
        void SetDisplayUnit(bool displayUnit);

        string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "");
    }



    public interface INode
    {
        string AssetId { get; set; }
        bool Active { get; set; }
        string Description { get; set; }
        int NetworkIndex { get; set; }

        double X { get; set; }
        double Y { get; set; }

        List<Dictionary<string, float>> Output { get; set; }

        float Elevation { get;  set; }

        int TimeStep { get; set; }

        bool DisplayUnit { get; set; }

        FlowUnit FlowUnit { get; set; }

        void SetTimeStep(int nTimeStep);
        void SetFlowUnit(FlowUnit flowUnit);
        void SetDisplayUnit(bool displayUnit);

        string GetOutputValue(string sParameter, int nDecimal = 2, string sUnit = "");
    }
}
